/*
 * Sends outbound fax jobs through a transport and tracks each one by its transport job id until it
 * reaches a final result; it also polls for inbound faxes and saves them to disk. Start picks the
 * transport from configuration, reads the channel count and launches the scheduler thread, and
 * that thread is what sets _started, so Add rejects jobs until it runs. Every 15 seconds the
 * scheduler thread polls the tracked jobs, resends busy ones after a delay, writes status files
 * through ProcessNotifications and deletes finished source files. Each StartReceiver call adds a
 * 30-second receive loop. Stop signals the event shared by all these threads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.IO;

using GartaRix.IM.Models;
using GartaRix.IM.Transports;
using GartaRix.IM.Formatters;
using GartaRix.Client;
using log4net;

namespace GartaRix.IM
{
	public class JobScheduler
	{

		static readonly ILog _log = LogManager.GetLogger(typeof(JobScheduler));
		static readonly string Str_ImageDir = null;

		/// <summary>
		/// Manual-reset event shared by the scheduler thread and all receiver threads. Setting it
		/// wakes each of them out of its timed wait and ends its loop.
		/// </summary>
		private ManualResetEvent _stop;
		/// <summary>
		/// Set by the scheduler thread itself rather than by Start, and cleared when that thread
		/// exits. Start uses it to refuse a second start, and Add uses it to refuse jobs.
		/// </summary>
		private bool _started;

		/// <summary>
		/// Line count reported by the fax account. It is used only to compute ChannelsAvailable.
		/// </summary>
		private int _channels;
		/// <summary>
		/// Keyed by the transport job id as a string. It holds jobs that are still in progress or
		/// are waiting for a busy redial.
		/// </summary>
		private ConcurrentDictionary<string, FaxJob> _jobs = null;
		private ISchedulerTransport _transport = null;


		public JobScheduler()
		{
			_stop = new ManualResetEvent(false);
			_started = false;
			_channels = 0;
		}

		/// <summary>
		/// Returns false if the scheduler is already running, if the configured transport is
		/// unsupported, or if the account lookup returns null. The job table, transport and channel
		/// count are all set before the thread starts, so the thread sees them.
		/// </summary>
		public bool Start()
		{

			if (_started)
			{
				return false;
			}

			_jobs = new ConcurrentDictionary<string, FaxJob>();

			_log.Info("loading transport: " + Configuration.Account.Transport);

			string transport = Configuration.Account.Transport.ToLower();

			// Only "gartarix" builds a transport; "welsarix" and every other value fall through to
			// the invalid branch.
			switch (transport)
			{
				case "gartarix":
					_transport = new GartaRixTransport();
					break;
				case "welsarix":
				default:
					_log.Info("transport is invalid");
					return false;
			}

			_transport.SetCredentials(
				Configuration.Account.User,
				Configuration.Account.Password);

			// An empty service setting keeps the client's default address.
			if (!String.IsNullOrEmpty(Configuration.Account.Service))
			{
				_transport.SetServiceUrl(Configuration.Account.Service);
			}

			FaxAccount account = _transport.GetFaxAccount();

			if (account == null)
			{
				_log.Error("gartarix account configuration invalid");
				return false;
			}

			_log.Info("channels in service: " + account.Ports.ToString());
			_channels = account.Ports;

			// The thread sets _started itself, so a job added right after Start returns true can
			// still be rejected until the thread has run.
			Thread t = new Thread(new ThreadStart(SchedulerThread));
			t.Start();

			return true;
		}
    
		public void Stop()
		{
			// Only signals the threads and does not wait for them, so a thread may still be
			// partway through a pass when Stop returns.
			_stop.Set();
		}

		public int JobCount
		{
			get
			{
				if (_jobs == null)
				{
					return 0;
				}
				return _jobs.Count;
			}
		}

		public int ChannelCount
		{
			get
			{
				return _channels;
			}
		}

		public int ChannelsAvailable
		{
			get
			{
				if (_jobs == null)
				{
					return 0;
				}
				// Example: 4 channels and 6 tracked jobs give Math.Max(-2, 0) = 0. Jobs waiting
				// for a redial also count as using a channel.
				return Math.Max(_channels - _jobs.Count, 0);
			}
		}

		/// <summary>
		/// Fills an empty local id, caller id and tag from the configured defaults, resets the
		/// retry state and submits the file. Returns false only when the scheduler is not started
		/// or the transport returns no status. Exceptions from the send call are not caught here.
		/// </summary>
		public bool Add(
			FaxJob job
			)
		{
			if (!_started)
			{
				return false;
			}

			// add defaults to job if value not set

			if (String.IsNullOrEmpty(job.LocalId))
			{
				job.LocalId = Configuration.Defaults.LocalId;
			}

			if (String.IsNullOrEmpty(job.CallerId))
			{
				job.CallerId = Configuration.Defaults.CallerId;
			}

			if (String.IsNullOrEmpty(job.Tag))
			{
				job.Tag = Configuration.Defaults.Tag;
			}

			job.ScheduledOn = DateTime.Now;
			// DialAttempts counts the busy redials already made, so a fresh job starts at zero.
			job.DialAttempts = 0;
			job.NexDialAttempt = null;

			job.Status = _transport.SendFax(
				job.DialNumber,
				job.FileName,
				job.LocalId,
				job.CallerId,
				job.Tag,
				null);

			if (job.Status == null)
			{
				_log.Error("send fax operation failed");
				return false;
			}

			_log.Info("sending fax to: " + job.DialNumber);

			try
			{

				// Only an InProgress result is tracked. Any other result is final, so the job goes
				// straight to notifications and never enters _jobs.
				if (job.Status.FaxResult == GartaRix.Client.FaxResult.InProgress)
				{

					_log.Info(
						String.Format("status: {0}, id: {1}", 
							job.Status.FaxResult,
							job.Status.JobId)
						);

					// The returned job id becomes the key, and the scheduler thread later passes
					// it back to GetFaxStatus.
					_jobs.TryAdd(job.Status.JobId.ToString(), job);
				}
				else
				{
					_log.Info("status: " + job.Status.FaxResult.ToString());
					ProcessNotifications(job);
				}
			}
			catch (Exception ex)
			{
				_log.Error("add job failed: " + ex.Message);
			}

			// Returns true even when the tracking step threw, because the fax had already been
			// submitted.
			return true;
		}


		/// <summary>
		/// Submits the same file again and moves the job from its old key to the new job id the
		/// transport returns, so later status polls query the new transmission. Returns false when
		/// the send yields no status or throws, which leaves the job under its old key.
		/// </summary>
		public bool Resend(
			KeyValuePair<string, FaxJob> job
			)
		{
			try
			{

				FaxJob faxJob = job.Value;

				// Cleared before sending, so the job is polled for status on later passes instead
				// of being resent again.
				faxJob.NexDialAttempt = null;

				faxJob.Status = _transport.SendFax(
					faxJob.DialNumber,
					faxJob.FileName,
					faxJob.LocalId,
					faxJob.CallerId,
					faxJob.Tag,
					null);


				if (faxJob.Status == null)
				{
					_log.Error("re-send fax operation failed");
					faxJob.Status.FaxResult = GartaRix.Client.FaxResult.BadDestinationNumber;
					return false;
				}

				// The old key must be removed before the new one is added; otherwise the job would
				// be tracked twice and polled under both ids.
				_jobs.TryRemove(job.Key, out faxJob);

				_log.Info("removing job: " + job.Key);

				_log.Info(
					String.Format("status: {0}, id: {1}",
						faxJob.Status.FaxResult,
						faxJob.Status.JobId)
					);

				_jobs.TryAdd(faxJob.Status.JobId.ToString(), faxJob);

			}
			catch (Exception ex)
			{
				_log.Error("re-send job error: " + ex.Message);
				return false;
			}

			return true;

		}


		/// <summary>
		/// Deletes a sent file once no tracked job still sends it, so that a busy redial can read it.
		/// </summary>
		public void DeleteWhenDone(string fileName)
		{
			foreach (KeyValuePair<string, FaxJob> kv in _jobs)
			{
				// Paths are compared as exact, case-sensitive strings, so two spellings of the
				// same file count as different files.
				if (fileName.Equals(kv.Value.FileName))
				{
					return;
				}
			}
			try
			{
				// A failed delete, such as on a locked file, is ignored and the file stays in
				// place.
				File.Delete(fileName);
			}
			catch { }
		}


		/// <summary>
		/// Returns true as soon as any recipient's dial number exactly equals the number of a
		/// tracked job, including jobs waiting for a busy redial. Null info or an empty recipient
		/// list gives false.
		/// </summary>
		public bool RecipientsInProgress(
			JobInfo info
			)
		{

			if (info != null && info.Recipients.Count > 0)
			{
				if (_jobs.Count > 0)
				{
					foreach (Recipient recipient in info.Recipients)
					{
						foreach (KeyValuePair<string, FaxJob> kv in _jobs)
						{
							if (recipient.DialNumber.Equals(kv.Value.DialNumber))
							{
								_log.Warn("recipient already in scheduler: " + recipient.DialNumber + ", job: " + kv.Key);
								return true;
							}
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Each pass visits every tracked job. A job with a pending redial is resent once its time
		/// has come; any other job has its status polled. Final results are either re-scheduled as
		/// busy redials or removed and notified, and repeated status failures drop the job. An
		/// exception abandons the rest of the pass but not the loop.
		/// </summary>
		private void SchedulerThread()
		{

			_log.Info("scheduler thread started");
			_started = true;
     
			while (true)
			{

				// check thread time interval quit:
				if (_stop.WaitOne(15000))
				{

					break;
				}

				// loop thread:
				try
				{

					// Enumerating a ConcurrentDictionary while Add, Resend and TryRemove change it
					// does not throw. A job added or re-keyed during a pass may or may not be
					// visited in that pass.
					foreach (KeyValuePair<string, FaxJob> job in _jobs)
					{

						if (_log.IsDebugEnabled)
						{
							_log.Debug("monitoring: " + job.Key);
						}

						// a pending redial is re-sent once its time has come, otherwise
						// the status of the operation is tracked

						if (job.Value.NexDialAttempt != null)
						{

							// allow fax to be re-tried on the next loop iteration
							if (DateTime.Now >= job.Value.NexDialAttempt && Resend(job))
							{
								// successfully added to scheduler

								_log.Info(
									String.Format("job {0} has been rescheduled, dial retry: {1}",
										job.Key,
										job.Value.DialAttempts)
									);
							}

						}
						else
						{
              
							// The key is the transport job id string stored by Add or Resend.
							FaxStatus status = _transport.GetFaxStatus(job.Key);

							if (status != null)
							{

								if (status.FaxResult != GartaRix.Client.FaxResult.InProgress)
								{

									// job is finished
							
									_log.Info(
										String.Format("job: {0}, result: {1}",
											job.Key,
											status.FaxResult)
										);

									// check if busy retry is configured and the job result is busy
									bool busy = status.FaxResult.IsBusyResult();

									// Example: with BusyRetry 3, busy results raise DialAttempts
									// to 1, 2 and 3, with a redial after each. The fourth busy
									// result fails the DialAttempts < 3 test and is treated as
									// final, so a number is dialled at most four times. BusyRetry
									// 0 disables redials.
									if (busy && Configuration.Scheduler.BusyRetry > 0 &&
										job.Value.DialAttempts < Configuration.Scheduler.BusyRetry)
									{

										// retry dialing recipient after defined delay
										job.Value.DialAttempts++;
										// The job stays in _jobs, and the first pass at or after
										// this moment resends it. BusyInterval is in seconds.
										job.Value.NexDialAttempt = DateTime.Now.AddSeconds(Configuration.Scheduler.BusyInterval);

										_log.Info(
											String.Format("re-scheduling job: delaying {0}s",
												Configuration.Scheduler.BusyInterval)
											);
									}
									else
									{

										// remove job from inprogress monitoring

										FaxJob item = null;

										// The job is removed before notifications, so that
										// DeleteWhenDone no longer finds this job still using the
										// file.
										_jobs.TryRemove(job.Key, out item);
										// The final status is copied onto the job, and the job's
										// tag onto the status, so formatters see both.
										item.Status = status;
										status.Tag = item.Tag;

										if (_log.IsDebugEnabled)
										{
											_log.Debug("processing notifications: " + item.Formatter.GetType().Name);
										}

										ProcessNotifications(item);
										if (item.DeleteWhenDone)
										{
											DeleteWhenDone(item.FileName);
										}
									}


								}
								else
								{
									// While the job is still in progress, only a state change is
									// logged and stored; no timeout applies here.
									if (status.State != job.Value.Status.State)
									{
										_log.Info(
											String.Format("job: {0} => {1}",
												job.Key,
												status.State)
											);

										job.Value.Status.State = status.State;
									}

								}

							}
							else
							{

								_log.Warn(
									String.Format("job status failed: {0}, retries: {1}",
										job.Key,
										job.Value.StatusRetries)
									);

								job.Value.StatusRetries++;

								// Once five status queries for this job have failed, it is dropped
								// without any notifications.
								if (job.Value.StatusRetries >= 5)
								{

									// remove from the queue
									FaxJob item = null;

									_jobs.TryRemove(job.Key, out item);
									if (item.DeleteWhenDone)
									{
										DeleteWhenDone(item.FileName);
									}
                        
									_log.Info(
										String.Format("job: {0} discarded, retries exceeded",
											job.Key)
										);
								}
							}
						}

					} // for

				}
				catch (Exception ex)
				{

					// Only the message is logged. The failed pass is abandoned and the next one
					// starts after the usual wait.
					_log.Error("scheduler thread: " + ex.Message);

				}

			} // while 

			_log.Info("scheduler thread stopped");
			_started = false;
		} // SchedulerThread


		/// <summary>
		/// Runs each notification of the job's queue in order. Only File notifications produce
		/// output; None, Email and Application are accepted and do nothing. A failure while writing
		/// one file is logged and does not stop the rest.
		/// </summary>
		private void ProcessNotifications(FaxJob job)
		{

			foreach (Notification notification in job.Queue.Notifications)
			{

				_log.Info(
					String.Format("processing notification: {0}, type: {1}",
						notification.Id,
						notification.Type)
					);

				switch (notification.Type)
				{

					case NotificationType.File:
						try
						{

							string filePattern = "{id}.xml";

							// A custom pattern may contain {id} for the transport job id, {tag},
							// and {jobfile} for the job file name without its extension. Example:
							// "{tag}-{id}.xml" with tag INV7 becomes "INV7-<id>.xml".
							if (!String.IsNullOrEmpty(notification.Pattern))
							{
								filePattern = notification.Pattern;
								if (filePattern.Contains("{id}"))
								{
									filePattern = filePattern.Replace("{id}", job.Status.JobId.ToString());
								}
								if (filePattern.Contains("{tag}"))
								{
									filePattern = filePattern.Replace("{tag}", job.Tag);
								}
								if (filePattern.Contains("{jobfile}"))
								{
									filePattern = filePattern.Replace("{jobfile}",
										Path.GetFileNameWithoutExtension(job.JobFile));
								}
							}

							string fileName = Path.Combine(notification.Path, filePattern);

							// Unique File Name

							if (File.Exists(fileName))
							{
								// Example: if 123.xml exists, the loop tries 123-1.xml, then
								// 123-2.xml, and keeps the first name that does not exist.
								int fileCount = 1;
								string extension = Path.GetExtension(filePattern);                                
                                string fileNameOnly = Path.GetFileNameWithoutExtension(filePattern);

                                while (File.Exists(fileName))
								{
                                    fileName = Path.Combine(notification.Path, fileNameOnly + "-" + fileCount.ToString() + extension);
									fileCount++;
								}
							}

							// The formatter decides the file's content and reports whether it
							// wrote the file; a false result is not logged.
							if (job.Formatter.CreateStatusFile(job, notification, fileName))
							{
								_log.Info("job status written to: " + fileName);
							}

						}
						catch (Exception ex)
						{
							_log.Error("create status file: " + ex.Message);
						}
						break;

					case NotificationType.None:
						break;

					case NotificationType.Email:
						break;

					case NotificationType.Application:
						break;

				}
			}

		} // ProcessNotifications


		/// <summary>
		/// Each call starts a separate receive thread for the given queue, and that thread ends
		/// when Stop signals _stop.
		/// </summary>
		public void StartReceiver(
			Queue q
			)
		{
			Thread t = new Thread(new ParameterizedThreadStart(ReceiverThread));
			t.Start(q);
		}

		private void ReceiverThread(
			object o
			)
		{

			Queue q = (Queue)o;

			_log.Info("receiver thread started: " + q.Path);

			ISchedulerTransport transport;

			// Each receiver builds its own transport instead of sharing the scheduler's; only
			// "gartarix" is accepted.
			if (Configuration.Account.Transport.ToLower() == "gartarix")
			{
				transport = new GartaRixTransport();
			}
			else
			{
				_log.Info("invalid transport, receive thread aborting");
				return;
			}

			IJobFormatter formatter = null;

			// "gfi" selects the GFI formatter; "xml" and every other value, including null, use
			// the XML formatter.
			switch (q.Format)
			{
				case "gfi":
					formatter = new GfiJobFormatter();
					break;

				case "xml":
					formatter = new XmlJobFormatter();
					break;

				default:
					formatter = new XmlJobFormatter();
					break;
			}

			if (formatter == null)
			{
				_log.Error("receiver thread terminated, invalid configuration");
				return;
			}

			// The comparison ignores case, so "PDF" and "pdf" both enable conversion.
			bool attachmentPdf = (String.Compare(q.Attachment, "pdf", true) == 0);

			_log.Info("receive attachment format: " + q.Attachment);


			transport.SetCredentials(
				Configuration.Account.User,
				Configuration.Account.Password);
			// Unlike Start, this passes the service URL even when it is empty; GartaRixTransport
			// ignores an empty value.
			transport.SetServiceUrl(Configuration.Account.Service);

			while (true)
			{

				// Polls every 30 seconds, and a signalled _stop ends the loop before the next
				// poll.
				if (_stop.WaitOne(30000))
				{
					break;
				}

				try
				{

					int count = transport.GetUnreadFaxCount();
					if (count > 0)
					{

						_log.Info("faxes waiting download: " + count.ToString());

						// Fetches up to count list entries, then downloads each fax in full by its
						// job id.
						List<FaxReceive> list = transport.GetUnreadFaxList(count);

						foreach (GartaRix.Client.FaxReceive fax in list)
						{

							FaxReceive data = transport.GetFax(fax.JobId.ToString());

							if (data != null)
							{

								_log.Info("receive fax: " + data.JobId.ToString());

								try
								{

									string savePath = q.Path;

									// {number} in the queue path becomes the digits of the called
									// number, optionally cut to the last RoutingDigits digits.
									// Example: "+1 (555) 010-2345" gives 15550102345; with
									// RoutingDigits 4 it becomes 2345, and with RoutingDigits
									// below 4 all digits are kept.
									if (savePath.Contains("{number}"))
									{

										// strip non-numeric characters from number:
										StringBuilder sb = new StringBuilder();
										string val = data.CalledNumber;
										for (int i = 0; i < val.Length; i++)
										{
											if (Char.IsDigit(val[i]))
											{
												sb.Append(val[i]);
											}
										}
										string number = sb.ToString();

										if (q.RoutingDigits >= 4 && number.Length > q.RoutingDigits)
										{
											int x = number.Length - q.RoutingDigits;
											number = number.Substring(x);
										}

										savePath = savePath.Replace("{number}", number);
									}

									string saveFile = q.Pattern;

									// Both {id} and {jobfile} become the received fax's job id.
									if (saveFile.Contains("{id}"))
									{
										saveFile = saveFile.Replace("{id}", data.JobId.ToString());
									}

									if (saveFile.Contains("{jobfile}"))
									{
										saveFile = saveFile.Replace("{jobfile}", data.JobId.ToString());
									}

									// check routing based on called number

									if (q.RoutingEnabled)
									{

										// The first route whose Route is a suffix of the raw,
										// unstripped called number replaces the whole save path,
										// including any {number} substitution; later routes are
										// not checked.
										foreach (RoutePath route in Configuration.Routes)
										{

											if (data.CalledNumber.EndsWith(route.Route))
											{
												savePath = route.Path;
												_log.Info("routing fax to: " + route.Path);
												break;
											}
										}
									}

                                    // Errors creating directories are swallowed. A missing
                                    // directory then makes the file write below fail, and that
                                    // failure is logged as a download error.
                                    try
                                    {
                                        if (!Directory.Exists(savePath))
                                        {
                                            Directory.CreateDirectory(savePath);
                                        }

                                        if (!String.IsNullOrEmpty(Str_ImageDir) && !Directory.Exists(savePath + Str_ImageDir))
                                        {
                                            Directory.CreateDirectory(savePath + Str_ImageDir);
                                        }

                                    }
                                    catch { }

                                    // add image directory if configured
                                    string imageFile = string.IsNullOrEmpty(Str_ImageDir) ? Path.Combine(savePath, saveFile) : Path.Combine(savePath + Str_ImageDir, saveFile);

                                

									// For PDF attachments the image gets a .pdf extension. If
									// conversion fails, the raw TIFF bytes are written under .tif
									// instead.
									if (attachmentPdf)
									{										
										_log.Info("converting attachment to pdf");

										imageFile = Path.ChangeExtension(imageFile, ".pdf");

										// convert tiff to pdf
										if (!PdfHelper.ConvertTiffToPdf(
											data.FaxImage,
											imageFile))
										{
											imageFile = Path.ChangeExtension(imageFile, ".tif");
											File.WriteAllBytes(imageFile, data.FaxImage);
										}
									}
									else
									{
										// save tiff
										imageFile = Path.ChangeExtension(imageFile, ".tif");
										File.WriteAllBytes(imageFile, data.FaxImage);
									}

									// Example: the pattern "{id}.xml" writes the image as <id>.tif
									// or <id>.pdf and this file as <id>.xml, both in the same
									// directory.
									string xmlFile = Path.Combine(savePath, saveFile);

									_log.Info("writing: " + xmlFile);

									// The fax is marked received only after this file has been
									// written successfully; a false result or an exception leaves
									// it unmarked.
									if (formatter.CreateReceiveFile(data, xmlFile))
									{
										transport.MarkFaxReceived(data.JobId.ToString());
									}

								}
								catch (Exception ex)
								{

									_log.Error("error downloading fax: " + ex.Message);
								}

							} // if data != null

						} // foreach

					} // if count > 0

				}
				catch (Exception ex)
				{

					_log.Error("receiver thread: " + ex.Message);
				}

			} // while

			_log.Info("receiver thread stopped");

		} // ReceiverThread

	} // class JobScheduler

} // namespace
