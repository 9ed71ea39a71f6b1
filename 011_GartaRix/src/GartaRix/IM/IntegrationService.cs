/*
 * Runs as a Windows service that watches the send queue folders for job files, turns each file
 * into fax jobs and hands them to a JobScheduler. OnStart loads Configuration and licenses
 * Aspose.Pdf. It then starts the scheduler, builds the ordered formatter list and starts one
 * monitor thread per online send queue, plus the receiver for the first online receive queue. Each
 * monitor thread wakes on a file creation event or once a minute, and passes matching files to
 * ProcessJobFile while the scheduler reports free channels. The stop event and the _busy counter
 * are shared by every monitor thread and let OnStop wait for them.
 */
using Aspose.Pdf;
using GartaRix.IM.Formatters;
using GartaRix.IM.Models;
using GartaRix.IM.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JobInfo = GartaRix.IM.Models.JobInfo;

namespace GartaRix.IM
{
    public class IntegrationService : ServiceBase
    {
        JobScheduler _scheduler;
        ManualResetEvent _stop;
        /// <summary>
        /// Number of monitor threads currently inside a directory scan. It is changed only with
        /// Interlocked.
        /// </summary>
        int _busy;
        List<IJobFormatter> _formatters;
        /// <summary>
        /// The match is not anchored at the start, so any path ending in a dot and one of these
        /// extensions (in any case) matches. Renamed ".bad" files never match, so they are not
        /// picked up again.
        /// </summary>
        const string JobFilePattern = @"([^\s]+(\.(?i)(txt|fcl|xml|job|ctl|fmi|eml|msg))$)";

        /// <summary>
        /// True once stop is signalled and no monitor thread is in the middle of a scan.
        /// </summary>
        bool ServiceStopped { get { return _stop.WaitOne(0) && _busy == 0; } }

        public IntegrationService()
        {
        }

        protected override void OnStart(string[] args)
        {
            _stop = new ManualResetEvent(false);
            _busy = 0;
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _log.Info("service has started: " + version);

            // load configuration settings -------------------------------------
            if (!Configuration.Load())
            {
                _log.Error("service terminating, configuration error");
                // Returns with no scheduler, formatters or threads started, so the service process
                // runs on but does nothing.
                return;
            }

            // license aspose ---------------------------------------------------
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                using (MemoryStream ms = new MemoryStream(Resource.Aspose_Total))
                {
                    // A licensing failure is only logged, and startup goes on.
                    license.SetLicense(ms);
                }
            }
            catch (Exception e)
            {
                _log.Error(" set license error: " + e.Message);
            }

            // start job scheduler ----------------------------------------------
            _scheduler = new JobScheduler();
            _scheduler.Start();

            // setup formatters -------------------------------------------------
            _formatters = new List<IJobFormatter>();
            string formatters = Settings.Default.Formatters;
            // Empty or "*" selects all seven formatters. The list order matters, because
            // GetFormatter uses the first formatter that accepts a file.
            if (string.IsNullOrEmpty(formatters) || formatters == "*")
            {
                // add all
                formatters = "fcl, xml, nextgen, gfi, nxm, eml, ctl";
            }
            foreach (string s in formatters.Split(','))
            {
                // Names are trimmed and lowercased. Unknown names are skipped without a message,
                // and a name given twice adds two instances.
                switch (s.ToLowerInvariant().Trim())
                {
                    case "fcl":
                        _formatters.Add(new FclJobFormatter());
                        break;
                    case "xml":
                        _formatters.Add(new XmlJobFormatter());
                        break;
                    case "nextgen":
                        _formatters.Add(new NextGenFormatter());
                        break;
                    case "gfi":
                        _formatters.Add(new GfiJobFormatter());
                        break;
                    case "nxm":
                        _formatters.Add(new NxmJobFormatter());
                        break;
                    case "eml":
                        _formatters.Add(new EmlJobFormatter());
                        break;
                    case "ctl":
                        _formatters.Add(new CtrlJobFormatter());
                        break;
                }
            }
            foreach (IJobFormatter f in _formatters)
            {
                _log.Info("adding formatter " + f.Name);
            }

            // setup threads ----------------------------------------------------
            foreach (Queue q in Configuration.Queues)
            {
                if (q.Type == QueueType.Send && q.Online)
                {
                    // A queue whose folder is missing gets no thread and is only logged.
                    if (Directory.Exists(q.Path))
                    {
                        Thread t = new Thread(IntegrationServiceThread);
                        t.Start(q);
                    }
                    else
                    {
                        _log.Warn("directory does not exist: " + q.Path);
                    }
                }
            }

            foreach (Queue q in Configuration.Queues)
            {
                if (q.Type == QueueType.Receive && q.Online)
                {
                    _scheduler.StartReceiver(q);
                    // Only the first online receive queue gets a receiver, and any others are
                    // ignored.
                    break;
                }
            }
        }

