/*
 * Runs a hosted background loop that sends queued outbound faxes through the GartaRix client and
 * turns finished jobs into sent-item records with notifications. ExecuteAsync loads the fax
 * account and works out the channel limit. On each pass while the data monitor reports online, it
 * polls active jobs through UpdateActiveJobs and fills free channels with pending jobs through
 * JobSubmit. Finished jobs go to JobComplete, which writes the sent item, deletes the outbox row,
 * cleans up files, posts webhooks and runs the job processor's notifications. Push events from the
 * client call Update to wake the loop early; otherwise each pass waits up to SchedulerDelay.
 * MaxChannels is set from stored configuration in the constructor and clamped to the account's
 * ports in ExecuteAsync.
 */
using GartaRix.Client;
using GartaRix.Data;
using GartaRix.Data.Dapper;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Processors;
using GartaRix.Integration.Service.Models;
using GartaRix.Imaging.Pdf;
using GartaRix.Imaging.Tiff;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Integration.Service.Models.DmlQueries;
using RunProcessAsTask;
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service
{
    /// <summary>
    /// Registered both as a hosted service and as ISchedulerService, so other components can read
    /// the channel counts, the online state and the account, and can call Update to trigger an
    /// early pass.
    /// </summary>
    public class SchedulerService : BackgroundService, ISchedulerService
    {
        private readonly ILogger<SchedulerService> _logger;
        private readonly IAsyncRepository<Models.Inbox> _inbox;
        private readonly IAsyncRepository<Models.Outbox> _outbox;
        private readonly IAsyncRepository<Models.SentItem> _sentItem;
        private readonly IAsyncRepository<Models.Route> _routes;
        private readonly ServiceAlertNotifier _alertNotifier;
        private readonly IReceiverService _receiver;
        private readonly IDataProtector _protector;
        private readonly IDataMonitorService _monitor;
        private readonly Settings _settings;
        /// <summary>
        /// The first configured queue of type Send, or null if there is none. JobComplete falls
        /// back to it when no queue path matches a job's directory.
        /// </summary>
        private readonly Queue _sendQueue;
        private readonly WebhookClient _webhookClient;
        private readonly GartaRixClient _client;
        /// <summary>
        /// Created with an initial count of 0, so the scheduler loop's timed wait runs for the full
        /// delay unless Update signals it first.
        /// </summary>
        private readonly SemaphoreSlim _update;
        /// <summary>
        /// Null until ExecuteAsync fetches the account, so Account reads null before the first loop
        /// run.
        /// </summary>
        private FaxAccount _account;
        private readonly IList<IJobProcessor> _processors;
        /// <summary>
        /// Read once from the stored service configuration. It is false when no row exists or the
        /// read throws. It changes how pending jobs are counted and selected.
        /// </summary>
        private readonly bool _clustered;
        /// <summary>
        /// Maximum wait between scheduler passes, in milliseconds (30 seconds).
        /// </summary>
        private const int SchedulerDelay = 30000;

        public int TotalChannels { get; private set; }
        public int MaxChannels { get; private set; }
        /// <summary>
        /// Derived from the last HTTP status the client recorded. 401 maps to Unauthorized. 200,
        /// 204 and 404 all count as Online, so a not-found reply still means the service was
        /// reachable. Any other code, or no client, reads as Offline.
        /// </summary>
        public OnlineState OnlineState
        {
            get
            {
                if (_client != null)
                {
                    switch (_client.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            return OnlineState.Unauthorized;
                        case HttpStatusCode.OK:
                        case HttpStatusCode.NoContent:
                        case HttpStatusCode.NotFound:
                            return OnlineState.Online;
                    }
                }
                return OnlineState.Offline;
            }
        }

        public FaxAccount Account
        {
            get { return _account; }
        }

        /// <summary>
        /// The job processors JobProcessor.Load built from the settings, in configured order.
        /// </summary>
        public IList<IJobProcessor> Processors => _processors;

        public SchedulerService(
            ILogger<SchedulerService> logger,
            IAsyncRepository<Models.Inbox> inbox,
            IAsyncRepository<Models.Outbox> outbox,
            IAsyncRepository<Models.SentItem> sentItem,
            IAsyncRepository<Models.Route> routes,
            IAsyncRepository<Models.ServiceAlert> alerts,
            IAsyncRepository<Models.ServiceConfiguration> config,
            IServiceProvider serviceProvider,
            IOptionsMonitor<Settings> settings,
            ITextToPdfConverter textToPdfConverter,
            IDataProtectionProvider provider,
            IDataMonitorService monitor)
        {
            _logger = logger;
            _inbox = inbox;
            _outbox = outbox;
            _sentItem = sentItem;
            _routes = routes;
            _settings = settings.CurrentValue;
            _monitor = monitor;
            // Values such as the API key can only be unprotected with this same purpose string.
            // The one protector is shared with the alert notifier, the webhook client, the
            // processors and mail documents.
            _protector = provider.CreateProtector("Eris.Service");
            _alertNotifier = new ServiceAlertNotifier(_logger, alerts, _protector, _settings);
            // Resolved optionally; when no receiver is registered this is null, and the receive
            // event is never subscribed below.
            _receiver = (IReceiverService)serviceProvider.GetService(typeof(IReceiverService));

            // FirstOrDefault yields null when no Send queue exists. JobComplete relies on this
            // only if no queue path matches.
            _sendQueue = _settings.Queues.FirstOrDefault(x => x.Type == QueueType.Send);
            // The count starts at 0 with a maximum of 1, so repeated signals before the loop waits
            // do not pile up into extra passes.
            _update = new SemaphoreSlim(0, 1);
            _webhookClient = new WebhookClient(logger, _protector)
            {
                Timeout = _settings.NetworkTimeout
            };

            // Loads the imaging library license from the named file before the processors are
            // built.
            Spire.License.LicenseProvider.SetLicenseFileName("license.elic.xml");
            Spire.License.LicenseProvider.LoadLicense();

            // The processors are built once from the settings snapshot. Later settings changes are
            // not picked up, because _settings holds CurrentValue as read here.
            _processors = JobProcessor.Load(_settings, logger, _protector, _alertNotifier, textToPdfConverter, false);

            // A failed configuration read is ignored. The defaults then apply: not clustered, and
            // MaxChannels 0, which ExecuteAsync later treats as "use all account ports".
            try
            {
                ServiceConfiguration cfg = config.All().FirstOrDefault();
                if (cfg != null)
                {
                    _clustered = cfg.IsClustered;
                    MaxChannels = cfg.MaxChannels;
                }
            }
            catch
            {
            }

            // The API key is stored protected and unprotected here. The push event handlers are
            // attached before StartAsync starts the listener, so no early event is missed.
            _client = new GartaRixClient(_protector.TryUnprotect(_settings.ApiKey))
            {
                ServiceAddress = _settings.ServiceUrl,
                Timeout = _settings.NetworkTimeout
            };
            _client.FaxStatusEvent += OnFaxStatusEvent;
            if (_receiver != null)
                _client.FaxReceiveEvent += OnFaxReceiveEvent;
        }

        /// <summary>
        /// Raised by the client's push listener. Exceptions from the receiver are swallowed so that
        /// a failing receive update does not propagate back into the client's event dispatch.
        /// </summary>
        private void OnFaxReceiveEvent(object o, FaxReceiveEventArgs e)
        {
            _logger.LogInformation("new fax received: " + e.Receive.JobId);
            try
            {
                _receiver.Update();
            }
            catch
            {
            }
        }

        /// <summary>
        /// For a finished job, this records delivery time on the sent item when it differs from the
        /// completion time. It then wakes the scheduler so UpdateActiveJobs polls and closes the
        /// job without waiting out the delay. In-progress updates are only logged.
        /// </summary>
        private void OnFaxStatusEvent(object o, FaxStatusEventArgs e)
        {
            if (e.Status.FaxResult != FaxResult.InProgress)
            {
                // Only a real delivery timestamp that differs from the completion time triggers
                // the sent-item update. When both are null, or both are equal, no update is made.
                if (e.Status.CompletedOn != e.Status.DeliveredOn)
                {
                    if (e.Status.DeliveredOn.HasValue)
                    {
                        _logger.LogInformation($"status: {e.Status.JobId} => Delivered");
                        try
                        {
                            // The update may run before JobComplete has inserted the sent item for
                            // this job; any error is only logged as a warning.
                            _sentItem.Query(new SentItemSetDeliveredOnQuery()
                            {
                                JobId = e.Status.JobId,
                                DeliveredOn = e.Status.DeliveredOn.Value
                            });
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning("error updating sent item: " + ex.Message);
                        }
                    }
                }
                Update();
            }
            else
            {
                // An in-progress status in the Failed state with some pages already delivered is
                // dropped without logging.
                if (e.Status.State == FaxState.Failed && e.Status.PagesDelivered > 0)
                {
                    return;
                }
                _logger.LogInformation($"status: {e.Status.JobId} => {e.Status.State}");
            }
        }

        /// <summary>
        /// Starts the client's push listener before the base class launches ExecuteAsync, so status
        /// and receive events can arrive while the loop runs.
        /// </summary>
        public override Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("scheduler service is starting");
            _logger.LogInformation("clustered mode: " + _clustered);
            _client.StartPushListener(true);
            return base.StartAsync(cancellationToken);
        }

        /// <summary>
        /// Signals the semaphore the scheduler loop waits on, ending the current wait early. It is
        /// safe to call from event handlers on other threads.
        /// </summary>
        public void Update()
        {
            _update.Set();
        }

        /// <summary>
        /// Queries the remote service for one job's status.
        /// </summary>
        public async Task<FaxStatus> GetFaxStatusAsync(Guid id)
        {
            return await _client?.GetFaxStatusAsync(id);
        }

        /// <summary>
        /// Runs until the host cancels. It returns at once, with an error alert, if the account
        /// cannot be loaded, so no jobs are ever sent in that case.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            cancellationToken.Register(delegate { _logger.LogInformation("scheduler service is stopping"); });

            _account = await _client.GetFaxAccountAsync();
            if (_account == null)
            {
                string message = "Error retrieving account information, please check settings";
                _logger.LogError(message);
                await _alertNotifier.CreateAlertAsync(ServiceAlertType.Error, message, _settings.ServiceId);
                return;
            }

            // A configured limit of 0 or less means use every account port; otherwise the lower of
            // the two applies. For example, a configured 4 with 8 ports gives 4, 0 with 8 ports
            // gives 8, and 12 with 8 ports gives 8.
            MaxChannels = MaxChannels <= 0 ? _account.Ports : Math.Min(_account.Ports, MaxChannels);
            TotalChannels = _account.Ports;
            _logger.LogInformation(string.Format("service account: {0}, available channels: {1}{2}", _account.Name,
                _account.Ports, MaxChannels == _account.Ports ? string.Empty : ", limit: " + MaxChannels));

            var activeCountQuery = new OutboxActiveCountQuery()
                { ServiceId = _settings.ServiceId };
            var activeQuery = new OutboxActiveQuery()
                { ServiceId = _settings.ServiceId };
            // In clustered mode the pending count uses service id 0 instead of this service's id.
            // The next-job query is told about clustering separately.
            var pendingCountQuery = new OutboxPendingCountQuery()
            {
                ServiceId =  _clustered ? 0 : _settings.ServiceId
            };
            var pendingNextQuery = new OutboxPendingNextQuery()
            {
                IsClustered = _clustered,
                ServiceId = _settings.ServiceId
            };
            int active;
            int pending;

            // Each pass runs only when the data monitor reports online. Any exception in a pass is
            // logged, unless shutdown is under way, and the loop still waits and tries again.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    bool online = await _monitor.IsOnlineAsync();
                    if (online)
                    {
                        // Active jobs are polled first so completed ones are closed before free
                        // channels are counted. The local active count is not reduced by jobs
                        // closed in that poll, so freed channels are used on the next pass.
                        active = await _outbox.CountAsync(activeCountQuery);
                        if (active > 0)
                            await UpdateActiveJobs(activeQuery, cancellationToken);
                        if (active < MaxChannels)
                        {
                            pending = await _outbox.CountAsync(pendingCountQuery);
                            if (pending > 0 && active < MaxChannels)
                            {
                                _logger.LogInformation(
                                    $"pending jobs: {pending}, active: {active}/{MaxChannels}");
                                // Pulls one pending job at a time until channels are full or none
                                // remain. Only jobs accepted as in progress raise active. Failed
                                // submissions are completed or rescheduled without using a
                                // channel, so the loop keeps pulling.
                                while (active < MaxChannels)
                                {
                                    var job = await _outbox.QueryOneAsync(pendingNextQuery);
                                    if (job == null)
                                        break;

                                    // With concurrent calls disabled, a job whose number already
                                    // has a call under way is held for RedialDelay. The continue
                                    // then fetches the next pending job without submitting this
                                    // one.
                                    if (!_settings.ConcurrentCalls)
                                    { 
                                        var u = await _outbox.CountAsync(new OutboxCallCountQuery()
                                            {DialNumber = job.DialNumber});
                                        if (u > 0)
                                        {
                                            await _outbox.QueryAsync(
                                                new OutboxRescheduleQuery()
                                                {
                                                    Id = job.Id,
                                                    HoldUntil = DateTime.UtcNow.Add(_settings.RedialDelay)
                                                });
                                            continue;
                                        }
                                    }

                                    FaxStatus status = await JobSubmit(job);
                                    // The remote job id is stored against the outbox row so
                                    // UpdateActiveJobs can poll it. A GenericRetry result only
                                    // reschedules, with no hold time. Any other non-progress
                                    // result closes the job at once.
                                    if (status.FaxResult == FaxResult.InProgress)
                                    {
                                        await _outbox.QueryAsync(
                                            new OutboxSetJobIdQuery()
                                            {
                                                Id = job.Id, JobId = status.JobId, ServiceId = _settings.ServiceId
                                            });
                                        active++;
                                    }
                                    else
                                    {
                                        if (status.FaxResult == FaxResult.GenericRetry)
                                        {
                                            await _outbox.QueryAsync(
                                                new OutboxRescheduleQuery() {Id = job.Id});
                                        }
                                        else
                                            await JobComplete(job, status);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogError("scheduler service: " + ex.Message);
                    }
                }
                
                // Waits up to 30 seconds or until Update signals. A cancelled token makes this
                // throw out of the loop, which ends ExecuteAsync.
                await _update.WaitAsync(SchedulerDelay, cancellationToken);
            }
        }

        /// <summary>
        /// The base call cancels the ExecuteAsync token first. Then the push listener is stopped
        /// and the semaphore disposed; the base task is returned so the host can await the loop's
        /// end.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("scheduler service stop requested");
            var task = base.StopAsync(cancellationToken);
            _client?.StopPushListener();
            _update?.Dispose();
            return task;
        }

        /// <summary>
        /// Polls each active outbox row that has a remote job id. Rows without a job id, or whose
        /// status comes back null, are left active for a later pass. Any exception ends the poll
        /// for this pass and is only logged.
        /// </summary>
        private async Task UpdateActiveJobs(OutboxActiveQuery query, CancellationToken cancellationToken)
        {
            try
            {
                IEnumerable<Models.Outbox> items = await _outbox.QueryAsync(query);
                if (items == null || !items.Any())
                    return;

                foreach (var item in items)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    bool close;
                    if (item.JobId != null)
                    {
                        close = false;
                        // This is a blocking status call, made once per active job on each pass.
                        var status = _client.GetFaxStatus(item.JobId.Value);
                        if (status != null)
                        {
                            if (status.FaxResult != FaxResult.InProgress)
                            {
                                // A busy result always qualifies for redial; with RedialOnError
                                // set, every non-success result does too.
                                bool redial = status.FaxResult.IsBusyResult();
                                if (status.FaxResult != FaxResult.Success
                                    && _settings.RedialOnError)
                                    redial = true;
                                // DialAttempts counts earlier attempts. With DialAttempts set to
                                // 3, rows at 0 or 1 attempts are re-queued and a row at 2 is
                                // closed, for three dials in all.
                                if (redial
                                    && item.DialAttempts < _settings.DialAttempts - 1)
                                {
                                    _logger.LogInformation(
                                        $"re-queue for redial: {item.JobId}, attempts: {item.DialAttempts + 1}");
                                    await _outbox.QueryAsync(new OutboxRedialQuery()
                                    {
                                        Id = item.Id,
                                        HoldUntil = DateTime.UtcNow.Add(_settings.RedialDelay)
                                    });
                                    close = false;
                                }
                                else
                                    close = true;
                            }

                            if (close)
                            {
                                _logger.LogInformation($"job: {item.JobId} completed, result: {status.FaxResult}");
                                await JobComplete(item, status);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("update active jobs: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the send request from the outbox row, reading the whole image file into memory.
        /// Empty local id, caller id, tag and time zone fields take the configured defaults. Any
        /// exception, or a null reply, yields a synthetic Error status stamped with the current UTC
        /// time, so the caller completes the job instead of retrying it.
        /// </summary>
        private async Task<FaxStatus> JobSubmit(Models.Outbox item)
        {
            try
            {
                var fax = new FaxSend()
                {
                    DialNumber = item.DialNumber,
                    FaxImage = File.ReadAllBytes(item.FileName),
                    TotalPages = item.TotalPages,
                    CallerId = item.CallerId,
                    LocalId = item.LocalId,
                    Tag = item.Tag,
                    TZ = item.TZ
                };
                if (string.IsNullOrEmpty(fax.LocalId))
                    fax.LocalId = _settings.Defaults.LocalId;
                if (string.IsNullOrEmpty(fax.CallerId))
                    fax.CallerId = _settings.Defaults.CallerId;
                if (string.IsNullOrEmpty(fax.Tag))
                    fax.Tag = _settings.Defaults.Tag;
                if (string.IsNullOrEmpty(fax.TZ))
                    fax.TZ = _settings.Defaults.TZ;

                var status = await _client.SendFaxAsync(fax);
                if (status != null)
                {
                    if (status.FaxResult == FaxResult.InProgress)
                        _logger.LogInformation($"job {status.JobId} => {fax.DialNumber}, status: {status.FaxResult}");
                    else
                    {
                        _logger.LogError($"job to {fax.DialNumber} failed, status: {status.FaxResult}");
                    }

                    return status;
                }

                _logger.LogError("job to " + fax.DialNumber + " failed, status: unavailable");
            }
            catch (Exception ex)
            {
                _logger.LogError("job submit exception: " + ex.Message);
            }

            return new FaxStatus() {CompletedOn = DateTime.UtcNow, FaxResult = FaxResult.Error};
        }

        /// <summary>
        /// Turns a finished outbox row into a sent item, removes the row, and then runs file
        /// cleanup, webhooks and processor notifications. Any unhandled exception is logged and
        /// raised as a service alert rather than rethrown, so the scheduler loop continues.
        /// </summary>
        private async Task JobComplete(Models.Outbox item, FaxStatus status)
        {
            try
            {
                ServiceProperties serviceProps = null;
                // Malformed service-property JSON is logged and treated as absent. The sent item
                // is still written, but any steps that need the properties are skipped.
                if (!string.IsNullOrEmpty(item.ServiceProperties))
                {
                    try
                    {
                        serviceProps = JsonConvert.DeserializeObject<ServiceProperties>(item.ServiceProperties);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("service properties: " + ex.Message);
                    }
                }

                // A row that never got a remote job id (for example, a failed submit) gets a fresh
                // id. DialAttempts is incremented to count the attempt that just finished, and a
                // missing completion time becomes the current UTC time.
                var t = new SentItem()
                {
                    JobId = item.JobId ?? Guid.NewGuid(),
                    Id = item.Id,
                    FaxResult = status.FaxResult,
                    CompletedOn = status.CompletedOn ?? DateTime.UtcNow,
                    DeliveredOn = status.DeliveredOn,
                    ServiceId = item.ServiceId,
                    ScheduledOn = item.ScheduledOn,
                    DialNumber = item.DialNumber,
                    DialAttempts = item.DialAttempts + 1,
                    LocalId = item.LocalId,
                    CallerId = item.CallerId,
                    RemoteId = status.RemoteId,
                    PagesDelivered = status.PagesDelivered,
                    TotalPages = item.TotalPages,
                    Tag = item.Tag,
                    ConnectTime = status.ConnectTime,
                    ConnectSpeed = status.ConnectSpeed,
                    Processor = item.Processor,
                };
                if (serviceProps?.Parameters != null)
                {
                    foreach (var p in serviceProps.Parameters)
                    {
                        // Keys match case-insensitively through ToLower. "user-name" is an alias
                        // of user1 and "job-name" of user2; other keys are ignored. A later key
                        // overwrites an earlier one mapped to the same field.
                        switch (p.Key.ToLower())
                        {
                            case "user1" :
                            case "user-name" :
                                t.User1 = (string)p.Value;
                                break;
                            case "user2" :
                            case "job-name" :   
                                t.User2 = (string)p.Value;
                                break;
                            case "user3" :
                                t.User3 = (string)p.Value;
                                break;
                            case "user4" :
                                t.User4 = (string)p.Value;
                                break;
                            case "user5" :
                                t.User5 = (string)p.Value;
                                break;
                        }
                    }
                }
                // The sent item is inserted before the outbox row is deleted, so a failed insert
                // leaves the job in the outbox.
                await _sentItem.InsertAsync(t);
                await _outbox.DeleteAsync(item.Id);
                if (item.DeleteWhenDone.GetValueOrDefault())
                {
                    try
                    {
                        // The file is deleted only when no remaining outbox row references the
                        // same job file. Cleanup errors are ignored.
                        var usages = _outbox.Count(new OutboxJobCountQuery() { JobFile = item.JobFile });
                        if (usages == 0)
                        {
                            _logger.LogInformation("cleanup: " + item.FileName);
                            System.IO.File.Delete(item.FileName);
                        }
                    }
                    catch
                    {
                    }
                }

                string outputFile = null;
                // The notification queue is the one whose path equals the job file's directory
                // (case-insensitive), otherwise the Send queue. If neither exists, q is null and
                // the webhook step throws into the outer catch.
                Queue q = _settings.Queues
                    .Where(o => (o.Path).Equals(Path.GetDirectoryName(item.JobFile), StringComparison.CurrentCultureIgnoreCase))
                    .FirstOrDefault() ?? _sendQueue;

                if (q.Webhooks?.Any() == true)
                {
                    foreach (var webhook in q.Webhooks)
                    {
                        await _webhookClient.PostAsync(webhook, status);
                    }
                }

                // The processor is looked up by the type stored on the row. If none matches, no
                // notifications are sent.
                IJobProcessor processor = _processors.GetJobProcessorByType(item.Processor);
                if (processor != null)
                {
                    // Service-only processors report only through CreateStatusAsync, and only when
                    // service properties were parsed. outputFile is still null on this path.
                    if (processor.ServiceOnly)
                    {
                        if (serviceProps != null)
                        {
                            _logger.LogInformation("service notification: " + serviceProps.Service);
                            await processor.CreateStatusAsync(status, item, serviceProps, outputFile);
                        }
                    }
                    else
                    {
                        // Notifications run in their configured order. An Exec entry needs
                        // outputFile from an earlier File entry in the same list, otherwise it is
                        // skipped with a warning.
                        foreach (var n in q.Notifications)
                        {
                            _logger.LogInformation("notification: " + n.Type);
                            switch (n.Type)
                            {
                                case NotificationType.File:
                                    string ext = processor.Type.ToLower();
                                    // Without a pattern the name is the job id plus the lowercased
                                    // processor type as extension. For example, type "XML" with
                                    // job id g gives "g.xml". In a pattern, {id}, {tag}, {jobfile}
                                    // (the job file name without extension) and {date} (the local
                                    // date as yyyy-MM-dd) are substituted.
                                    string fileName = string.IsNullOrEmpty(n.Pattern) ? "{id}." + ext : n.Pattern;
                                    if (fileName.Contains("{id}"))
                                        fileName = fileName.Replace("{id}", status.JobId.ToString());
                                    if (fileName.Contains("{tag}"))
                                        fileName = fileName.Replace("{tag}", item.Tag);
                                    if (fileName.Contains("{jobfile}"))
                                        fileName = fileName.Replace("{jobfile}", System.IO.Path.GetFileNameWithoutExtension(item.JobFile));
                                    if (fileName.Contains("{date}"))
                                        fileName = fileName.Replace("{date}", DateTime.Now.ToString("yyyy'-'MM'-'dd"));
                                    outputFile = Tools.UniqueFile(Path.Combine(n.Path, fileName));
                                    _logger.LogInformation("creating status file: " + outputFile);
                                    processor.CreateStatusFile(status, item, serviceProps, outputFile);
                                    break;
                                case NotificationType.Email:
                                    try
                                    {
                                        string subject = null;
                                        // A "subject" parameter becomes the reply subject prefixed
                                        // with "RE: ". Otherwise a default delivery subject with
                                        // the number and result is used. The notification's Path
                                        // serves as the mail destination.
                                        if (serviceProps?.Parameters.TryGetValue("subject", out var sp) == true)
                                        {
                                            subject = "RE: " + sp;
                                        }
                                        else
                                        {
                                            subject = $"Fax delivery notification {status.DialNumber}: {status.FaxResult}";
                                        }
                                        MailDocument doc = new MailDocument(_logger, _settings, _protector);
                                        await doc.MailReplyAsync(status, n.Path, subject, serviceProps);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError("error sending email notification: " + ex.Message);
                                    }

                                    break;
                                case NotificationType.Exec:
                                    try
                                    {
                                        if (outputFile == null)
                                        {
                                            _logger.LogWarning("cannot invoke exec without status file");
                                            break;
                                        }

                                        // Runs the program at the notification path, passing the
                                        // status file just written as its argument.
                                        ProcessLauncher launcher = new ProcessLauncher(_logger);
                                        await launcher.StartAsync(n.Path, outputFile);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError("error during exec: " + ex.Message);
                                    }

                                    break;
                            }
                        }

                        // Separate from the queue's notifications. When the processor requests
                        // email notification, a reply goes to the address in the job's "email"
                        // parameter, if present, using the same subject rule.
                        if (processor.EmailNotify)
                        {
                            if (serviceProps?.Parameters.ContainsKey("email") == true)
                            {
                                try
                                {
                                    string email = (string)serviceProps.Parameters["email"];
                                    string subject = serviceProps.Parameters.ContainsKey("subject")
                                        ? "RE: " + (serviceProps.Parameters["subject"])?.ToString()
                                        : $"Fax delivery notification {status.DialNumber}: {status.FaxResult}";
                                    MailDocument doc = new MailDocument(_logger, _settings, _protector);
                                    await doc.MailReplyAsync(status, email, subject, serviceProps);
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogError("error sending email notification: " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through both the log and a stored service alert, which also
                // carries the exception.
                string message = $"error completing {item.JobId}, exception: {ex.Message}";
                _logger.LogError(message);
                await _alertNotifier.CreateAlertAsync(ServiceAlertType.Error, message, _settings.ServiceId, ex);
            }
        }
    }
}
