/*
 * A Windows service connects a fax server to the GartaRix database, sending queued outbox jobs and
 * storing received faxes in the inbox. OnStart reads and range-checks settings, loads the
 * connector row and sets up the phone parser and the fax server's channels, then starts
 * FaxConnectionThread; a UDP listener thread is also started unless SQL Service Broker
 * notifications are used. The connection thread wakes on its interval, on a stop signal or on an
 * outbox-change signal, polls remote control commands, and submits jobs until every channel is
 * busy. Fax server callbacks report channel status, finished sends and received faxes.
 * JobComplete, serialized by a lock, either re-queues a job or moves it to sent items and deletes
 * it from the outbox.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.IO;
using System.Configuration.Install;
using System.Reflection;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using System.ComponentModel;
using System.Text.RegularExpressions;
using GartaRix;

using WelsaRix.Common;
using WelsaRix.FaxServer;
using GartaRix.Data;
using GartaRix.Telephony;
using GartaRix.Common;

namespace GartaRix
{
    /// <summary>
    /// Runs as a ServiceBase; OnStartConsole lets the same start path run outside the service
    /// control manager.
    /// </summary>
    public class FaxConnectorService : ServiceBase
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FaxConnectorService));

        /// <summary>
        /// Manual-reset, so once set it stays signaled; every later WaitOne on it returns at once,
        /// which is how the connection loop, the listener loop and the early check in
        /// FaxConnectionThread all see a stop.
        /// </summary>
        private ManualResetEvent _stop;
        /// <summary>
        /// Auto-reset, set by the SQL change notification or a matching UDP broadcast; it releases
        /// one WaitAny in the connection loop and then clears itself, so several changes before a
        /// wake-up count as one.
        /// </summary>
        private AutoResetEvent _changed;
        private AutoResetEvent _control;

        /// <summary>
        /// True while the connection thread is working on one pass; OnStop reads it through
        /// FaxConnectionStopped so it doesn't tear down the fax server in the middle of a pass.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Set by a Hold control command and cleared by Resume; while true the connection loop
        /// skips outbox polling and only sleeps on the stop event.
        /// </summary>
        private bool _hold;

        /// <summary>
        /// True only after a stop has been requested and the connection thread is not in the middle
        /// of a pass.
        /// </summary>
        private bool FaxConnectionStopped { get { return _stop.WaitOne(0) && !_busy; } }

        private bool _sendEnable;
        private bool _receiveEnable;

        private FaxServer _faxServer;         // fax connector
        private int _connectorId;         // connector database id
        private int _interval;            // check time for outbox messages
        private int _dialAttempts;        // dialing attempts

        /// <summary>
        /// Channel count last written to the database; starts at -1 in FaxConnectionThread so the
        /// first pass always writes the real count.
        /// </summary>
        private int _lastActive;
        /// <summary>
        /// Number of jobs submitted in one burst before the loop sleeps for the ThrottleDelay
        /// setting.
        /// </summary>
        private int _throttleSize;
        /// <summary>
        /// Minimum total page count for a partly delivered job to be re-queued to resume where it
        /// stopped; 0 turns resuming off.
        /// </summary>
        private int _resumeThreshold;

        /// <summary>
        /// Queue passed to GetNextQueueItem when FetchMode is not 1; chosen by SetWorkQueue.
        /// </summary>
        private int _queueId;
        /// <summary>
        /// JobComplete locks on this object because the fax server's send callback and the
        /// connection thread's failed submits can both finish jobs.
        /// </summary>
        private object _syncObject;            // for send fax updates
        /// <summary>
        /// Earliest time QueryServiceControl will next read the control command from the database.
        /// </summary>
        private DateTime _queryTime;
        private DateTime _rerouteTime;

        private ConnectorFactory _connectors;
        private OutboxFactory _outbox;

        private PhoneNumberParser _parser;
        private DataChangeNotifier _outboxNotifier;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Logging is set up from the application configuration before any service callback can
        /// log.
        /// </summary>
        public FaxConnectorService()
        {
            InitializeComponent();
            log4net.Config.XmlConfigurator.Configure();
            _syncObject = new object();
        }
        // ====================================================================
        protected override void OnStart(string[] args)
        {
            // The events are created per start rather than in the constructor, so a start after a
            // stop begins unsignaled.
            _stop = new ManualResetEvent(false);
            _changed = new AutoResetEvent(false);
            _control = new AutoResetEvent(false);

            // Cleared here so FaxConnectionStopped depends only on _stop until the thread starts
            // working.
            _busy = false;
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            _log.Info("service has started: " + version);

            try
            {
                _connectorId = Properties.Settings.Default.ConnectorId;                
                _interval = Properties.Settings.Default.Interval;
                // Out-of-range values fall back to a default instead of failing: an Interval of 10
                // or 400 becomes 30, while 15 through 300 are kept as given.
                if (_interval < 15 || _interval > 300) _interval = 30;

                _dialAttempts = Properties.Settings.Default.DialAttempts;
                // Only 0 through 5 are kept; anything else becomes 1, which in JobComplete means a
                // no-answer result is never redialed.
                if (_dialAttempts < 0 || _dialAttempts > 5) _dialAttempts = 1;

                _throttleSize = Properties.Settings.Default.ThrottleSize;
                // 5 through 120 are kept; outside that the burst size is 32.
                if (_throttleSize < 5 || _throttleSize > 120) _throttleSize = 32;

                _resumeThreshold = Properties.Settings.Default.ResumeThreshold;
                // 0 through 50 are kept; anything else becomes 0, which turns resuming off.
                if (_resumeThreshold < 0 || _resumeThreshold > 50) _resumeThreshold = 0;
            }
            catch (Exception ex)
            {
                // A settings failure stops the service and returns before any thread is started.
                _log.Error("service could not be started: " + ex.Message);
                Stop();
                return;
            }
            try
            {
                _outbox = new OutboxFactory(_connectorId);
                _outbox.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                _connectors = new ConnectorFactory(_connectorId);
                _connectors.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                // Records the running assembly version against this connector's row.
                _connectors.SetVersion(version, true);

                // Both timers are pushed one minute out, so the first remote control query happens
                // about a minute after start.
                _queryTime = DateTime.Now.AddMinutes(1.0);
                _rerouteTime = DateTime.Now.AddMinutes(1.0);

                var tableAdapter = new GartaRix.Data.EFaxDataSetTableAdapters.EFaxConnectorsTableAdapter();
                tableAdapter.Connection.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                var connectorTable = tableAdapter.GetDataByConnectorId(_connectorId);

                // The service only runs when a connector row exists for the configured id and is
                // enabled; otherwise it stops itself.
                if (connectorTable.Count == 0 || connectorTable[0].Enabled == false) {
                    _log.Error("connector is not configured for service");
                    Stop();
                    return;
                }
                _sendEnable = connectorTable[0].SendEnable;
                _receiveEnable = connectorTable[0].ReceiveEnable;

                // The country from the settings is used only when the connector row has no country
                // of its own.
                int country = Properties.Settings.Default.CountryCode;
                if (!connectorTable[0].IsCountryNull())
                {
                    country = connectorTable[0].Country;
                }
                _parser = new PhoneNumberParser(country);

                // An empty RegExp or RegExpFormat setting leaves the parser's own matching and
                // formatting in place.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.RegExp))
                {
                    _parser.RegExp = new Regex(Properties.Settings.Default.RegExp);
                }
                if (!string.IsNullOrEmpty(Properties.Settings.Default.RegExpFormat))
                {
                    _parser.RegExpFormat = Properties.Settings.Default.RegExpFormat;
                }                
                _log.Info(string.Format("telephony parser initialized: +{0} {1}", _parser.CountryCode, _parser.CountryName));

                // With ServiceBroker on, a SQL query notification signals outbox changes; with it
                // off, the UDP listener thread started at the end of OnStart does that job.
                if (Properties.Settings.Default.ServiceBroker)
                {
                    // The query watches unclaimed outbox rows serviced by this connector; the id
                    // is an int, so it is concatenated as digits.
                    string commandText = 
                        "SELECT [JobId] FROM dbo.EFaxOutbox WHERE InUse = 0 AND ServicedBy = " + _connectorId;

                    _outboxNotifier = new DataChangeNotifier(
                        Properties.Settings.Default.GartaRixConnectionString, commandText);
                    
                    // The handler only sets _changed, so a failed Start just leaves the loop on
                    // plain interval polling.
                    _outboxNotifier.OnChange += OutboxNotifier_OnChange;

                    if (!_outboxNotifier.Start()) {
                        _log.Warn("outbox notification failed to initialize.");
                    }
                }
                // Picks the queue id from the connector's queue list before anything fetches from
                // the outbox.
                SetWorkQueue(connectorTable[0].Queues);

                _log.Info(string.Format("connector id: {0} ({1}) configured for service", _connectorId, connectorTable[0].Description));
                
                _log.Info("servicing queue(s): " + connectorTable[0].Queues);
                _log.Info("fetch mode: " + Properties.Settings.Default.FetchMode);
                _log.Info("signaling mode: " + (Properties.Settings.Default.ServiceBroker ? "service broker" : "broadcast listener"));
                                
                // Clears pending items before channels start sending.
                _outbox.ClearPendingItems();
            }
            catch (Exception ex)
            {
                _log.Error("error initializing database: " + ex.Message);
                Stop();
                return;
            }
            //
            // fax server initialization
            //
            _faxServer = new FaxServer((FaxDriverType)Properties.Settings.Default.FaxDriver);

            // These handlers run on the fax server's threads, not on the connection thread, and
            // each catches its own errors so a database failure doesn't reach the driver.
            _faxServer.FaxSendEvent += SendEventHandler;
            _faxServer.FaxReceiveEvent += ReceiveEventHandler;
            _faxServer.ChannelStatusEvent += ChannelStatusEventHandler;
            _faxServer.ValidateRouteEvent += ValidateRouteEventHandler;
            
            // Resolution adjustment is turned off; SubmitFaxJob sets every job to Fine resolution.
            _faxServer.AdjustFaxResolution = false;
            _faxServer.Start();

            string cMode = "disabled";
            //
            // set mode to send or send and receive
            //
            if (_sendEnable) {
                cMode = _receiveEnable ? "send-receive" : "send-only";
            }
            else if (_receiveEnable) {
                cMode = "receive-only";
            }
            _log.Info("channel mode: " + cMode);

            // Creates a status row for each channel so ChannelStatusEventHandler has rows to
            // update and clear.
            using (var statusFactory =
                new GartaRix.Data.StatusFactory(_connectorId))
            {
                statusFactory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                statusFactory.InitializeChannels(
                    _faxServer.FaxChannels.Count);
            }
            //
            // set channels to send or send and receive
            //
            foreach (FaxChannel chan in _faxServer.FaxChannels)
            {
                // A channel is enabled when it can either send or receive; both flags off leave it
                // disabled.
                chan.Enabled = _sendEnable || _receiveEnable;
                chan.SendEnabled = _sendEnable;
                chan.ReceiveEnabled = _receiveEnable;
                chan.GreetingType = GreetingTypes.None;
                chan.FaxReceiveFormat = WelsaRix.Common.FaxReceiveFormats.Tif;

                try
                {
                    // DialTimeout is applied only when it is 30 through 90; otherwise the channel
                    // keeps its own value, and a failure reading the setting is ignored.
                    if (Properties.Settings.Default.DialTimeout >= 30 &&
                        Properties.Settings.Default.DialTimeout <= 90)
                        chan.DialTimeout = Properties.Settings.Default.DialTimeout; 
                }
                catch { }

                // Commit applies the property changes to the channel.
                chan.Commit();
            }
            // The connection thread is started only after the fax server and channels are ready,
            // since its first pass may submit jobs.
            Thread t = new Thread(FaxConnectionThread);
            t.Start();
            //
            // start UDP listener to detect outbox changes
            //
            if (!Properties.Settings.Default.ServiceBroker)
            {
                // Broadcast mode: a separate thread listens for UDP messages that set _changed.
                t = new Thread(ListenerThread);
                t.Start();
            }
        }
        //
        // fires when outbox changes
        //
        private void OutboxNotifier_OnChange(object sender, System.Data.SqlClient.SqlNotificationEventArgs e)
        {
            // Only Change notifications wake the loop; other notification types are ignored.
            if (e.Type == System.Data.SqlClient.SqlNotificationType.Change)
            {
                _changed.Set();
            }
        }
        /// <summary>
        /// Lets a console host start the service with the same code path as the service control
        /// manager.
        /// </summary>
        public void OnStartConsole(string[] args)
        {
            OnStart(args);
        }
        // ====================================================================
        protected override void OnStop()
        {
            _log.Info("service stop requested");

            // Signaling the stop event ends both the connection loop and the listener loop on
            // their next wait.
            _stop.Set();

            // let thread comlete
            for (int i = 0; i++ < 60 && !FaxConnectionStopped;)
            {
                // Polls once a second for up to 60 seconds for the connection thread to finish its
                // current pass, then goes on even if it hasn't.
                Thread.Sleep(1000);
            }
            //
            // shutdown fax server
            //
            try { if (_faxServer != null) _faxServer.Stop(); } catch { }
            // Each shutdown step is wrapped so one failure doesn't stop the channel status rows
            // from being cleared.
            try { _outbox.ClearPendingItems(); } catch { }

            // Removes this connector's channel rows so the database shows no live channels after
            // stop.
            using (GartaRix.Data.StatusFactory factory =
                new GartaRix.Data.StatusFactory(_connectorId))
            {
                factory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                factory.ClearChannels();
            }
            _log.Info("service stopped");
        }
        //
        // fax channel status
        //
        public void ChannelStatusEventHandler(ChannelStatusEventArgs e)
        {
            try
            {
                // Unavailable states are dropped without touching the database.
                if (e.State == ChannelState.Unavailable) {
                    return;
                }
                using (GartaRix.Data.StatusFactory factory =
                    new GartaRix.Data.StatusFactory(_connectorId))
                {
                    factory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                    // Offline clears the channel's row instead of updating it.
                    if (e.State == ChannelState.Offline)
                    {
                        factory.ClearChannel(e.Channel);
                        return;
                    }
                    // The tag is the job id string that SubmitFaxJob stores in FaxJob.Tag; with no
                    // job on the channel, Guid.Empty is stored.
                    Guid jobId = Guid.Empty;
                    if (e.Tag != null)
                    {
                        jobId = new Guid((string)e.Tag);
                    }
                    // The state is stored as its integer value together with page, connect time,
                    // speed and remote id.
                    factory.UpdateChannel(e.Channel, (int)e.State,
                        e.CurrentPage, e.ConnectTime, e.ConnectSpeed, e.RemoteId, jobId);
                }
            }
            catch (Exception ex)
            {
                _log.Error("StatusEventHandler: " + ex.Message);
            }
        }
        //
        // fax send event
        //
        public void SendEventHandler(FaxSendEventArgs e)
        {
            try
            {
                // A send event with no tag is not tied to an outbox job, so only the page counter
                // below is updated.
                Guid jobId = Guid.Empty;
                if (e.Tag != null)
                {
                    jobId = new Guid((string)e.Tag);
                    // Rebuilds the temp image path SubmitFaxJob wrote, so JobComplete can archive
                    // it and the file is deleted only after that.
                    string path = Path.Combine(Path.GetTempPath(), jobId.ToString()) + ".tif";
                    JobComplete(jobId, e, path, true);
                    File.Delete(path);
                }
                // Page counts are added even for sends with no job tag.
                _connectors.AddSendEvent(e.PagesDelivered);
            }
            catch (Exception ex)
            {
                _log.Error("SendEventHandler: " + ex.Message);
            }
        }
        //
        // validate calling route
        //
        public void ValidateRouteEventHandler(ValidateRouteEventArgs e)
        {
            try
            {
                // Set before any lookup so a database error leaves the call with no action instead
                // of an undefined one.
                e.Action = ValidateRouteAction.None;
                _log.Info("validating route: " + e.Route);

                using (RoutesFactory factory = new RoutesFactory())
                {
                    factory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                    FaxRouteInfo info = factory.GetRouteInfo(e.Route);
                    
                    // A disabled route is rejected; an enabled one gets its LocalId even when it
                    // is rejected for inactivity below.
                    if (info.Enabled)
                    {
                        // When bit 64 of the route's features is set, the call is refused if
                        // ConnectedOn is more than 15 minutes before the current UTC time, so
                        // ConnectedOn is treated as UTC.
                        if ((info.Features & 64) != 0)
                        {
                            if (DateTime.UtcNow.AddMinutes(-15) > info.ConnectedOn)
                            {
                                _log.Info("call rejected: account " + info.Account +
                                    " inactive since: " + info.ConnectedOn.ToString());
                                e.Action = ValidateRouteAction.Reject;
                            }
                        }
                        e.LocalId = info.LocalId;
                    }
                    else
                    {
                        _log.Info("route disabled: " + e.Route);
                        e.Action = ValidateRouteAction.Reject;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("validate route error: " + ex.Message);
            }
        }
        //
        // fax received event
        //
        public bool ReceiveEventHandler(FaxReceiveEventArgs e)
        {
            _log.Info(string.Format(
                    "received fax: called: {0}, calling: {1}, remote: {2}, pages: {3}",
                    e.CalledNumber, e.CallingNumber, e.RemoteId, e.PagesReceived));

            // Owner stays 0 when the route is missing, disabled or the lookup fails; the fax is
            // still stored in the inbox with no owner.
            int owner = 0;
            try
            {
                using (RoutesFactory factory = new RoutesFactory())
                {
                    factory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                    // The raw called number is the fallback route when canonicalization or
                    // trimming below throws.
                    string route = e.CalledNumber;
                                        
                    try
                    {
                        // The canonical form replaces e.CalledNumber itself, so the inbox row
                        // stores the canonical number.
                        e.CalledNumber = _parser.GetCanonicalNumber(e.CalledNumber, Properties.Settings.Default.ForceE164);

                        // A positive FilterDigits keeps only the last digits of the normalized
                        // number: with FilterDigits 4, an 11-character normalized number keeps its
                        // last 4 characters; a shorter one is used whole.
                        if (Properties.Settings.Default.FilterDigits > 0)
                        {
                            route = _parser.Normalize(e.CalledNumber);
                            if (route.Length > Properties.Settings.Default.FilterDigits)
                            {
                                route = route.Substring(
                                    route.Length - Properties.Settings.Default.FilterDigits,
                                    Properties.Settings.Default.FilterDigits);
                            }
                        }
                        else
                        {
                            route = e.CalledNumber;
                            // With FilterDigits 0 or negative, a +1 prefix is stripped; a negative
                            // value then also trims the rest, so -7 turns +15551234567 into
                            // 5551234567 and then 1234567.
                            if (route.StartsWith("+1")) {
                                route = route.Substring(2);
                                // The negative FilterDigits trim runs only for +1 numbers; other
                                // numbers just lose a leading plus.
                                if (Properties.Settings.Default.FilterDigits < 0)
                                {
                                    int digits = Math.Abs(Properties.Settings.Default.FilterDigits);
                                    if (route.Length > digits)
                                    {
                                        route = route.Substring(route.Length - digits, digits);
                                    }
                                }
                            }
                            else if (route[0] == '+') {
                                route = route.Substring(1);
                            }
                        }
                    }
                    catch { }

                    // The route key built above is looked up as given, with no further
                    // normalization.
                    var entry = factory.GetRoute(route);

                    if (entry != null)
                    {
                        _log.Info(string.Format("route found: {0}, account: {1}, enabled: {2}",
                            route, entry.Owner, entry.Enabled));

                        // A found but disabled route is logged yet leaves owner at 0.
                        if (entry.Enabled)
                        {
                            owner = entry.Owner;
                        }
                    }
                    else
                    {
                        _log.Warn("route not found");
                    }                    
                }
            }
            catch (Exception ex)
            {
                _log.Error("error retrieving route: " + ex.Message);
            }

            // add to inbox

            try
            {
                // Inbox insert, archive and counter update share one try, so a failure here is
                // logged and the method still returns true.
                using (InboxFactory factory = new InboxFactory())
                {
                    factory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                    // The whole received file is read into memory and used for both the inbox and
                    // archive inserts.
                    byte[] fileBytes = File.ReadAllBytes(e.ReceiveFile);
                    DateTime now = DateTime.UtcNow;
                    Guid itemId = Guid.NewGuid();

                    factory.Insert(itemId, owner,
                        now, _connectorId,
                        e.PagesReceived,
                        e.ConnectTime, e.ConnectSpeed, e.RemoteId,
                        e.CalledNumber, e.CallingNumber,
                        fileBytes, (int)e.FaxResult, null, e.ReferredId);

                    // The received file is deleted only after the inbox insert succeeds; if the
                    // insert throws, the file stays on disk.
                    File.Delete(e.ReceiveFile);
                    
                    // check for archiving
                    if (owner != 0)
                    {
                        using (AccountsFactory accounts = new AccountsFactory())
                        {
                            accounts.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                            int features = accounts.GetFeatures(owner);
                            // Bit 2 of the account's features turns on archiving of received faxes
                            // under the same item id; an archive failure is logged at info level
                            // and doesn't undo the inbox insert.
                            if ((features & 2) != 0)
                            {
                                try
                                {
                                    using (ArchiveInFactory archive = new ArchiveInFactory())
                                    {
                                        archive.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                                        _log.Info("archiving received fax document");

                                        archive.Insert(itemId, owner,
                                            now, _connectorId,
                                            e.PagesReceived,
                                            e.ConnectTime, e.ConnectSpeed, e.RemoteId,
                                            e.CalledNumber, e.CallingNumber,
                                            fileBytes, (int)e.FaxResult);
                                    }
                                }
                                catch (Exception aex)
                                {
                                    _log.Info("archive: " + aex.Message);
                                }
                            }
                        }
                    }
                    // Drops the reference to the image bytes before the counter update.
                    fileBytes = null;
                    
                    // A counter failure is ignored so it can't be logged as an inbox failure.
                    try { _connectors.AddReceiveEvent(e.PagesReceived); }
                    catch { }                    
                }                
            }
            catch (Exception eint)
            {
                _log.Error("error adding received fax to inbox: " + eint.Message);
            }
            // Always returns true, whether or not the route lookup or inbox insert worked.
            return true;
        }
        // ====================================================================
        public void FaxConnectionThread()
        {
            // If stop was already signaled before this thread runs, it exits without marking the
            // service running.
            if (_stop.WaitOne(0))
            {
                _log.Error("connection thread cannot start due to initialization failure");
                return;
            }
            _log.Info("connection thread started: " + Thread.CurrentThread.ManagedThreadId);

            // Machine-wide processor load, read once per pass to log when it crosses 80 percent.
            var processor = new PerformanceCounter("Processor", "% Processor Time", "_Total");

            _connectors.SetServiceState(ServiceState.Running);
            _connectors.SetServiceStartTime(DateTime.UtcNow);
            _connectors.SetServiceControlState(ServiceControl.Nothing);

            // -1 can't equal any channel count, so the first pass always records the active ports.
            _lastActive = -1;
            int curCPU = 0;
                        
            // WaitAny returns 0 for the stop event and 1 for a change signal; on timeout it
            // returns WaitHandle.WaitTimeout, and the pass goes on as a regular poll.
            WaitHandle[] waitHandles = new WaitHandle[2] { _stop, _changed };
            
            while (true)
            {
                int pendingItems = 0;

                if (_sendEnable && !_hold)
                {
                    // Waits up to _interval seconds; with the default 30 that is 30000 ms, but a
                    // change signal wakes it at once.
                    int ret = WaitHandle.WaitAny(
                        waitHandles, _interval * 1000);

                    // Stop wins even if a change was signaled too, because WaitAny reports the
                    // lowest signaled index.
                    if (ret == 0)
                        break;

                    // The pending count is read only when sending is on and not on hold; otherwise
                    // it stays 0 and no jobs are submitted.
                    pendingItems = _outbox.GetPendingItemCount();
                }
                else
                {
                    // When sending is off or on hold, only the stop event and the interval govern
                    // the loop.
                    if (_stop.WaitOne(_interval * 1000))
                        break;
                }

                // Marks the pass as busy so OnStop waits before shutting down the fax server.
                _busy = true;

                try
                {
                    // Control commands are checked every pass, but QueryServiceControl itself
                    // reads the database at most once a minute.
                    QueryServiceControl();
                    // _hold is checked again because QueryServiceControl may have just set it.
                    if (_sendEnable && !_hold && pendingItems > 0)
                    {
                        // Jobs are fetched only while a channel is free; each submit raises
                        // ActiveChannels, which ends the inner loop once all are busy.
                        if (_faxServer.ActiveChannels < _faxServer.FaxChannels.Count)
                        {
                            int throttle = 0;

                            // submit jobs until all channels are busy 
                            while (_faxServer.ActiveChannels < _faxServer.FaxChannels.Count)
                            {
                                Guid? pendingId;

                                // FetchMode 1 takes the next item for this connector; any other
                                // value takes the next item from the queue SetWorkQueue chose.
                                if (Properties.Settings.Default.FetchMode == 1)
                                {
                                    pendingId = _outbox.GetNextItem();
                                }
                                else
                                {
                                    pendingId = _outbox.GetNextQueueItem(_queueId);
                                }
                                if (pendingId.HasValue == false)
                                {
                                    break;
                                }
                                // A job is sent only if its row is marked in use and serviced by
                                // this connector; other rows are skipped.
                                EFaxDataSet.EFaxOutboxRow row = _outbox.GetItem(pendingId.Value);
                                if (row != null)
                                {
                                    if (row.InUse && row.ServicedBy == _connectorId) 
                                    {
                                        _log.Info("process job: " + pendingId);
                                        
                                        // The counter is raised before each submit: with a
                                        // throttle size of 32, jobs 1 to 31 go out directly, and
                                        // before job 32 the loop sleeps ThrottleDelay ms and the
                                        // counter resets to 0.
                                        if (++throttle >= _throttleSize) 
                                        {
                                            _log.Info(string.Format("throttling: jobs {0}, delay {1}ms",
                                                _throttleSize, Properties.Settings.Default.ThrottleDelay));
                                            
                                            System.Threading.Thread.Sleep(Properties.Settings.Default.ThrottleDelay);
                                            throttle = 0;
                                        }
                                        SubmitFaxJob(row);
                                    }
                                }
                            }
                        }
                    }
                    // The database is written only when the active channel count changes, not on
                    // every pass.
                    if (_faxServer.ActiveChannels != _lastActive)
                    {
                        _lastActive = _faxServer.ActiveChannels;
                        _connectors.SetActivePorts(_lastActive);
                        // When no channel is active, pending items are cleared.
                        if (_faxServer.ActiveChannels == 0)
                        {
                            _outbox.ClearPendingItems();
                        }
                    }
                    // check cpu usage
                    try
                    {
                        // The counter value is truncated to an int; curCPU keeps the previous
                        // reading so the log shows the change and when load drops back to 80 or
                        // below.
                        int lastCPU = (int)processor.NextValue();
                        if (lastCPU > 80)
                        {
                            _log.Warn(string.Format("high cpu usage: {0} -> {1}%", 
                                curCPU, lastCPU));
                        }
                        else if (curCPU > 80)
                        {
                            _log.Info("cpu returned to normal: " + lastCPU + "%");
                        }
                        curCPU = lastCPU;
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    _log.Error("connection thread: " + ex.Message);
                }
                // Reached even after a caught exception, so a failed pass doesn't leave OnStop
                // waiting the full minute.
                _busy = false;
            }
            // shutdown connection thread
            _connectors.SetServiceState(ServiceState.Stopped);
            _connectors.SetServiceControlState(ServiceControl.Nothing);
            _connectors.SetActivePorts(0);

            // After the loop ends, the connector state is set to stopped with zero ports, and the
            // notifier, outbox and connector factories are disposed.
            if (Properties.Settings.Default.ServiceBroker && _outboxNotifier != null)
            {
                _outboxNotifier.Dispose();
            }
            _outbox.Dispose();
            _connectors.Dispose();

            _log.Info("connection thread shutdown");
        }
        // ====================================================================
        private void ListenerThread()
        {
            _log.Info("broadcast listener thread started");

            try
            {
                // The broadcaster raises OnBroadcast for each UDP message until it is disposed
                // below.
                UdpBroadcaster broadcaster = new UdpBroadcaster();
                broadcaster.ReceiveEvent += OnBroadcast;
                broadcaster.StartListener();

                // Wakes once a minute or at stop; the listener itself works through the
                // broadcaster's event.
                do { } while (!_stop.WaitOne(60000));

                broadcaster.Dispose();
            }
            catch { }
            _log.Info("listener thread shutdown");
        }

        private void OnBroadcast(UdpBroadcastEventArgs e)
        {
            try
            {
                // The datagram is decoded as UTF-8 JSON into a BroadcastMessage; bad data throws
                // and is ignored by the catch below.
                string _query = new UTF8Encoding().GetString(e.Data);
                
                var deserializer = new JavaScriptSerializer();
                var message = (BroadcastMessage)
                    deserializer.Deserialize(_query, typeof(BroadcastMessage));

                // Only messages of type 0 addressed to this connector's id wake the connection
                // loop.
                if (message.sid == _connectorId && message.type == 0)
                {
                    _changed.Set();
                }
            }
            catch { }
        }

        private void SubmitFaxJob(EFaxDataSet.EFaxOutboxRow row)
        {
            // The job's temp file doubles as an in-progress marker: it exists from here until
            // SendEventHandler or the failure path below deletes it.
            string jobImageFile = Path.Combine(Path.GetTempPath(), row.JobId.ToString()) + ".tif";
            // If the file still exists, the job is taken to be on a channel already, so it is not
            // sent twice.
            if (File.Exists(jobImageFile))
            {
                _log.Info("job already in progress, ignoring");
                return;
            }
            FaxJob send = new FaxJob();
            send.FaxResolution = FaxResolution.Fine;
            send.TotalPages = row.TotalPages;

            // A StartPage above 0 comes from a re-queued partial send, so the fax restarts from
            // that page.
            if (row.StartPage > 0)
            {
                _log.Info("resuming at page: " + row.StartPage);
                send.StartPage = row.StartPage;
            }
            try
            {
                // DialMode picks the dial string: Default uses the parser's Normalize, E164 the
                // canonical form, and E164NoPlus the canonical form with plus signs removed.
                switch ((DialModes)Properties.Settings.Default.DialMode)
                {
                    case DialModes.Default:
                        send.DialNumber = _parser.Normalize(row.DialNumber);
                        break;
                    case DialModes.E164:
                        send.DialNumber = _parser.GetCanonicalNumber(row.DialNumber, false);
                        break;
                    case DialModes.E164NoPlus:
                        send.DialNumber = _parser.GetCanonicalNumber(row.DialNumber, false).Replace("+", "");
                        break;
                }
                _log.Info(string.Format("normalize: {0} -> {1}",
                    row.DialNumber, send.DialNumber));
            }
            catch
            {
                _log.Error("error normalizing number: " + row.DialNumber);
                // If the parser throws, the stored number is dialed unchanged.
                send.DialNumber = row.DialNumber;
            }
            if (!row.IsLocalIdNull()) {
                send.LocalId = row.LocalId;
            }
            // GetCallerId applies the CallerIdMode rules to the job's caller id, treating a
            // database null as null.
            send.LocalCallerId = GetCallerId(
                row.IsCallerIdNull() ? null : row.CallerId);

            FaxResult sendResult = FaxResult.Fail;
            // The job id string becomes the tag that the channel status and send events carry
            // back.
            send.Tag = row.JobId.ToString();

            string header = null;
            // get header from account
            using (AccountsFactory ac = new AccountsFactory())
            {
                ac.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                header = ac.GetFaxHeader(row.Owner);
            }
            // The account header wins; the Header setting is used only when the account has none.
            if (string.IsNullOrEmpty(header))
            {
                header = Properties.Settings.Default.Header;
            }
            // The job's time zone lets date and time tokens match the sender's local time.
            send.HeaderString = TranslateFaxHeader(header, row.TimeZone);

            try
            {
                // The image is written to the temp marker file and the fax server sends from that
                // path.
                FileStream sendFile =
                        new FileStream(jobImageFile, FileMode.Create, FileAccess.Write);

                sendFile.Write(row.FaxImage, 0, row.FaxImage.Length);
                sendFile.Close();
                send.SendFile = jobImageFile;
                // The final false is passed to SendFax together with the job, which is passed by
                // ref.
                sendResult = _faxServer.SendFax(ref send, false);
            }
            catch (Exception exm)
            {
                _log.Error("error creating image file: " + exm.Message);
                sendResult = FaxResult.ImageError;
            }
            // Any result but Success, including an image write failure, is finished here at once,
            // since no send event is expected.
            if (sendResult != FaxResult.Success)
            {
                _log.Warn("fax submit failed: " + sendResult);
                FaxSendEventArgs e = new FaxSendEventArgs();
                e.PagesDelivered = 0;
                e.ConnectTime = 0;
                e.ConnectSpeed = 0;
                e.RemoteId = string.Empty;
                e.FaxResult = sendResult;
                // The synthetic event carries zero pages and time so the sent item records an
                // attempt with nothing delivered.
                e.Tag = row.Tag;
                // allowRetry false means a failed submit is never re-queued, and a null image file
                // means it is never archived.
                JobComplete(row.JobId, e, null, false);
                try
                {
                    File.Delete(jobImageFile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Replaces brace tokens in a header with dates, times or fixed placeholder strings; with
        /// timeZone -5, {time} is the short time string of UTC minus 5 hours, and with no zone the
        /// machine's local time is used.
        /// </summary>
        private string TranslateFaxHeader(string header, int? timeZone = null)
        {
            // A null or empty header gives an empty string, never null.
            if (string.IsNullOrEmpty(header)) return string.Empty;
                        
            string result = header;

            // The scan runs over the string as it is being rewritten, so the length and positions
            // after i change with each replacement.
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == '{')
                {
                    int end = result.IndexOf('}', i);
                    // An opening brace with no closing brace after it is left as text.
                    if (end > i)
                    {
                        string val = result.Substring(i, end - i + 1);
                        string repl = string.Empty;

                        // A token with a colon is a name plus a .NET format string, such as
                        // {date:yyyy-MM-dd}; only the first colon splits, so the format itself may
                        // contain colons as in {time:HH:mm}.
                        if (val.IndexOf(':') >= 0)
                        {
                            try
                            {
                                string _p = result.Substring(i + 1, end - i - 1);
                                // An unknown name or a bad format string leaves repl empty, so the
                                // token is removed from the header.
                                string[] parts = _p.Split(new char[] { ':' }, 2);
                                // date and time share the same code, and so do utcdate and
                                // utctime; the format string alone sets what is shown.
                                switch (parts[0])
                                {
                                    case "date":
                                        if (timeZone.HasValue) {
                                           repl = DateTime.UtcNow.AddHours(timeZone.Value).ToString(parts[1]);
                                        }
                                        else
                                            repl = DateTime.Now.ToString(parts[1]);
                                        break;
                                    case "utcdate":
                                        repl = DateTime.UtcNow.ToString(parts[1]);
                                        break;
                                    case "time":
                                        if (timeZone.HasValue) {
                                            repl = DateTime.UtcNow.AddHours(timeZone.Value).ToString(parts[1]);
                                        }
                                        else
                                            repl = DateTime.Now.ToString(parts[1]);
                                        break;
                                    case "utctime":
                                        repl = DateTime.UtcNow.ToString(parts[1]);
                                        break;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            // Tokens without a colon use the short date or time patterns of the
                            // current culture; an unknown token is replaced with nothing.
                            switch (val)
                            {
                                case "{date}":
                                    if (timeZone.HasValue) {
                                        repl = DateTime.UtcNow.AddHours(timeZone.Value).ToShortDateString();
                                    }
                                    else
                                        repl = DateTime.Now.ToShortDateString();
                                    break;
                                case "{time}":
                                    if (timeZone.HasValue) {
                                        repl = DateTime.UtcNow.AddHours(timeZone.Value).ToShortTimeString();
                                    }
                                    else
                                        repl = DateTime.Now.ToShortTimeString();
                                    break;
                                case "{utcdate}":
                                    repl = DateTime.UtcNow.ToShortDateString();
                                    break;
                                case "{utctime}":
                                    repl = DateTime.UtcNow.ToShortTimeString();
                                    break;
                                // The recipient and sender tokens are mapped to fixed placeholder
                                // strings instead of being filled in here.
                                case "{to}":
                                case "{number}":
                                    repl = "%-16n";
                                    break;
                                case "{from}":
                                case "{csid}":
                                case "{fax}":
                                    repl = "%-21c";
                                    break;
                                case "{page}":
                                    repl = "%p";
                                    break;                                    
                            }
                        }
                        // Replace changes every copy of the token in one step, so repeated tokens
                        // get the same value.
                        result = result.Replace(val, repl);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first entry of a comma list is used: "3,5" selects queue 3, while "*", a
        /// non-number or 0 selects the database's default queue.
        /// </summary>
        private void SetWorkQueue(string queues)
        {
            if (string.IsNullOrEmpty(queues)) return;
            
            try
            {           
                // _queueId is reset to 0 only when the list is not empty; an empty list returns
                // earlier and keeps the old queue.
                _queueId = 0;                
                string[] qlist = queues.Split(new char[] { ',' });
                if (qlist.Length > 0)
                {                
                    try
                    {
                        // A parse failure is swallowed and leaves 0, which falls through to the
                        // default queue below.
                        if (qlist[0] == "*")
                        {
                            _queueId = 0;
                        }
                        else _queueId = int.Parse(qlist[0]);
                    }
                    catch { }
                }
                // The default queue is read from the queues table; the table adapter is disposed
                // in finally even when the read throws.
                if (_queueId == 0)
                {
                    var qt = new GartaRix.Data.EFaxDataSetTableAdapters.EFaxQueuesTableAdapter();
                    try
                    {
                        qt.Connection.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                        // .Value throws when there is no default queue, and the outer catch then
                        // leaves _queueId at 0.
                        _queueId = qt.GetDefaultQueue().Value;
                    }
                    finally
                    {
                        if (qt != null) qt.Dispose();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// CallerIdMode is a bit set; 0 passes the job's id through, and 5 (4 and 1) always returns
        /// the configured CallerId.
        /// </summary>
        private string GetCallerId(string callerId)
        {
            int mode = Properties.Settings.Default.CallerIdMode;
            // With mode 0 a null caller id gives null, because the method ends with return null.
            if (mode == 0)
            {
                if (callerId != null) return callerId;
            }
            else
            {
                // always use the default caller id
                if ((mode & 4) != 0)
                    return Properties.Settings.Default.CallerId;
                
                // A blank id gets the default only when bit 1 is set; otherwise the method returns
                // null.
                if (string.IsNullOrEmpty(callerId))
                {
                    // default when blank
                    if ((mode & 1) != 0)
                        return Properties.Settings.Default.CallerId;
                }
                else
                {
                    // default when the caller id starts with a digit
                    if ((mode & 2) != 0 && char.IsDigit(callerId[0]))
                        return Properties.Settings.Default.CallerId;
                    
                    // ten digit caller id only
                    if ((mode & 8) != 0)
                    {
                        // With bit 8, a number that normalizes to exactly 10 characters is
                        // returned in normalized form; any other length is replaced by the
                        // configured CallerId.
                        string digits = _parser.Normalize(callerId);
                        if (digits.Length == 10) return digits;
                        return Properties.Settings.Default.CallerId;
                    }
                    return callerId;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the control command from the database and acts on it; a factory is created per
        /// call instead of using _connectors.
        /// </summary>
        private void QueryServiceControl()
        {
            // only query every minute
            if (DateTime.Now < _queryTime)
            {
                return;
            }
            // If the database call throws, _queryTime isn't advanced, and the exception reaches
            // the connection loop's catch, so the next pass queries again.
            using (ConnectorFactory factory = new ConnectorFactory(_connectorId))
            {
                factory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                
                var ctrl = factory.GetServiceControl();

                // Commands not listed here do nothing; a Hold repeated each minute just sets the
                // same state again.
                switch (ctrl)
                {
                    // Hold suspends the fax server and sets _hold so the loop stops fetching;
                    // Resume undoes both.
                    case ServiceControl.Hold:
                        // suspend tx and rx
                        _hold = true;
                        factory.SetServiceState(ServiceState.Hold);
                        _faxServer.Suspend();
                        break;
                    case ServiceControl.Resume:
                        // resume
                        _hold = false;
                        _connectors.SetServiceState(ServiceState.Running);
                        _faxServer.Resume();
                        break;
                    case ServiceControl.UpdateService:
                        // Re-reads the queue list from the database so a changed queue takes
                        // effect without a restart.
                        SetWorkQueue(factory.GetServiceQueue());
                        break;
                    case ServiceControl.Stop:
                        // stop service
                        _stop.Set();
                        break;
                    case ServiceControl.Restart:
                        // (re)start process
                        Process process = new Process();
                        // Starts a new copy of this executable with restart arguments; this
                        // process keeps running until it gets a stop.
                        process.StartInfo.FileName = Process.GetCurrentProcess().MainModule.FileName;
                        process.StartInfo.Arguments = " /restart /force";
                        process.Start();
                        break;
                    case ServiceControl.Update:
                        // spawn efaxupdate
                        try
                        {
                            Process update = new Process();
                            string _path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                            update.StartInfo.FileName = Path.Combine(_path, "GartaRixUpdate.exe");
                            update.StartInfo.Arguments = " /update /force";
                            update.Start();
                        }
                        catch (Exception ex)
                        {
                            _log.Error("cannot run efaxupdate.exe: " + ex.Message);
                        }
                        break;
                }                    
            }
            // Allows the next query one minute after this one finishes.
            _queryTime = DateTime.Now.AddMinutes(1.0);
        }
        
		/// <summary>
		/// Under the lock, finishes one send: a failed send may be re-queued to resume or to
		/// redial, and every other outcome adds a sent item, optionally archives the image, and
		/// deletes the job from the outbox.
		/// </summary>
		public void JobComplete(Guid jobId, FaxSendEventArgs args, string imageFile, bool allowRetry)
        {
            // lock call for thread sync
            lock (_syncObject)
            {
                try
                {
                    _log.Info("job complete: " + jobId);

                    using (OutboxFactory factory = new OutboxFactory(_connectorId))
                    {
                        factory.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                        // A job already deleted by an earlier completion is not found, so a second
                        // completion for the same id only logs an error.
                        EFaxDataSet.EFaxOutboxRow row = factory.GetItemInfo(jobId);

                        if (row == null)
                        {
                            _log.Error("job not found in outbox");
                            return;
                        }

                        // Defaults to moving the job to sent items; only the two re-queue branches
                        // clear it.
                        bool moveToSend = true;

                        // Totals include the earlier partial attempt: with a StartPage of 3 and 2
                        // pages delivered now, totalPages is 5.
                        int totalTime = args.ConnectTime + row.ConnectTime;
                        int totalPages = args.PagesDelivered + row.StartPage;

                        if (args.FaxResult != FaxResult.Success)
                        {
                            if (allowRetry)
                            {
                                // Resume needs pages delivered now, pages still left, a total of
                                // at least _resumeThreshold, resuming on, and feature bit 1; with
                                // StartPage 3, 2 delivered, 10 total and a threshold of 5, the job
                                // is re-queued with 2 pages and this attempt's connect time.
                                if (args.PagesDelivered > 0 &&
                                    (args.PagesDelivered + row.StartPage) < row.TotalPages &&
                                    row.TotalPages >= _resumeThreshold &&
                                    _resumeThreshold > 0 &&
                                    (row.Features & 1) != 0)
                                {
                                    factory.ReQueueItem(row.JobId,
                                        args.PagesDelivered, args.ConnectTime);
                                    _log.Info("job re-queued for resume");
                                    moveToSend = false;
                                }
                                else if ((row.DialAttempts = (short)(row.DialAttempts + 1)) < _dialAttempts &&
                                    args.FaxResult == FaxResult.NoAnswer &&
                                    (row.Features & 4) == 0)
                                {
                                    factory.ReQueueItem(row.JobId);
                                    moveToSend = false;
                                    _log.Info("job re-queued: attempts " + row.DialAttempts);
                                }
                            }
                        }
                        // Both a success and a failed send that isn't re-queued go to sent items
                        // and are then deleted from the outbox, even when the sent-items insert
                        // fails.
                        if (moveToSend)
                        {
                            // add to sent items
                            using (SentItemsFactory sent = new SentItemsFactory())
                            {
                                sent.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;

                                try
                                {
                                    sent.Insert(row, (int)args.FaxResult, args.ExtendedResult,
                                        args.ConnectSpeed, args.RemoteId, totalPages, totalTime, _connectorId);

                                    // check for archiving
                                    if ((row.Features & 2) != 0 && !string.IsNullOrEmpty(imageFile))
                                    {
                                        try
                                        {
                                            using (ArchiveOutFactory archive = new ArchiveOutFactory())
                                            {
                                                archive.ConnectionString = Properties.Settings.Default.GartaRixConnectionString;
                                                _log.Info("archiving sent fax document");

                                                // The image is read from the temp file only for
                                                // archiving, and only when the caller passed a path
                                                // and feature bit 2 is set.
                                                row.FaxImage = File.ReadAllBytes(imageFile);
                                                archive.Insert(row, (int)args.FaxResult, args.ExtendedResult,
                                                    args.ConnectSpeed, args.RemoteId, totalPages, totalTime, _connectorId);
                                            }
                                        }
                                        catch (Exception aex)
                                        {
                                            _log.Info("archive: " + aex.Message);
                                        }
                                    }
                                }
                                catch (Exception sex)
                                {
                                    _log.Error("add to sent items: " + sex.Message);
                                }
                            }
                            //
                            // delete from outbox
                            //
                            factory.DeleteItem(row.JobId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("job complete: " + ex.Message);
                }
            }
        }
        // ====================================================================
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container created in InitializeComponent before the base
            // class cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Sets the service name the service control manager uses for this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "MiteTor";
        }
    }
}