        public void OnStartConsole(string[] args)
        {
            OnStart(args);
        }

        protected override void OnStop()
        {
            _log.Info("service stop requested");
            // close receiver connections
            if (_scheduler != null)
            {
                // The scheduler is stopped before the event is set, so monitor threads that are
                // still scanning see zero channels and stop queuing.
                _scheduler.Stop();
            }
            _stop.Set();

            // give io threads a chance to stop
            int ticks = 0;
            do
            {
                Thread.Sleep(1000);
            } while (ticks++ < 60 && !ServiceStopped && _scheduler.JobCount > 0);
            _log.Info("service stopped");
        }

        /// <summary>
        /// Body of one monitor thread, started with a Queue of type send. It runs until the shared
        /// stop event is signalled.
        /// </summary>
        public void IntegrationServiceThread(object o)
        {
            Queue queue = (Queue)o;
            _log.Info("monitor thread started: " + queue.Path);
            AutoResetEvent changed = new AutoResetEvent(false);

            // event handles for wait
            WaitHandle[] handles = new WaitHandle[2];
            handles[0] = _stop;
            handles[1] = changed;

            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = queue.Path;
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.CreationTime;
            // The watcher only sets the event. All file work happens on this thread, and many
            // creations between waits collapse into one wake-up.
            watcher.Created += (sender, e) => changed.Set();
            watcher.EnableRaisingEvents = true;

            while (true)
            {
                // wait for job file created, 60 second poll
                if (WaitHandle.WaitAny(handles, 60 * 1000) == 0)
                    break;

                Interlocked.Increment(ref _busy);
                try
                {
                    // When no channel is free the files stay in place and are picked up on a later
                    // wake-up.
                    if (_scheduler.ChannelsAvailable > 0)
                    {
                        Thread.Sleep(1000);
                        // process job files
                        string[] files = Directory.GetFiles(queue.Path);
                        if (files != null && files.Length > 0)
                        {
                            foreach (string sourceFile in files)
                            {
                                // The scan stops as soon as queued jobs use up the channels.
                                // Remaining files wait for the next pass.
                                if (_scheduler.ChannelsAvailable <= 0)
                                    break;

                                if (Regex.IsMatch(sourceFile, JobFilePattern))
                                {
                                    ProcessJobFile(sourceFile, queue);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error("monitor thread: " + e.Message);
                }
                // Placed after the try so the count drops even when processing throws.
                Interlocked.Decrement(ref _busy);
            }
            watcher.Dispose();
            changed.Dispose();

            _log.Info("monitor thread stopped: " + queue.Path);
        }

        /// <summary>
        /// Parses one job file, queues a FaxJob per recipient, then deletes the job file. Any
        /// failure instead renames it to ".bad". A deferred job returns early and leaves the file
        /// for a later scan.
        /// </summary>
        private void ProcessJobFile(string JobFile, Queue q)
        {
            _log.Info("processing job file: " + JobFile);
            bool errors = false;

            try
            {
                // get format for job file
                IJobFormatter formatter = GetFormatter(JobFile);
                if (formatter == null)
                {
                    _log.Info("file format unrecognized");
                    errors = true;
                }
                else
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug("using formatter: " + formatter.GetType().Name);
                    }
                    // parse job file
                    JobInfo job = formatter.ParseJobFile(JobFile);
                    if (job == null)
                    {
                        _log.Error("parse job file failed");
                        errors = true;
                    }
                    else if (job.Recipients.Count == 0)
                    {
                        _log.Error("no recipients found");
                        errors = true;
                    }
                    else if (job.Attachments.Count == 0)
                    {
                        _log.Error("no attachments found");
                        errors = true;
                    }
                    else
                    {
                        if (!Configuration.Scheduler.CallConcurrence)
                        {
                            // check for call concurrence
                            if (_scheduler.RecipientsInProgress(job))
                            {
                                _log.Warn("recipient in progress, deferring job");
                                // The return skips both the rename and the delete, so the same
                                // file is tried again on the next scan.
                                return;
                            }
                        }

                        // merge attachments - convert to pdf
                        if (job.Attachments.Count > 1)
                        {
                            using (Document merged = new Document())
                            {
                                foreach (Attachment attachment in job.Attachments)
                                {
                                    Document doc = null;
                                    switch (Path.GetExtension(attachment.FileName).ToLower())
                                    {
                                        case ".tif":
                                        case ".tiff":
                                            {
                                                try
                                                {
                                                    // convert tiff to pdf
                                                    string pdfPath = Path.GetTempFileName();
                                                    PdfHelper.ConvertTiffToPdf(File.ReadAllBytes(attachment.FileName), pdfPath);
                                                    doc = new Document(pdfPath);
                                                    File.Delete(pdfPath);
                                                }
                                                catch
                                                {
                                                    _log.Error("error converting: " + attachment.FileName);
                                                    // Marks the job file for renaming to ".bad", while
                                                    // merging goes on with the other attachments.
                                                    errors = true;
                                                }
                                            }
                                            break;
                                        case ".pdf":
                                            {
                                                doc = new Document(attachment.FileName);
                                            }
                                            break;
                                    }
                                    if (doc != null)
                                    {
                                        merged.Pages.Add(doc.Pages);
                                        _log.Info("merging attachment: " + attachment.FileName + ", pages: " + doc.Pages.Count);
                                    }
                                }
                                // save result
                                string fname = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(JobFile) + ".pdf");
                                merged.Save(fname);
                                job.Attachments.Add(new Attachment() { FileName = fname, DeleteWhenDone = true });
                            }
                        }

                        // check for attachments format ...
                        string fileName = job.Attachments[job.Attachments.Count - 1].FileName;

                        // check for pdf to tiff conversion ...
                        if (Settings.Default.LocalRender && fileName.Contains(".pdf"))
                        {
                            byte[] buffer = File.ReadAllBytes(fileName);
                            if (PdfHelper.IsPdf(buffer))
                            {
                                _log.Info("rendering document");
                                byte[] tiff = PdfHelper.ConvertPdfToTiff(buffer);
                                fileName = Path.ChangeExtension(fileName, "tiff");
                                // mark for auto delete
                                job.Attachments.Add(new Attachment { FileName = fileName, DeleteWhenDone = true });
                                try
                                {
                                    File.WriteAllBytes(fileName, tiff);
                                }
                                catch (Exception e2)
                                {
                                    _log.Error("error wriring file: " + e2.Message);
                                    errors = true;
                                    // With no file to send, no FaxJob is queued and the job file
                                    // is later renamed to ".bad".
                                    fileName = null;
                                }
                            }
                        }

                        // add jobs to be sent
                        if (fileName != null)
                        foreach (Recipient recipient in job.Recipients)
                        {
                            FaxJob j = new FaxJob()
                            {
                                Queue = q,
                                Formatter = formatter,
                                JobFile = JobFile,
                                DialNumber = recipient.DialNumber,
                                FileName = fileName,
                                LocalId = job.LocalId,
                                CallerId = job.CallerId,
                                Tag = job.Tag,
                                DeleteWhenDone = job.Attachments.Exists(a => a.DeleteWhenDone && a.FileName == fileName)
                            };
                            _scheduler.Add(j);
                        }
                        // purge attachments
                        foreach (Attachment attachment in job.Attachments)
                        {
                            if (attachment.DeleteWhenDone)
                            {
                                try
                                {
                                    if (_log.IsDebugEnabled)
                                    {
                                        _log.Debug("delete: " + attachment.FileName);
                                    }
                                    // the sent file stays while a job may redial it
                                    if (attachment.FileName == fileName)
                                        _scheduler.DeleteWhenDone(fileName);
                                    else
                                        File.Delete(attachment.FileName);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("error parsing job file: " + ex.Message);
                errors = true;
            }

            // A job file such as "job1.xml" becomes "job1.bad". When that name is taken it becomes
            // "job1.<ticks>.bad" instead.
            if (errors)
            {
                string errorFile = Path.ChangeExtension(JobFile, ".bad");
                if (File.Exists(errorFile))
                {
                    errorFile = Path.ChangeExtension(JobFile, "." + DateTime.Now.Ticks + ".bad");
                }
                // File.Move throws if the .bad file already exists, so an existing one gets a
                // unique name above; this call sits outside the try.
                File.Move(JobFile, errorFile);
                _log.Error("job file renamed to: " + errorFile);
            }
            else
            {
                // The job file is deleted as soon as its jobs are queued. The FaxJob keeps only
                // its path.
                File.Delete(JobFile);
            }
        }

        /// <summary>
        /// Reads the whole file as UTF-8 and returns the first formatter in configured order whose
        /// IsValidJobFile accepts the text. A read error or no match returns null, and
        /// ProcessJobFile treats that as an unrecognized format.
        /// </summary>
        public IJobFormatter GetFormatter(string JobFile)
        {
            IJobFormatter formatter = null;
            try
            {
                byte[] b = File.ReadAllBytes(JobFile);
                string txt = Encoding.UTF8.GetString(b);
                foreach (IJobFormatter f in _formatters)
                {
                    if (f.IsValidJobFile(txt))
                    {
                        formatter = f;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("GetFormatter: " + e.Message);
            }
            return formatter;
        }

        /// <summary>
        /// One logger for all instances and monitor threads of the service.
        /// </summary>
        static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(IntegrationService));

    }
}
