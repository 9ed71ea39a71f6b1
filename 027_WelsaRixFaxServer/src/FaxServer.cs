/*
 * Runs a fax driver through a start and stop lifecycle and turns its callbacks into .NET events.
 * Start configures log4net from an embedded XML template and prepares a workspace folder with in
 * and out subfolders. It then starts the Windows services the driver depends on, connects the
 * driver through native callbacks or managed delegates, and builds the channel and module lists.
 * Send and receive results come back through SendEvent, ReceiveEvent and ReceiveEventManaged,
 * which copy driver data into event arguments, can fix low-resolution images and scan them, and
 * then raise the public events. SendFax checks a job, flattens multi-strip images and marshals the
 * job for native drivers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Win32;

using log4net;
using log4net.Config;

using WelsaRix.Common;
using WelsaRix.FaxServer.Imaging;

namespace WelsaRix.FaxServer
{
    /// <summary>
    /// Log and path settings are read only during Start, while AdjustFaxResolution and AutoScan are
    /// read again for each received fax.
    /// </summary>
    public class FaxServer
    {
        /// <summary>
        /// Static, so all instances share one logger, and native driver messages routed through
        /// LogMessage land in the same log.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(FaxServer));

        /// <summary>
        /// Raised from SendEvent for native drivers; for managed drivers Start hands over the
        /// delegate present at that moment, so subscribers added after Start are not seen by the
        /// driver.
        /// </summary>
        public event FaxSendEvent FaxSendEvent;
        /// <summary>
        /// With no subscriber, ReceiveEventManaged returns at once, so received files are neither
        /// resolution-adjusted nor scanned.
        /// </summary>
        public event FaxReceiveEvent FaxReceiveEvent;
        /// <summary>
        /// Start copies the current delegate into each new FaxChannel; because delegates are
        /// immutable, handlers added after Start do not reach existing channels.
        /// </summary>
        public event ChannelStatusEvent ChannelStatusEvent;
        /// <summary>
        /// Handlers answer through the Action and LocalId of the arguments, which ValidateRoute
        /// turns into the string returned to the driver.
        /// </summary>
        public event ValidateRouteEvent ValidateRouteEvent;

        /// <summary>
        /// Passed to native drivers at Start; for the Boston driver Start replaces it with the
        /// folder of the registry btcall value.
        /// </summary>
        public string ConfigurationPath
        {
            get { return _configPath; }
            set { _configPath = value; }
        }

        /// <summary>
        /// Null or empty falls back to the system temp folder when Start runs.
        /// </summary>
        public string ServicePath
        {
            get { return _servicePath; }
            set { _servicePath = value; }
        }

        /// <summary>
        /// Uppercased into the log4net root level, so "debug" becomes DEBUG; empty is reset to INFO
        /// at Start.
        /// </summary>
        public string LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        /// <summary>
        /// When empty, Start skips log4net configuration entirely and the other log settings have
        /// no effect.
        /// </summary>
        public string LogFile
        {
            get { return _logFile; }
            set { _logFile = value; }
        }

        /// <summary>
        /// Counted in kilobytes: the default 4096 is written to the appender as "4096KB".
        /// </summary>
        public int LogFileMaxSize
        {
            get { return _logFileSize; }
            set { _logFileSize = value; }
        }

        public int LogFileMaxBackups
        {
            get { return _logFileBackups; }
            set { _logFileBackups = value; }
        }

        /// <summary>
        /// Off by default; when on, each received file gets an XML scan result next to it.
        /// </summary>
        public bool AutoScan
        {
            get { return _autoScan; }
            set { _autoScan = value; }
        }

        public bool AdjustFaxResolution
        {
            get { return _adjustRes; }
            set { _adjustRes = value; }
        }
        
        /// <summary>
        /// Read from the driver created in the constructor, so it is available before Start.
        /// </summary>
        public FaxDriverType FaxDriverType
        {
            get { return _faxDriver.FaxDriverType; }
        }

        public bool IsStarted
        {
            get { return _started; }
        }
        
        /// <summary>
        /// Forwarded to the driver on every read; nothing is cached here.
        /// </summary>
        public int ActiveChannels
        {
            get { return _faxDriver.GetActiveChannelCount(); }
        }

        public int Utilization
        {
            get { return _faxDriver.GetDriverUtilization(); }
        }
        
        /// <summary>
        /// Rebuilt on each successful Start, with channel i at position i, which matches the index
        /// the driver uses.
        /// </summary>
        public List<FaxChannel> FaxChannels = new List<FaxChannel>();
        public List<FaxModule> FaxModules = new List<FaxModule>();

        private string _logLevel = "INFO";
        private string _logFile = string.Empty;
        private string _configPath = string.Empty;
        private string _servicePath = string.Empty;
        private int _logFileSize = 4096;
        private int _logFileBackups = 2;

        private bool _adjustRes = true;
        private bool _autoScan = false;

        #region Constructor

        /// <summary>
        /// The driver object exists from construction, but it is only started by Start.
        /// </summary>
        public FaxServer(FaxDriverType driverType)
        {
            _faxDriver = new FaxDriver(driverType);
        }

        #endregion

        #region Public Methods
        
        public bool Start()
        {
            // Empty service address and credentials matter only to managed drivers; native drivers
            // use ConfigurationPath and ServicePath instead.
            return Start(string.Empty, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Returns true only when every step succeeds; on any false return _started stays false, so
        /// Start can be called again.
        /// </summary>
        public bool Start(string serviceAddress, string account, string user, string password)
        {
            if (_started)
            {
                // already started
                return false;
            }

            // initialize logging configuration
            InitializeLogServices();
            
            // Logging is configured just before, so this line and everything after it go to the
            // configured file.
            _log.Info("fax services starting (" + 
                Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")");
            
            // Folders may already exist when this fails, because they are created before the
            // driver type is checked.
            if (!InitializeDriverEnvironment())
            {
                return false;
            }
            
            // Failures in here are only logged, so Start continues even when a dependency stays
            // stopped.
            StartServiceDependencies();

            _log.Info("initializing driver: " + _faxDriver.FaxDriverType.ToString());

            int result;
            if (_faxDriver.IsNativeDriver)
            {
                // The callback delegates are kept in fields so they stay referenced while native
                // code holds pointers to them; a delegate that was only local could be garbage
                // collected while the driver still calls it.
                _logCb = new LogCallback(LogMessage);
                _faxDriver.SetLogCallback(_logCb);

                _sendCb = new SendCallback(SendEvent);
                _faxDriver.SetSendCallback(_sendCb);

                _receiveCb = new ReceiveCallback(ReceiveEvent);
                _faxDriver.SetReceiveCallback(_receiveCb);

                _validateCb = new ValidateCallback(ValidateRoute);
                _faxDriver.SetValidateCallback(_validateCb);

                result = _faxDriver.Start(_configPath, _servicePath);
            }
            else // not a native driver - driver is called from .NET
            {
                // This copies the current invocation list; later subscriptions to FaxSendEvent do
                // not reach the managed driver.
                _faxDriver.SendEvent = FaxSendEvent;
                // Managed receive results go straight to ReceiveEventManaged and skip the field
                // copy done in ReceiveEvent.
                _faxDriver.ReceiveEvent = new FaxReceiveEvent(ReceiveEventManaged);

                _faxDriver.ServicePath = _servicePath;

                result = _faxDriver.Start(serviceAddress, account, user, password);
            }
            // Only 1 counts as success; 0, negative or any other value aborts Start.
            if (result != 1)
            {
                _log.Error("fax driver could not be initialized");
                return false;
            }

            // Cleared so that a restart does not add channels and modules on top of the previous
            // ones.
            FaxChannels.Clear();
            FaxModules.Clear();
            int channels = _faxDriver.GetChannelCount();
            for (int i = 0; i < channels; i++)
            {
                FaxChannel fc = new FaxChannel(_faxDriver, i);
                fc.ChannelStatusEvent = ChannelStatusEvent;
                fc.Commit();
                FaxChannels.Add(fc);
            }

            int modules = _faxDriver.GetModuleCount();
            int channelIndex = 0;

            // Channels are handed to modules in order: with 8 channels and two modules reporting 4
            // each, module 0 gets channels 0 to 3 and module 1 gets 4 to 7.
            for (int i = 0; i < modules; i++)
            {
                FaxModule fm = new FaxModule(_faxDriver, i);
                FaxModules.Add(fm);

                for (int e = 0; e < fm.Channels; e++)
                {
                    // If modules report more channels in total than the driver, an error is logged
                    // for each extra slot, and those modules end up with fewer channels than they
                    // report.
                    if (channelIndex < channels)
                    {
                        fm.FaxChannels.Add(FaxChannels[channelIndex++]);
                    }
                    else
                    {
                        _log.Error("inconsistent fax channels reported from module " + fm.ToString());
                    }
                }
            }

            _log.Info("fax service has been started");

            // The assignment yields true, so the flag is set and returned in one step.
            return _started = true;
        }

        /// <summary>
        /// Returns false when not started, so calling Stop twice never stops the driver twice.
        /// </summary>
        public bool Stop()
        {
            if (!_started)
            {
                return false;
            }
            _log.Info("fax service stop requested");

            // FaxChannels and FaxModules are not cleared here; a second Start after Stop
            // rebuilds both lists.
            _faxDriver.Stop();
            _started = false;
                     
            _log.Info("fax services have been stopped");

            return true;
        }

        /// <summary>
        /// Before Start this does nothing, so the driver is never suspended before it has been
        /// started.
        /// </summary>
        public void Suspend()
        {
            if (!_started)
            {
                // nothing to suspend
                return;
            }

            _faxDriver.Suspend();
        }

        public void Resume()
        {
            if (!_started)
            {
                // nothing to resume
                return;
            }

            _faxDriver.Resume();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts each stopped service named in the driver's comma-separated dependency list, one
        /// after another.
        /// </summary>
        private void StartServiceDependencies()
        {
            _log.Info("checking service dependencies");
            string svcDeps = _faxDriver.GetServiceDependencies();

            if (string.IsNullOrEmpty(svcDeps))
            {
                // no dependencies
                return;
            }

            // Names are used exactly as they appear between the commas.
            string[] svcDepsArray = svcDeps.Split(new char[] {','});

            foreach (string svcName in svcDepsArray)
            {
                try
                {
                    ServiceController svc = new ServiceController(svcName);

                    // Only the Stopped state leads to a start; pending, paused or running services
                    // are all logged as running.
                    if (svc.Status == ServiceControllerStatus.Stopped)
                    {
                        _log.Info("starting service " + svcName);
                        
                        svc.Start();
                        var StatusTimeout = new TimeSpan(0,1,0);
                        // WaitForStatus throws a timeout exception after one minute; the catch
                        // below logs it and moves on to the next name.
                        svc.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
                        
                        if (svc.Status == ServiceControllerStatus.Running)
                        {
                            _log.Info("service " + svcName + " has been started");

                            // wait a little extra for the service to initialize itself
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            _log.Error("service " + svcName + " could not be started");
                        }
                    }
                    else
                    {
                        _log.Info("service " + svcName + " is running");
                    }
                }
                catch (Exception e)
                {
                    // Each service has its own try, so one bad name or failed start does not skip
                    // the rest.
                    _log.Error(e.Message);
                }
            }
        }
       
        /// <summary>
        /// Loads the embedded log4net XML, writes the file name, size, backup count and level into
        /// it, and applies it with XmlConfigurator.
        /// </summary>
        private void InitializeLogServices()
        {
            if (string.IsNullOrEmpty(_logFile))
            {
                // disable logging 
                return;
            }

            if (string.IsNullOrEmpty(_logLevel))
            {
                _logLevel = "INFO"; // default logging level
            }
            
            XmlDocument cfgDoc = new XmlDocument();
            cfgDoc.LoadXml(WelsaRix.FaxServer.Properties.Resources.str_XmlConfiguration);
            // Selects the appender whose name attribute is FileAppender; its file, maximumFileSize
            // and maxSizeRollBackups children are set below.
            XmlNode loggerNode = cfgDoc.SelectSingleNode("//log4net/appender[attribute::name = \"FileAppender\"]");

            XmlElement loggerParam;
            
            loggerParam = (XmlElement)loggerNode.SelectSingleNode("file");
            // Each setting is written only if its element exists in the template; missing elements
            // keep the log4net defaults.
            if (loggerParam != null)
            {
                loggerParam.SetAttribute("value", _logFile);
            }

            loggerParam = (XmlElement)loggerNode.SelectSingleNode("maximumFileSize");
            if (loggerParam != null)
            {
                loggerParam.SetAttribute("value", _logFileSize.ToString() + "KB");
            }
            
            loggerParam = (XmlElement)loggerNode.SelectSingleNode("maxSizeRollBackups");
            if (loggerParam != null)
            {
                loggerParam.SetAttribute("value", _logFileBackups.ToString());
            }

            loggerParam = (XmlElement)cfgDoc.SelectSingleNode("//log4net/root/level");
            if (loggerParam != null)
            {
                loggerParam.SetAttribute("value", _logLevel.ToUpper());
            }

            // Configure receives the log4net element itself, not the whole document.
            loggerParam = (XmlElement)cfgDoc.SelectSingleNode("log4net");
            XmlConfigurator.Configure(loggerParam);

        }

        /// <summary>
        /// Prepares the workspace folders and the driver-specific configuration path, and returns
        /// false for driver types it does not handle.
        /// </summary>
        private bool InitializeDriverEnvironment()
        {
            if (_servicePath == null || 
                _servicePath.Length == 0)
            {
                // set fax service directory to server temp directory
                _servicePath = Path.GetTempPath(); 
            }

            // The folder name is always appended, so a ServicePath of C:\Fax becomes
            // C:\Fax\WelsaRix.Server. Start writes this combined value back into the property.
            _servicePath = Path.Combine(_servicePath, "WelsaRix.Server");

            Directory.CreateDirectory(_servicePath);
            // The in and out subfolders are created under the combined workspace path;
            // CreateDirectory does nothing when they already exist.
            Directory.CreateDirectory(_servicePath + "\\in");
            Directory.CreateDirectory(_servicePath + "\\out");

            switch (_faxDriver.FaxDriverType)
            {
                case FaxDriverType.Boston:
                    // The key is opened read-only; a missing key ends Start with an error.
                    RegistryKey bturs = 
                        Registry.LocalMachine.OpenSubKey(
                        WelsaRix.FaxServer.Properties.Resources.str_BostonServiceKey, false);
                    if (bturs == null)
                    {
                        _log.Error("the driver configuration path is not defined");
                        return false;
                    }
                    string configPath = (string)bturs.GetValue("btcall");
                    bturs.Close();
                    if (configPath == null ||
                        configPath.Length == 0)
                    {
                        // invalid configuration 
                        _log.Error("error reading configuration path from the registry");
                        return false;
                    }
                    // Only the folder part is kept: a value of D:\Drv\cfg.ini gives D:\Drv as
                    // ConfigurationPath.
                    _configPath = Path.GetDirectoryName(configPath);
                    // Jumps to the shared branch so Boston also logs its paths and module version.
                    goto case FaxDriverType.GartaRix;

                case FaxDriverType.GartaRix:
                case FaxDriverType.FaxBack:
                case FaxDriverType.Monopond:
                case FaxDriverType.WORLDOX:
                    _log.Info("configuration path: " + _configPath);
                    _log.Info("workspace path: " + _servicePath);

                    // get the file version of the driver module
                    string moduleFilename = _faxDriver.DriverModuleName;
                    FileVersionInfo fvi = null;
                    // The version is looked up first at the name as given, then next to the
                    // executing assembly; if both fail, the module is logged without a version and
                    // Start goes on.
                    try
                    {
                        fvi = FileVersionInfo.GetVersionInfo(moduleFilename);
                    }
                    catch
                    {
                        // just in case...
                        try
                        {
                            // check current directory
                            moduleFilename = Path.Combine(
                                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), moduleFilename);
                            fvi = FileVersionInfo.GetVersionInfo(moduleFilename);
                        }
                        catch
                        {
                        }
                    }
                    
                    if (fvi != null)
                    {
                        _log.Info("loading driver module: " + _faxDriver.DriverModuleName +
                            " (" + fvi.FileVersion + ")");
                    }
                    else
                    {
                        _log.Info("loading driver module: " + _faxDriver.DriverModuleName);
                    }
                    break;

                // Any driver type not listed above stops Start here.
                default:
                    _log.Error("fax services cannot start, driver (" + _faxDriver.ToString() + ") is unsupported");
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Native send callback: copies the unmanaged job into a FaxJob, releases the memory, and
        /// raises FaxSendEvent.
        /// </summary>
        private void SendEvent(int channel, IntPtr faxJobPtr)
        {
            try
            {
                FaxJob faxJob = new FaxJob();
                Marshal.PtrToStructure(faxJobPtr, faxJob);
                // DestroyStructure releases the unmanaged fields inside the block, then
                // FreeHGlobal releases the block itself, to match the AllocHGlobal in SendFax;
                // this runs before the subscriber check, so the memory is released even with no
                // handlers.
                Marshal.DestroyStructure(faxJobPtr, typeof(FaxJob));
                Marshal.FreeHGlobal(faxJobPtr);

                if (FaxSendEvent == null)
                {
                    return;
                }
                else
                {
                    FaxSendEventArgs e = new FaxSendEventArgs();
                    e.Channel = channel;
                    e.FaxResult = faxJob.FaxResult;
                    e.ConnectTime = faxJob.ConnectTime;
                    e.ConnectSpeed = faxJob.ConnectSpeed;
                    // The driver's integer encoding is cast straight to FaxEncoding with no range
                    // check.
                    e.Encoding = (FaxEncoding)faxJob.Encoding;
                    e.ExtendedResult = faxJob.ExtendedResult;
                    e.PagesDelivered = faxJob.PagesDelivered;
                    e.RemoteId = faxJob.RemoteId;
                    e.Tag = faxJob.Tag;
                    FaxSendEvent.Invoke(e);                    
                }
            }
            catch (Exception e)
            {
                // Exceptions from marshaling or from handlers are logged with the channel number
                // and not passed back to native code.
                _log.Error(string.Format("[{0}] exception encountered in SendEvent: {1}", channel, e.Message));
            }
        }

        /// <summary>
        /// Returns the handler's LocalId for Accept with a non-empty LocalId and null for Reject;
        /// with no handler, Accept without LocalId, any other action, or an exception, it returns
        /// an empty string.
        /// </summary>
        private string ValidateRoute(int channel, string route)
        {
            try
            {
                if(ValidateRouteEvent != null)
                {
                    // invoke event
                    var e = new ValidateRouteEventArgs();
                    e.Channel = channel;
                    e.Route = route;

                    ValidateRouteEvent(e);

                    switch (e.Action)
                    {
                        case ValidateRouteAction.Accept:
                            if (!string.IsNullOrEmpty(e.LocalId))
                            {
                                return e.LocalId;
                            }
                            break;

                        case ValidateRouteAction.Reject:
                            return null;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(string.Format("[{0}] exception in ValidateRoute: {1}", channel, e.Message));
            }

            return string.Empty;
        }

        /// <summary>
        /// Native receive callback: copies the driver's FaxReceive fields into event arguments and
        /// passes them on to ReceiveEventManaged.
        /// </summary>
        private void ReceiveEvent(int channel, FaxReceive faxReceive)
        {
            try
            {
                if (FaxReceiveEvent == null)
                {
                    return;
                }
                else
                {
                    FaxReceiveEventArgs e = new FaxReceiveEventArgs();
                    e.Channel = channel;
                    e.FaxResult = faxReceive.FaxResult;
                    e.PagesReceived = faxReceive.PagesReceived;
                    e.ConnectTime = faxReceive.ConnectTime;
                    e.ConnectSpeed = faxReceive.ConnectSpeed;
                    e.Encoding = faxReceive.Encoding;
                    e.ReceiveFile = faxReceive.ReceiveFile;
                    e.RemoteId = faxReceive.RemoteId;
                    e.CallingNumber = faxReceive.CallingNumber;
                    e.CalledNumber = faxReceive.CalledNumber;
                    e.RoutingInfo = faxReceive.RoutingInfo;
                    e.ReferredId = faxReceive.ReferredId;
                    // Starts at 0 so the value is defined when AutoScan is off or the scan fails.
                    e.ScanResults = 0;

                    ReceiveEventManaged(e);
                }
            }
            catch (Exception e)
            {
                _log.Error(string.Format("[{0}] exception in ReceiveEvent: {1}", channel, e.Message));
            }
        }

        /// <summary>
        /// Returns true when there is no subscriber or the subscriber finishes, and false only when
        /// the subscriber throws.
        /// </summary>
        private bool ReceiveEventManaged(FaxReceiveEventArgs e)
        {
            if (FaxReceiveEvent == null)
            {
                return true;
            }
            
            if (_adjustRes)
            {
                try
                {
                    if (ImageConverter.IsLowRes(e.ReceiveFile))
                    {
                        _log.Debug("auto-adjust low resolution fax");

                        // The converted image goes to a sibling temp file such as fax1.tif.$$$, so
                        // the received file stays intact if conversion fails.
                        string destFile = e.ReceiveFile + ".$$$";

                        // The original is overwritten only when the conversion reports a positive
                        // result; otherwise the received file is left as it was.
                        if (FaxDocumentServer.ConvertImageFile(e.ReceiveFile, destFile) > 0)
                        {
                            try
                            {
                                File.Copy(destFile, e.ReceiveFile, true);
                            }
                            catch (Exception ex)
                            {
                                _log.Error("Error copying to target file: " + ex.Message);
                            }
                        }

                        try
                        {
                            // The temp file is deleted whether or not the copy succeeded;
                            // File.Delete does not throw when the file does not exist.
                            File.Delete(destFile);   
                        }
                        catch (Exception ex)
                        {
                            _log.Error("error deleting temp file: " + ex.Message);
                        }
                    }
                }
                catch (Exception cx)
                {
                    _log.Error("error converting image: " + cx.Message);
                }
            }


            if (_autoScan)
            {
                try
                {
                    FaxImageScan fis = new FaxImageScan();
                    // The scan output sits beside the image with an .xml extension, so in\fax1.tif
                    // gives in\fax1.xml.
                    e.ScanResultsFile = Path.ChangeExtension(e.ReceiveFile, ".xml");

                    e.ScanResults = fis.Analyze(e.ReceiveFile, e.ScanResultsFile);
                    _log.Debug(string.Format("[{0}] results scanned to {1}", e.ScanResults, e.ScanResultsFile));
                }
                catch
                {
                    // On failure ScanResults keeps its earlier value and ScanResultsFile still
                    // names the XML path.
                    _log.Error("error scanning received image: " + e.ReceiveFile);
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(e.RemoteId))
                {
                    // The ASCII round trip replaces each non-ASCII character with '?', so handlers
                    // only ever see ASCII remote IDs.
                    e.RemoteId = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(e.RemoteId));
                }
                
                FaxReceiveEvent.Invoke(e);

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("[{0}] exception in ReceiveEvent: {1}", e.Channel, ex.Message));
            }

            return false;
        }
        
        /// <summary>
        /// Maps the driver's level strings to log4net calls; matching is exact and case-sensitive,
        /// so a level such as "info" or "TRACE" is silently dropped.
        /// </summary>
        private void LogMessage(string level, string msg)
        {
            try
            {
                switch(level)
                {
                    case "FATAL":
                        _log.Fatal(msg);
                        break;

                    case "ERROR":
                        _log.Error(msg);
                        break;

                    case "WARN":
                        _log.Warn(msg);
                        break;

                    case "INFO":
                        _log.Info(msg);
                        break;

                    case "DEBUG":
                        _log.Debug(msg);
                        break;
                }
            }
            catch (Exception e)
            {
                _log.Error(string.Format("exception encountered in LogMessage: {0}", e.Message));
            }
        }

        /// <summary>
        /// Returns false when there are no channels, for example before the first Start; otherwise
        /// it calls Update on each channel in list order.
        /// </summary>
        public bool Update()
        {
            if (FaxChannels.Count == 0)
            {
                return false;
            }
            
            foreach(FaxChannel fc in FaxChannels)
            {
                fc.Update();
            }

            return true;
        }

        /// <summary>
        /// Same guard as Update; calls Commit on each channel in list order.
        /// </summary>
        public bool Commit()
        {
            if (FaxChannels.Count == 0)
            {
                return false;
            }
            
            foreach(FaxChannel fc in FaxChannels)
            {
                fc.Commit();
            }

            return true;
        }

        /// <summary>
        /// Invalid input is reported through faxJob.FaxResult as well as the return value, because
        /// the job is passed by ref.
        /// </summary>
        public FaxResult SendFax(ref FaxJob faxJob, int channel, bool wait)
        {
            // send channel are always 0-based; 
            // if the number is negative the driver 
            // will assign an available channel
            
            if (faxJob.DialNumber == null ||
                faxJob.DialNumber.Length == 0)
            {
                return faxJob.FaxResult = FaxResult.NoDialNumber;
            }

            // An empty path or a file that does not exist both give InvalidSendFile before any
            // conversion or driver call.
            if (faxJob.SendFile == null || 
                faxJob.SendFile.Length == 0 || 
                !File.Exists(faxJob.SendFile))
            {
                return faxJob.FaxResult = FaxResult.InvalidSendFile;
            }

            try
            {
                //convert to single strip

                if (ImageConverter.IsMultiStrip(faxJob.SendFile))
                {
                    // Unlike the receive path, the temp name has no dot: report.tif becomes
                    // report.tif$$$.
                    string tmpFile = faxJob.SendFile + "$$$";

                    if (ImageConverter.ConvertToSingleStrip(faxJob.SendFile, tmpFile))
                    {
                        // The caller's send file is replaced in place by the single-strip version.
                        File.Copy(tmpFile, faxJob.SendFile, true);
                    }

                    File.Delete(tmpFile);
                }
            }
            catch (Exception e)
            {
                // A failed conversion is only logged, and the send goes on with the file as it is.
                _log.Error("convert image failed: " + e.Message);
            }
            
            if(_faxDriver.IsNativeDriver)
            {
                // marshal faxjob to an unmanaged pointer
                int faxJobSize = Marshal.SizeOf(faxJob);
                // This block is handed to the driver; SendEvent later releases the pointer it
                // receives with DestroyStructure and FreeHGlobal.
                IntPtr faxJobPtr = Marshal.AllocHGlobal(faxJobSize);
                Marshal.StructureToPtr(faxJob, faxJobPtr, false);

                // The wait flag is passed as 1 or 0, and the driver's integer result is cast
                // straight to FaxResult.
                return (FaxResult)_faxDriver.SendFax(channel, faxJobPtr, (wait == true) ? 1 : 0);
            }
            else
            {
                // managed object returns the same method passed
                return _faxDriver.SendFax(channel, ref faxJob, wait);
            }
        }

        public FaxResult SendFax(ref FaxJob faxJob, bool wait)
        {
            // Passes -1 so the driver picks the channel.
            return SendFax(ref faxJob, -1, wait);
        }

        public FaxResult CancelFax(int channel)
        {
            // The driver's integer result is cast to FaxResult unchecked, and this runs even when
            // the server is not started.
            return (FaxResult)_faxDriver.CancelFax(channel);
        }
        #endregion

        private SendCallback _sendCb;
        private ReceiveCallback _receiveCb;
        private ValidateCallback _validateCb;
        private LogCallback _logCb;

        /// <summary>
        /// Created once in the constructor and reused by every later Start and Stop.
        /// </summary>
        private FaxDriver _faxDriver;
        /// <summary>
        /// Guards Start, Stop, Suspend and Resume; it is set only when Start finishes and cleared
        /// by Stop.
        /// </summary>
        private bool _started = false;
    }
}
