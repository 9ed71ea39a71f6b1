/*
 * Drives a fixed number of logical fax channels through a web-service account using
 * GartaRixClient. Start reads configuration, builds the client (with an optional proxy), checks
 * the account, sizes one FaxEvent slot per account port, restores waiting jobs from FaxEventCache,
 * and then launches ConnectionMonitor on its own thread. SendFax claims a channel, uploads the
 * image and leaves the job for the monitor. On each pass the monitor polls job status
 * (UpdateEvents), finishes jobs through a waiting caller's DoneEvent or ReportFaxSendEvent, and
 * pulls inbound faxes (CheckReceiveEvents). Push events from the client only set _update to wake
 * the monitor early. Stop signals _stop, waits for the monitor and saves active jobs to the cache.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GartaRix.Common;
using GartaRix.Client;

namespace GartaRix.Services
{
    public class GartaRixDriver : IDisposable
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(GartaRixDriver));

        /// <summary>
        /// Raised from ReportFaxSendEvent once a submitted job has a final result. Exceptions
        /// thrown by the handler are logged and do not stop the channel from going idle.
        /// </summary>
        public FaxSendEvent SendEvent {
            get { return _sendEvent; }
            set { _sendEvent = value; }
        }
        private FaxSendEvent _sendEvent;

        /// <summary>
        /// When this is null, CheckReceiveEvents returns at once and no inbound faxes are fetched.
        /// A true return from the handler marks the fax as received at the service.
        /// </summary>
        public GartaRix.Common.FaxReceiveEvent ReceiveEvent {
            get { return _receiveEvent; }
            set { _receiveEvent = value; }
        }
        private GartaRix.Common.FaxReceiveEvent _receiveEvent;

        private GartaRixConfiguration _config;
        private GartaRixClient _client;
        private FaxReceiveMode _receiveMode;

        /// <summary>
        /// One slot per channel, allocated in Start. The elements are structs, so every change must
        /// go through _faxEvents[channel]; a copy would change only itself. Before Start,
        /// _channelCount is 0, so the range checks reject every channel and the loops do nothing.
        /// </summary>
        private FaxEvent[] _faxEvents;

        /// <summary>
        /// _stop ends the monitor loop; _update wakes the monitor for an early pass without waiting
        /// for the interval.
        /// </summary>
        private ManualResetEvent _stop;
        private ManualResetEvent _update;
        private bool _discardBadImages;
        /// <summary>
        /// Recomputed from the slots by UpdateActiveChannels rather than incremented or
        /// decremented.
        /// </summary>
        private int _activeChannels;
        private int _channelCount;
        private string _servicePath;

        /// <summary>
        /// _chanObj makes claiming a free channel (SendFax, CheckReceiveEvents) atomic with the
        /// IsActive check and the active-count recount. _updateObj is held for each monitor pass.
        /// </summary>
        private object _chanObj = new object();
        private object _updateObj = new object();

        /// <summary>
        /// Set to true only by ConnectionMonitor as it exits. Stop polls it.
        /// </summary>
        public bool _stopped;
        /// <summary>
        /// When true, a pass that delivered an inbound fax immediately schedules another pass.
        /// </summary>
        private bool _burst = true;

        /// <summary>
        /// Milliseconds: the monitor runs a pass at least every 30 seconds, even without a push
        /// event.
        /// </summary>
        private const int ConnectionMonitorInterval = 30000;
        /// <summary>
        /// ResetChannelTimeout also uses this value as minutes, and UpdateEvents casts it to a
        /// FaxResult to mark a job that timed out.
        /// </summary>
        private const int ChannelTimeout = 15; // minutes

        //--------------------------------------------------------------------------------

        public FaxReceiveMode FaxReceiveMode {
            get { return _receiveMode; }
            set { _receiveMode = value; }
        }

        public bool DiscardBadImages {
            get { return _discardBadImages; }
            set { _discardBadImages = value; }
        }

        public string ServicePath {
            get { return _servicePath; }
            set { _servicePath = value; }
        }

        public int Emulation {
            get { return _config.Telephony.Emulation; }
        }

        public string ServiceDependencies {
            get { return null; }
        }

        public int Channels {
            get { return _channelCount; }
        }

        public int ActiveChannels {
            get { return _activeChannels; }
        }

        public int Utilization {
            get {
                // Guards the division. The result is an integer percentage that truncates: 1
                // active of 3 channels gives 33.
                if (_activeChannels == 0 || _channelCount == 0) {
                    return 0;
                }
                else {
                    return _activeChannels * 100 / _channelCount;
                }
            }
        }

        public int Modules {
            get { return 1; }
        }


        //--------------------------------------------------------------------------------

        public GartaRixDriver()
        {
            // Both events start unsignaled, so the monitor loop waits until Stop, a push event or
            // the interval.
            _stop = new ManualResetEvent(false);
            _update = new ManualResetEvent(false);

            _stopped = false;
            _channelCount = 0;
            _activeChannels = 0;
            _receiveMode = FaxReceiveMode.Disabled;

            _config = new GartaRixConfiguration();
            // Configuration is loaded here, so its values are already present when Start decides
            // between them and its arguments.
            _config.Load();

            // 3.0.38
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public void Dispose()
        {
            // If Start never launched the monitor, nothing sets _stopped, so Stop sleeps through
            // its full wait before returning.
            Stop();
        }

        //--------------------------------------------------------------------------------


        /// <summary>
        /// Starts the driver.
        /// </summary>
        public int Start(string serviceAddress, string account, string user, string password)
        {
            // The argument is used only when the configuration has no URL, and it is then stored
            // into the configuration.
            if (string.IsNullOrEmpty(_config.Service.Url))
            {
                // prefer config-file first
                _config.Service.Url = serviceAddress;
            }

            if (string.IsNullOrEmpty(_config.Service.Url))
            {
                _log.Error("The service address is missing.");
                // Start returns 0 for failure and 1 for success. Every failure path returns before
                // any thread is started.
                return 0;
            }

            // The handler stays null when no proxy is configured, and the client is given null.
            HttpClientHandler handler = null;
            if (!string.IsNullOrEmpty(_config.Proxy.Url))
            {
                _log.Info("using proxy: " + _config.Proxy.Url);

                handler = new HttpClientHandler()
                {
                    Proxy = new System.Net.WebProxy(_config.Proxy.Url, _config.Proxy.BypassLocal),
                    UseDefaultCredentials = _config.Proxy.UseDefault,
                    UseProxy = true
                };

                // Explicit proxy credentials are set only when a user name is configured and
                // default credentials are off.
                if (!string.IsNullOrEmpty(_config.Proxy.User) && !handler.UseDefaultCredentials)
                {
                    handler.PreAuthenticate = true;
                    handler.Proxy.Credentials = new NetworkCredential(_config.Proxy.User, _config.Proxy.Password);
                }
            }


            // instantiate the web-service client
            _client = new GartaRixClient(handler);

            if (!string.IsNullOrEmpty(_config.Service.Url))
            {
                _client.ServiceAddress = _config.Service.Url;
            }
            // An API key takes precedence. Otherwise the user name sent is the account and user
            // joined by a slash, for example account "sales" and user "desk1" give "sales/desk1".
            if (!string.IsNullOrEmpty(_config.Service.ApiKey))
            {
                _client.SetCredentials(_config.Service.ApiKey);
            }
            else
            {
                _client.SetCredentials(_config.Service.Account + "/" + _config.Service.User, _config.Service.Password);
            }

            _log.Info("service address: " + _client.ServiceAddress);

            // just to initialize the connection, and check errors
            FaxAccount info = _client.GetFaxAccount();
            // This is the first service call. A null result aborts Start before any channel slots
            // exist.
            if (info == null)
            {
                _log.Error("error retrieving information for gartaRix account.");
                return 0;
            }

            if (!info.Enabled)
            {
                _log.Error("fax account has been disabled.");
                return 0;
            }

            // Device mode overrides the port count the account reports, giving exactly one
            // channel.
            if (_config.IsDevice)
            {
                _log.Info("service account: " + info.Account + ", device: " + _config.Service.User);

                // devices force a single-port
                info.Ports = 1;
            }
            else
            {
                _log.Info("service account: " + info.Account);
            }

            // The channel count comes from the account, not from configuration. A returned 0 means
            // no channel is ever usable.
            _channelCount = info.Ports;
            _activeChannels = 0;

            _log.Info("channels in service: " + _channelCount.ToString());

            // active-active support (3.0.1)
            if (!string.IsNullOrEmpty(_config.Service.Id))
            {
                _log.Info("active-active enabled, id: " + _config.Service.Id);
            }

            // LoadEventCache must run after this allocation and after _channelCount is set,
            // because it indexes slots by the cached channel number.
            _faxEvents = new FaxEvent[_channelCount];

            LoadEventCache();

            // start the event-monitor thread
            Thread eventMonitor = new Thread(new ThreadStart(ConnectionMonitor));
            // A foreground thread, so the process stays alive until Stop ends the monitor loop.
            eventMonitor.Start();

            // give it a chance to start
            Thread.Sleep(1000);

            return 1;
        }

        /// <summary>
        /// Shuts down the driver.
        /// </summary>
        public int Stop()
        {
            // wait for the channels to complete processing
            _stopped = false;

            // stop the event monitor, wait for up to 60-seconds
            _stop.Set();

            // Polls once a second for up to 60 seconds for the monitor to report its exit, then
            // carries on whether or not it did. Saving comes after this, so the cache reflects the
            // monitor's last pass.
            int waitCount = 0;
            while (waitCount++ < 60 && !_stopped)
            {
                Thread.Sleep(1000);
            }

            // save cache if there's any active events
            // (no dynamic state events are allowable)
            SaveEventCache();

            // _client is null when Start returned before creating it.
            if (_client != null)
            {
                _client.Dispose();
            }

            return 1;
        }

        //--------------------------------------------------------------------------------

        private void LoadEventCache()
        {
            try {
                FaxEventCache eventCache = new FaxEventCache();
                eventCache.Load();
                // Only jobs that were in ChannelWaiting are resumed, and only when their channel
                // still exists. A cached channel 3 is dropped if the account now has 2 ports. A
                // resumed job gets a fresh start time and a fresh timeout, and its result is
                // Processing so UpdateEvents polls it. DoneEvent stays null, so its outcome goes
                // out through SendEvent.
                foreach (FaxEventCacheItem item in eventCache.Items) {
                    if (item.Channel >= 0 && item.Channel < _channelCount) {
                        if (item.state == ChannelState.ChannelWaiting) {
                            _faxEvents[item.Channel].JobId = item.JobId;
                            _faxEvents[item.Channel].State = item.state;
                            _faxEvents[item.Channel].StartTime = DateTime.Now;
                            _faxEvents[item.Channel].Tag = item.Tag;
                            _faxEvents[item.Channel].FaxResult = FaxResult.Processing;
                            ResetChannelTimeout(item.Channel);
                            _log.Info(string.Format("[{0}] fax job resumed {1}", item.Channel, item.JobId));
                        }
                    }
                }
                
                // ensure proper channel states
                UpdateActiveChannels();

                // cleanup on aisle 3
                eventCache.Clear();
                // The file is emptied once it has been read, so the same jobs cannot be resumed
                // twice. Stop writes the still-active ones back.
                eventCache.Save();
            }
            catch
            {
           
            }
        }

        private void SaveEventCache()
        {
            try {
                FaxEventCache eventCache = new FaxEventCache();

                for (int channel = 0; channel < _channelCount; channel++) {
                    // A channel that is still dialing before the service returned a job id has no
                    // JobId and is not saved. Saved entries in states other than ChannelWaiting
                    // are discarded again by LoadEventCache.
                    if (_faxEvents[channel].IsActive && _faxEvents[channel].JobId.HasValue) {
                        FaxEventCacheItem item = new FaxEventCacheItem() {
                            Channel = channel,
                            JobId = _faxEvents[channel].JobId.Value,
                            state = _faxEvents[channel].State,
                            StartTime = _faxEvents[channel].StartTime,
                            Tag = _faxEvents[channel].Tag
                        };
                        eventCache.Add(item);
                    }
                }

                // Always overwrites the file, so with no active jobs it writes an empty list.
                eventCache.Save();
            }
            catch
            {
            }
        }

        // synchronize _activeChannels count
        private void UpdateActiveChannels()
        {
            // Counts every non-idle state, including Dialing and Listening. Holding _chanObj keeps
            // the count consistent with channel claims.
            lock (_chanObj) {
                int activeCount = 0;
                for (int channel = 0; channel < _channelCount; channel++) {
                    if (_faxEvents[channel].IsActive) {
                        activeCount++;
                    }
                }
                _activeChannels = activeCount;
            }
        }


        //--------------------------------------------------------------------------------

        public int GetModuleInfo(int module, ref ModuleInfo info)
        {
            // gartaRix is a single module
            info.Channels = _channelCount;
            // The module argument is ignored; every channel belongs to module 0.
            info.Module = 0;
            return 1;
        }

        public int GetChannelInfo(int channel, ref ChannelInfo info)
        {
            return 0;
        }

        public int SetChannelInfo(int channel, ChannelInfo info, StatusCallback statusCb)
        {
            // Must be called after Start, since before that no channel passes this check.
            if (channel < 0 || channel >= _channelCount) {
                return 0;
            }

            _faxEvents[channel].LocalId = info.LocalId;
            _faxEvents[channel].RoutingDigits = info.ToneDetectDigits;
            // Any nonzero value enables receive on the channel.
            _faxEvents[channel].ReceiveEnabled = (info.ReceiveEnabled != 0);

            // SetChannelState calls this callback on every state change of the channel.
            _faxEvents[channel].StatusEvent = statusCb;

            return 1;
        }

        //--------------------------------------------------------------------------------

        /// <summary>
        /// Updates the state of a channel.
        /// </summary>
        private void SetChannelState(int channel, ChannelState state)
        {
            // Out-of-range channels are ignored silently, which is why the error paths in SendFax
            // can call this without checking.
            if (channel < 0 || channel >= _channelCount) {
                return;
            }

            // Written without a lock. Claiming a channel in SendFax sets the state under _chanObj
            // before this is called.
            _faxEvents[channel].State = state;

            // are we done?
            if (state == ChannelState.ChannelIdle)
            {
                // Idling clears every per-job field, so the slot is ready for the next job and
                // SaveEventCache and UpdateEvents skip it. Callers that need the outcome must copy
                // it before the channel goes idle.
                _faxEvents[channel].FaxResult = FaxResult.Success; // don't announce this state
                _faxEvents[channel].ConnectTime = 0;
                _faxEvents[channel].ConnectSpeed = 0;
                _faxEvents[channel].PagesDelivered = 0;
                _faxEvents[channel].JobId = null;
                _faxEvents[channel].FaxSend = null;
                _faxEvents[channel].RemoteId = string.Empty;
                _faxEvents[channel].Tag = null;
            }

            // announce, if there's a callback in place
            if (_faxEvents[channel].StatusEvent != null)
            {
                // CurrentPage depends on the enum ordering: for Waiting and later states it is
                // pages delivered plus one, so with 2 delivered it is page 3, and for earlier
                // states it is 0. On an idle transition the fields were just cleared, so RemoteId
                // is empty and Tag is null.
                ChannelStatusInfo status = new ChannelStatusInfo {
                    State = (int)state,
                    ConnectSpeed = _faxEvents[channel].ConnectSpeed,
                    ConnectTime = _faxEvents[channel].ConnectTime,
                    Encoding = (int)FaxEncoding.Unknown,
                    RemoteId = _faxEvents[channel].RemoteId,
                    Tag = _faxEvents[channel].Tag,
                    CurrentPage = (state >= ChannelState.ChannelWaiting) ? (_faxEvents[channel].PagesDelivered + 1) : 0
                };

                if (state == ChannelState.ChannelWaiting && _faxEvents[channel].FaxSend != null)
                {
                    // While waiting, the page is capped at the document's length: with 3 pages
                    // total and 3 delivered, min(4, 3) gives 3.
                    status.CurrentPage = Math.Min(status.CurrentPage, _faxEvents[channel].FaxSend.TotalPages);
                }

                try {
                    // Exceptions from the callback are discarded, so a failing status handler
                    // cannot stop the state change or the recount.
                    _faxEvents[channel].StatusEvent(status);
                } catch {
                }
            }

            // affects ActiveChannel count
            if (state != ChannelState.ChannelWaiting)
            {
                // In this code a move to Waiting always comes from Dialing or Waiting, which are
                // already counted as active, so the count cannot change and the recount is
                // skipped.
                UpdateActiveChannels();
            }

        }

        private void ResetChannelTimeout(int channel)
        {
            if (channel >= 0 && channel < _channelCount)
            {
                // The deadline is 15 minutes from now and is pushed forward whenever pages
                // progress. A job submitted at 10:00 must finish by 10:15; a page delivered at
                // 10:12 moves the deadline to 10:27.
                _faxEvents[channel].Timeout = DateTime.Now.AddMinutes(ChannelTimeout);
            }
        }

        /// <summary>
        /// Sends a fax from the specified channel.
        /// </summary>
        public FaxResult SendFax(int channel, ref FaxJob faxJob, bool wait)
        {
            // A negative channel means any free channel. Without wait, the method returns
            // Processing after submission and the monitor reports the outcome through SendEvent.
            // With wait, it blocks until the outcome is known.
            try
            {
                // locate a free channel
                lock (_chanObj)
                {
                    // Picks the lowest-numbered idle channel: if 0 is busy and 1 is idle, channel
                    // 1 is used.
                    if (channel < 0)
                    {
                        for (int index = 0; index < _channelCount; index++)
                        {
                            if (!_faxEvents[index].IsActive)
                            {
                                channel = index;
                                break;
                            }
                        }
                        if (channel < 0)
                        {
                            _log.Warn("sendfax: no channels available");
                            return FaxResult.NoChannel;
                        }
                    }
                    else
                    {
                        // requested channel validation
                        if (channel < 0 || channel >= _channelCount)
                        {
                            // Only the upper bound can fail here, since a negative channel took
                            // the other branch.
                            _log.Warn(string.Format("sendfax: requested channel {0} invalid", channel));
                            return FaxResult.ChannelInvalid;
                        }
                        if (_faxEvents[channel].IsActive)
                        {
                            _log.Warn(string.Format("sendfax: requested channel {0} already in use", channel));
                            return FaxResult.ChannelBusy;
                        }
                    }

                    // Setting a non-idle state inside the lock is what reserves the channel. Other
                    // callers and CheckReceiveEvents check IsActive under the same lock and will
                    // pass it over. The SetChannelState call after the lock announces the change
                    // and updates the count.
                    _faxEvents[channel].State = ChannelState.ChannelDialing;
                }

                SetChannelState(channel, ChannelState.ChannelDialing);

                _log.Info(string.Format("[{0}] sending to {1}", channel, faxJob.DialNumber));

                FaxSend faxSend = new FaxSend();

                // identify timezone
                TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                // Only the whole-hour part of the offset is sent: UTC+5:30 gives 5, and UTC-3:30
                // gives -3.
                faxSend.TimeZoneOffset = ts.Hours;

                // request the fax image
                try
                {
                    // The whole file is read into memory. A page count is taken from the image
                    // only when it is a TIFF.
                    faxSend.FaxImage = File.ReadAllBytes(faxJob.SendFile);
                    if (ImageHelper.IsTiff(faxSend.FaxImage)) {
                        faxSend.TotalPages = ImageHelper.GetPageCount(faxSend.FaxImage);
                    }

                    // 3.0.35: some brain-dead applications will send a PDF without setting the total pages
                    if (faxSend.TotalPages == 0) {
                        // A TIFF that reports 0 pages also falls back to the job's page count.
                        faxSend.TotalPages = faxJob.TotalPages;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("[{0}] error opening file for upload: {1}", channel, ex.Message));
                    // Any read failure releases the channel before returning.
                    SetChannelState(channel, ChannelState.ChannelIdle);
                    return FaxResult.FileOpenError;
                }

                // setup the fax (send) request
                faxSend.DialNumber = faxJob.DialNumber;

                if (!string.IsNullOrEmpty(faxJob.LocalId))
                {
                    // The job's own id takes priority; otherwise the one set for the channel
                    // through SetChannelInfo is used.
                    faxSend.LocalId = faxJob.LocalId;
                }
                else {
                    faxSend.LocalId = _faxEvents[channel].LocalId;
                }

                // 3.0.8: the device may report localid with 23 characters
                if (faxSend.LocalId != null && faxSend.LocalId.Length > 21) {
                    // Cut to its first 21 characters, so a 23-character id loses its last 2.
                    faxSend.LocalId = faxSend.LocalId.Substring(0, 21);
                }

                // 2.5.4: allow environment override
                if (!string.IsNullOrEmpty(_config.Telephony.CallerId)) {
                    // The configured caller id overrides the one in the job.
                    faxSend.CallerId = _config.Telephony.CallerId;
                }
                else if (!string.IsNullOrEmpty(faxJob.CallerId)) {
                    faxSend.CallerId = faxJob.CallerId;
                }

                if (faxSend.CallerId != null && faxSend.CallerId.Length > 21) {
                    faxSend.CallerId = faxSend.CallerId.Substring(0, 21);
                }

                if (faxJob.Tag != null)
                {
                    // Only the request copy is stringified and cut to 64 characters. The channel
                    // keeps the original object for status, events and the cache.
                    string tag = faxJob.Tag.ToString();
                    if (tag != null && tag.Length > 64) {
                        tag = tag.Substring(0, 64);
                    }
                    faxSend.Tag = tag;
                }

                // Per-job fields are reset before submission. JobId stays null until the service
                // accepts the job, so until then the monitor ignores the channel and
                // SaveEventCache skips it.
                _faxEvents[channel].StartTime = DateTime.Now;
                _faxEvents[channel].Tag = faxJob.Tag;
                _faxEvents[channel].JobId = null;
                _faxEvents[channel].CompletedOn = null;
                // A waiting send has its event before the channel is waiting, so a job the
                // monitor finds finished at once still wakes it.
                _faxEvents[channel].DoneEvent = wait ? new ManualResetEvent(false) : null;
                _faxEvents[channel].ConnectTime = 0;
                _faxEvents[channel].ConnectSpeed = 0;
                _faxEvents[channel].PagesDelivered = 0;
                _faxEvents[channel].RemoteId = string.Empty;

                // perform the API call to initiate the fax
                FaxStatus faxStatus = _client.SendFax(faxSend);
                // A null status means the call itself failed, so the HTTP status code is logged
                // instead of a fax result.
                if (faxStatus == null)
                {
                    _log.Error(string.Format("[{0}] error submitting fax: HTTP/{1}", channel, _client.StatusCode));
                    SetChannelState(channel, ChannelState.ChannelIdle);
                    return FaxResult.Failed;
                }

                _faxEvents[channel].FaxResult = faxStatus.FaxResult;

                // an error from the device occured
                if (faxStatus.FaxResult != FaxResult.Processing)
                {
                    // The service refused the job. The channel is idled directly rather than
                    // through ReportFaxSendEvent, so SendEvent is not raised and the refusal
                    // reaches the caller only as the return value.
                    _log.Error(string.Format("[{0}] fax job failed: {1}", channel, faxStatus.FaxResult));
                    SetChannelState(channel, ChannelState.ChannelIdle);
                    return faxStatus.FaxResult;
                }

                // The 15-minute deadline starts at submission, not when dialing started.
                ResetChannelTimeout(channel);
                _log.Info(string.Format("[{0}] fax job submitted: {1}", channel, faxStatus.JobId));

                // setup the channel
                _faxEvents[channel].JobId = faxStatus.JobId;
                _faxEvents[channel].FaxSend = faxSend;
                _faxEvents[channel].FaxResult = FaxResult.Processing;

                SetChannelState(channel, ChannelState.ChannelWaiting); 


                // monitor fax status?
                if (wait)
                {
                    // Blocks until UpdateEvents sees a result other than Processing. A timeout
                    // counts, because it replaces the result. The monitor may set the event on
                    // several passes before this thread idles the channel; since it is a
                    // manual-reset event, the extra sets do nothing.
                    _faxEvents[channel].DoneEvent.WaitOne();

                    // All outcome fields are copied before reporting, because idling clears
                    // connect time, speed, pages and remote id as well as the result.
                    faxJob.FaxResult = _faxEvents[channel].FaxResult;
                    faxJob.ConnectTime = _faxEvents[channel].ConnectTime;
                    faxJob.ConnectSpeed = _faxEvents[channel].ConnectSpeed;
                    faxJob.PagesDelivered = _faxEvents[channel].PagesDelivered;
                    faxJob.RemoteId = _faxEvents[channel].RemoteId;

                    if (_faxEvents[channel].CompletedOn.HasValue) {
                        faxJob.CompletedOn = _faxEvents[channel].CompletedOn.Value;
                    }

                    // With wait, this thread reports the outcome instead of the monitor, which
                    // only sets DoneEvent. SendEvent still fires.
                    ReportFaxSendEvent(channel);
                    // the report idles the channel, which resets its result to Success
                    return faxJob.FaxResult;
                }
            }
            catch (Exception ex)
            {
                _log.Error("SendFax driver exception: " + ex.Message);
                // Any unexpected error releases the channel. If no channel was chosen,
                // SetChannelState ignores the call.
                SetChannelState(channel, ChannelState.ChannelIdle);
                return FaxResult.Failed;
            }
 
            // Without wait this is normally Processing, but it can already be a later value if the
            // monitor finished the job meanwhile.
            return _faxEvents[channel].FaxResult;
        }

        public int CancelFax(int channel)
        {
            // Only reports whether a cancel applies. Nothing is sent to the service and the
            // channel state does not change: 10 for a channel out of range, 0 while a job is
            // processing, 14 otherwise.
            if (channel < 0 || channel >= _channelCount) {
                return 10;
            }

            // the channel must be open for update via SetChannelInfo()
            if (_faxEvents[channel].IsActive && _faxEvents[channel].FaxResult == FaxResult.Processing)
            {
                return 0;
            }
            else {
                return 14;
            }
        }

        

        /// <summary>
        /// Reports the fax send event to the controller.
        /// </summary>
        private void ReportFaxSendEvent(int channel)
        {
            // A channel without a job id is left as it is. After a report has idled a channel,
            // JobId is null, so a second report for the same job ends here.
            if (!_faxEvents[channel].JobId.HasValue) {
                _log.Info("ignoring fax send report");
                return;
            }

            _log.Info(string.Format("[{0}] reporting event: {1}", channel, _faxEvents[channel].FaxResult));

            if (SendEvent != null)
            {
                FaxSendEventArgs eventArgs = new FaxSendEventArgs() {
                    Channel = channel,
                    FaxResult = _faxEvents[channel].FaxResult,
                    ConnectTime = _faxEvents[channel].ConnectTime,
                    ConnectSpeed = _faxEvents[channel].ConnectSpeed,
                    PagesDelivered = _faxEvents[channel].PagesDelivered,
                    RemoteId = _faxEvents[channel].RemoteId,
                    Tag = _faxEvents[channel].Tag,
                    Encoding = FaxEncoding.Unknown
                };

                try {
                    // A handler failure is only logged, and the channel is still idled below, so
                    // the outcome is not reported again.
                    SendEvent(eventArgs);
                }
                catch (Exception ex) {
                    _log.Error("SendEvent: " + ex.Message);
                }
            }

            // reset the channel
            SetChannelState(channel, ChannelState.ChannelIdle);
        }


        /// <summary>
        /// Fetches at most one unread fax per receive-enabled channel per call. Each fax is written
        /// to a temp file, handed to ReceiveEvent, and the channel is marked Listening while this
        /// happens. Returns true if any fax reached the handler, whatever the handler returned, and
        /// ConnectionMonitor uses that to run another pass straight away.
        /// </summary>
        private bool CheckReceiveEvents()
        {
            if (ReceiveEvent == null)
            {
                return false;
            }

            bool caughtUp = false;

            try
            {
                // this will receive faxes from any channels, regardless if they
                // are in IDLE or BUSY mode (dual-function ports only)
                for (int channel = 0; channel < _channelCount; channel++)
                {
                    if (_faxEvents[channel].ReceiveEnabled)
                    {
                        // In either receive mode, a fax is taken only on a channel that is idle
                        // when checked under the lock below. A busy channel passes this test only
                        // when receive mode is enabled, and is then skipped by that check.
                        if (_receiveMode != FaxReceiveMode.Disabled ||
                            !_faxEvents[channel].IsActive)
                        {
                            // new fax received?
                            bool available = false;
                            lock (_chanObj)
                            {
                                if (!_faxEvents[channel].IsActive) {
                                    // Set directly rather than through SetChannelState, so no
                                    // status callback fires. The channel counts as active, which
                                    // stops SendFax from claiming it.
                                    _faxEvents[channel].State = ChannelState.ChannelListening;
                                    available = true;
                                }
                            }

                            // interrupt the channel status
                            if (available)
                            {
                                // One service call per claimed channel. It returns the next unread
                                // fax, not a fax tied to this channel.
                                FaxReceive faxReceive = _client.GetNextUnreadFax(true);

                                // nothing found, stop checking
                                if (faxReceive == null)
                                {
                                    // With nothing left to fetch, the claimed channel is released
                                    // and the loop ends, so later channels are not polled in this
                                    // call.
                                    _faxEvents[channel].State = ChannelState.ChannelIdle;
                                    break;
                                }

                                _log.Info( string.Format("[{0}] new fax received: {1}, from: {2}, result: {3}",
                                    channel, faxReceive.JobId, faxReceive.CallingNumber, faxReceive.FaxResult));

                                // Named after the job id in the temp folder, for example "<job
                                // id>.tif". A leftover file with that name is replaced. This
                                // method never deletes it; the handler receives its path.
                                string tempFile = Path.Combine(Path.GetTempPath(), faxReceive.JobId + ".tif");
                                try {
                                    if (File.Exists(tempFile)) {
                                        File.Delete(tempFile); // start fresh
                                    }

                                    File.WriteAllBytes(tempFile, faxReceive.FaxImage);
                                }
                                catch (Exception ex) {
                                    _log.Error("error creating receive file: " + ex.Message);
                                    // The fax is not marked received, so it stays unread at the
                                    // service and a later pass fetches it again.
                                    _faxEvents[channel].State = ChannelState.ChannelIdle;
                                    continue;
                                }

                                GartaRix.Common.FaxReceiveEventArgs eventArgs = new GartaRix.Common.FaxReceiveEventArgs() {
                                    Channel = channel,
                                    FaxResult = faxReceive.FaxResult,
                                    PagesReceived = faxReceive.PagesReceived,
                                    RemoteId = faxReceive.RemoteId,
                                    CallingNumber = faxReceive.CallingNumber,
                                    CalledNumber = faxReceive.CalledNumber,
                                    ConnectSpeed = faxReceive.ConnectSpeed,
                                    ConnectTime = faxReceive.ConnectTime,
                                    Encoding = FaxEncoding.Unknown,
                                    ReceiveFile = tempFile,
                                    ScanResults = (int)ScanResult.Success,
                                    ReceivedOn = faxReceive.ReceivedOn,
                                    ReferredId = string.Empty,
                                };

                                try
                                {
                                    // 3.0.10: only erase the unread item if the processing succeeds
                                    if (ReceiveEvent(eventArgs)) {
                                        // A handler that returns false or throws leaves the fax
                                        // unread, so it is fetched again on a later pass. The
                                        // finally block below releases the channel in every case,
                                        // including the continue.
                                        _client.SetFaxReceived(faxReceive.JobId, null, false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log.Error("check receive event: " + ex.Message);
                                    continue;
                                }
                                finally
                                {
                                    _faxEvents[channel].State = ChannelState.ChannelIdle;
                                }

                                caughtUp = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_log.IsDebugEnabled) {
                    // Failures outside the per-fax steps are logged only when debug logging is on,
                    // and the method still returns whatever it had gathered.
                    _log.Error("check receive events: " + ex.Message);
                }
            }

            return caughtUp;
        }

        /// <summary>
        /// For each channel that has a submitted job, polls the service while the result is
        /// Processing, then wraps up once it is not. Each channel has its own try block, so one
        /// failing status call does not skip the others.
        /// </summary>
        private void UpdateEvents()
        {
            try
            {
                for (int channel = 0; channel < _channelCount; channel++)
                {
                    try
                    {
                        // perform event processing...
                        if (_faxEvents[channel].IsActive && _faxEvents[channel].JobId.HasValue)
                        {
                            if (_log.IsDebugEnabled) {
                                _log.Debug(string.Format("[{0}] monitoring {1}", channel, _faxEvents[channel].JobId));
                            }

                            // outgoing fax activity, must update current state
                            if (_faxEvents[channel].FaxResult == FaxResult.Processing)
                            {
                                // A null response leaves the stored fields unchanged, but the
                                // timeout below is still checked.
                                FaxStatus faxEvent = _client.GetFaxStatus(_faxEvents[channel].JobId.Value);
                                if (faxEvent != null)
                                {
                                    // remote status
                                    _faxEvents[channel].RemoteState = (int)faxEvent.State;

                                    _faxEvents[channel].ConnectTime = faxEvent.ConnectTime;
                                    _faxEvents[channel].ConnectSpeed = faxEvent.ConnectSpeed;
                                    _faxEvents[channel].RemoteId = faxEvent.RemoteId;

                                    // device signaled an error
                                    _faxEvents[channel].FaxResult = faxEvent.FaxResult;

                                    // activity, user reset timeout
                                    if (faxEvent.PagesDelivered != _faxEvents[channel].PagesDelivered) {
                                        // The deadline moves only when the delivered-page count
                                        // changes, so a job stuck on one page past its deadline
                                        // times out even if the service keeps answering.
                                        _faxEvents[channel].PagesDelivered = faxEvent.PagesDelivered;
                                        ResetChannelTimeout(channel);

                                        // update the current channel state: the service reports the
                                        // remote call phase, and a job still held here is dialing or
                                        // waiting; the channel goes idle once its send event is reported
                                        if (faxEvent.State != FaxState.Unknown) {
                                            // Any phase other than Dialing is shown as Waiting. An
                                            // Unknown phase leaves the channel state as it is.
                                            SetChannelState(channel, faxEvent.State == FaxState.Dialing ?
                                                ChannelState.ChannelDialing : ChannelState.ChannelWaiting);
                                        }
                                    }

                                    // provided for compatibility only
                                    if (faxEvent.FaxResult != FaxResult.Processing) {
                                        // Recorded only once the job is finished. SendFax's
                                        // waiting path copies it to the job.
                                        _faxEvents[channel].CompletedOn = faxEvent.CompletedOn;
                                    }
                                }

                                // is the transaction timed out?
                                if (DateTime.Now > _faxEvents[channel].Timeout)
                                {
                                    // The deadline comes from ResetChannelTimeout. On expiry the
                                    // result is replaced with the ChannelTimeout constant cast to
                                    // FaxResult.
                                    _log.Warn(string.Format("[{0}] timeout processing: {1}", channel, _faxEvents[channel].JobId));
                                    _faxEvents[channel].FaxResult = (FaxResult)ChannelTimeout;
                                }
                            }

                            // no longer PROCESSING? wrap-up
                            if (_faxEvents[channel].FaxResult != FaxResult.Processing)
                            {
                                // callthru:
                                if (_faxEvents[channel].DoneEvent != null)
                                {
                                    // A waiting SendFax caller is woken and reports the outcome
                                    // itself. Otherwise the report happens here, which raises
                                    // SendEvent and idles the channel.
                                    _faxEvents[channel].DoneEvent.Set();
                                }
                                else
                                {
                                    ReportFaxSendEvent(channel);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(string.Format("[{0}] monitor channel: {1}", channel, ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("UpdateEvents: " + ex.Message);
            }
        }

        /// <summary>
        /// Monitors various components
        /// </summary>
        public void ConnectionMonitor()
        {
            // did the driver fail initialization?
            if (_stop.WaitOne(0)) {
                // _stop was already set, meaning Stop ran before this thread began. This path
                // returns without setting _stopped.
                _log.Error("connection monitor cannot start due to initialization failure");
                return;
            }

            _log.Info("connection monitor started");

            // The order matters. WaitAny returns the lowest signaled index, so _stop at 0 wins
            // over a pending update and ends the loop. Index 1 or WaitHandle.WaitTimeout (258) is
            // greater than 0, so an update or the 30-second interval each run a pass.
            WaitHandle[] wait = new WaitHandle[2];
            wait[0] = _stop;
            wait[1] = _update;

            // 2.9.8: alert the PUSH listener if we're using the webservice
            //        the test page will begin receiving events
            _client.FaxReceiveEvent += Client_FaxReceiveEvent;
            // Push handlers only log and set _update; all status and receive work stays on this
            // thread.
            _client.FaxStatusEvent += Client_FaxStatusEvent;

            _client.StartPushListener();

            // monitor for events...
            while (WaitHandle.WaitAny(wait, ConnectionMonitorInterval) > 0)
            {
                lock (_updateObj) {
                    // The active count is refreshed first, then job status, then inbound faxes.
                    // Receive checks run last, so they see channels that status handling has just
                    // idled.
                    try
                    {
                        // channels
                        UpdateActiveChannels();
                        // api updates
                        UpdateEvents();

                        // The reset comes after the status pass, so a signal raised while receive
                        // checks run survives and starts the next pass at once.
                        _update.Reset();

                        // 3.0.16: trigger the next one really fast
                        if (CheckReceiveEvents() && _burst) {
                            // A fax was delivered, so another pass starts at once. Pulling up to
                            // one fax per channel per pass, the queue drains until a pass finds
                            // nothing.
                            _update.Set();
                        }
                    }
                    catch (Exception ex) {
                        _log.Error("ConnectionMonitor: " + ex.Message);
                    }
                }
            }

            _client.StopPushListener();

            _log.Info("connection monitor shutdown");
            // Set only after the push listener has stopped, so Stop goes on to save and dispose
            // only once the client is idle.
            _stopped = true;
        }

        /// <summary>
        /// Notify the update that someone wants to refresh.
        /// </summary>
        private void Client_FaxStatusEvent(object o, FaxStatusEventArgs e)
        {
            try {
                _log.Info(string.Format("push status: {0} => {1}", e.Status.JobId, e.Status.State));

                // only update for final status events, don't attempt to KEEP up with everything
                // or the SDK become thrashed
                if (e.Status.FaxResult != FaxResult.Processing) {
                    // Only final results wake the monitor early. Progress such as page counts is
                    // picked up by the regular interval.
                    _update.Set();
                }
            }
            catch(Exception ex) {
                _log.Error("push status: " + ex.Message);
            }
        }

        private void Client_FaxReceiveEvent(object o, GartaRix.Client.FaxReceiveEventArgs e)
        {
            try {
                _log.Info("push: receive => " + e.Receive.JobId.ToString());
            }
            catch(Exception ex) {
                _log.Error("push receive: " + ex.Message);
            }

            // Outside the try block, so a failure while logging still wakes the monitor to fetch
            // the fax.
            _update.Set();
        }

        /// <summary>
        /// Mutable per-channel record, shared between callers of SendFax and the monitor thread.
        /// Both the job fields and the channel settings from SetChannelInfo live here, and idling
        /// clears only the job fields.
        /// </summary>
        public struct FaxEvent
        {
            public ChannelState State;
            public string LocalId;
            public string RemoteId;
            public int PagesDelivered;
            public int ConnectTime;
            public int ConnectSpeed;
            public int RemoteState;
            public int RoutingDigits;
            public DateTime StartTime;
            public DateTime Timeout;
            public DateTime? CompletedOn;
            public object Tag;
            /// <summary>
            /// Created only for SendFax calls made with wait. Null means the monitor reports the
            /// outcome itself.
            /// </summary>
            public ManualResetEvent DoneEvent;
            public StatusCallback StatusEvent;
            public FaxResult FaxResult;
            public Guid? JobId;
            public FaxSend FaxSend;
            public bool ReceiveEnabled;

            public bool IsActive
            {
                get {
                    // Every state other than idle counts as active, including Dialing and
                    // Listening.
                    return State != ChannelState.ChannelIdle;
                }
            }
        }

    }
}
