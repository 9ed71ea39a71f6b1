/*
 * One set of calls sits in front of two kinds of driver. Each method tests IsNativeDriver, which
 * is true when no GartaRixDriver was created, and then calls either the native module through
 * NativeMethods or the managed driver. For the managed driver, values are copied between the
 * WelsaRix.Common types and their GartaRix.Common counterparts, with enums cast by number, and the
 * caller's send, receive and status delegates are wrapped in converters. Some members reach only
 * one side whatever the type: ServicePath, SendEvent, ReceiveEvent and the four-argument Start
 * reach only the managed driver, and the Set*Callback methods only the native module.
 */
using System;
using System.Runtime.InteropServices;
using WelsaRix.Common;
using GartaRix.Services;

namespace WelsaRix.FaxServer
{
    /// <summary>
    /// The driver under a fax server. FaxDriverType.GartaRix hosts the managed cloud driver
    /// (GartaRixDriver); the other types are fax boards, reached through the native driver module
    /// NativeModule, which calls back through the Set*Callback delegates.
    /// </summary>
    public class FaxDriver
    {
        /// <summary>
        /// This is the library name DllImport loads; the runtime resolves it to WelsaRixDriver.dll,
        /// the same name DriverModuleName reports.
        /// </summary>
        private const string NativeModule = "WelsaRixDriver";

        private readonly FaxDriverType _driverType;
        /// <summary>
        /// Stays null for every type but GartaRix, and IsNativeDriver tests exactly that null.
        /// </summary>
        private readonly GartaRixDriver _managedDriver;
        /// <summary>
        /// Kept so that the getters return the caller's delegate; the managed driver holds a
        /// converting wrapper instead.
        /// </summary>
        private FaxSendEvent _sendEvent;
        private FaxReceiveEvent _receiveEvent;

        public FaxDriver(FaxDriverType driverType)
        {
            _driverType = driverType;
            if (driverType == FaxDriverType.GartaRix)
            {
                _managedDriver = new GartaRixDriver();
            }
        }

        public FaxDriverType FaxDriverType
        {
            get { return _driverType; }
        }

        public bool IsNativeDriver
        {
            get { return _managedDriver == null; }
        }

        public string DriverModuleName
        {
            get { return IsNativeDriver ? NativeModule + ".dll" : typeof(GartaRixDriver).Assembly.Location; }
        }

        public string ServicePath
        {
            // Reaches the managed driver directly. With a native type _managedDriver is null, so
            // this property, SendEvent, ReceiveEvent and the four-argument Start throw
            // NullReferenceException.
            get { return _managedDriver.ServicePath; }
            set { _managedDriver.ServicePath = value; }
        }

        /// <summary>
        /// Send handler of a managed driver; results come through as the driver reports them.
        /// </summary>
        public FaxSendEvent SendEvent
        {
            get { return _sendEvent; }
            set
            {
                _sendEvent = value;
                // A new lambda captures value and rebuilds the args for each send result.
                // FaxResult and Encoding are cast by number, so managed result 7 arrives as
                // NoAnswer. Setting null also clears the managed handler.
                _managedDriver.SendEvent = value == null ? null : new GartaRix.Common.FaxSendEvent(e => value(new FaxSendEventArgs
                {
                    Channel = e.Channel,
                    FaxResult = (FaxResult)e.FaxResult,
                    ConnectTime = e.ConnectTime,
                    ConnectSpeed = e.ConnectSpeed,
                    Encoding = (FaxEncoding)e.Encoding,
                    PagesDelivered = e.PagesDelivered,
                    RemoteId = e.RemoteId,
                    Tag = e.Tag
                }));
            }
        }

        public FaxReceiveEvent ReceiveEvent
        {
            get { return _receiveEvent; }
            set
            {
                _receiveEvent = value;
                // Wrapped the same way as SendEvent; the handler's bool answer goes back to the
                // managed driver as the wrapper's own result.
                _managedDriver.ReceiveEvent = value == null ? null : new GartaRix.Common.FaxReceiveEvent(e => value(new FaxReceiveEventArgs
                {
                    Channel = e.Channel,
                    FaxResult = (FaxResult)e.FaxResult,
                    PagesReceived = e.PagesReceived,
                    ConnectTime = e.ConnectTime,
                    ConnectSpeed = e.ConnectSpeed,
                    Encoding = (FaxEncoding)e.Encoding,
                    ReceiveFile = e.ReceiveFile,
                    RemoteId = e.RemoteId,
                    CallingNumber = e.CallingNumber,
                    CalledNumber = e.CalledNumber,
                    ReferredId = e.ReferredId,
                    ScanResults = e.ScanResults
                }));
            }
        }

        /// <summary>
        /// These four always call the native module, whatever the driver type, and the delegates
        /// are marshalled as function pointers.
        /// </summary>
        public void SetLogCallback(LogCallback callback) { NativeMethods.SetLogCallback(callback); }
        public void SetSendCallback(SendCallback callback) { NativeMethods.SetSendCallback(callback); }
        public void SetReceiveCallback(ReceiveCallback callback) { NativeMethods.SetReceiveCallback(callback); }
        public void SetValidateCallback(ValidateCallback callback) { NativeMethods.SetValidateCallback(callback); }

        /// <summary>
        /// Starts a native driver with its configuration and workspace folders; 1 when started.
        /// </summary>
        public int Start(string configPath, string servicePath)
        {
            // configPath and servicePath are marshalled as ANSI strings, the DllImport default.
            return NativeMethods.Start(configPath, servicePath);
        }

        /// <summary>
        /// Starts the managed driver against its service; 1 when started.
        /// </summary>
        public int Start(string serviceAddress, string account, string user, string password)
        {
            return _managedDriver.Start(serviceAddress, account, user, password);
        }

        public int Stop()
        {
            // The result is whatever the selected driver returns; no value is translated.
            return IsNativeDriver ? NativeMethods.Stop() : _managedDriver.Stop();
        }

        /// <summary>
        /// Holds a native driver's calls; the cloud driver has nothing to hold.
        /// </summary>
        public void Suspend()
        {
            // The int that the native Suspend and Resume return is dropped here.
            if (IsNativeDriver) NativeMethods.Suspend();
        }

        public void Resume()
        {
            if (IsNativeDriver) NativeMethods.Resume();
        }

        public int SendFax(int channel, IntPtr faxJob, int wait)
        {
            // faxJob must point to unmanaged memory holding a FaxJob laid out as declared. The
            // driver later hands that pointer to the send callback, and wait goes over as a plain
            // int.
            return NativeMethods.SendFax(channel, faxJob, wait);
        }

        /// <summary>
        /// Sends through the managed driver; with wait the job comes back with its results.
        /// </summary>
        public FaxResult SendFax(int channel, ref FaxJob faxJob, bool wait)
        {
            // Only these six fields cross to the managed job, and LocalCallerId becomes CallerId.
            GartaRix.Common.FaxJob job = new GartaRix.Common.FaxJob
            {
                DialNumber = faxJob.DialNumber,
                SendFile = faxJob.SendFile,
                TotalPages = faxJob.TotalPages,
                LocalId = faxJob.LocalId,
                CallerId = faxJob.LocalCallerId,
                Tag = faxJob.Tag
            };
            // job goes by ref so that the driver can fill in its results; they are then copied
            // back field by field into the caller's FaxJob.
            GartaRix.Client.FaxResult result = _managedDriver.SendFax(channel, ref job, wait);
            // Cast by number, so a managed Fail (1) lands as FaxResult.Fail.
            faxJob.FaxResult = (FaxResult)job.FaxResult;
            faxJob.ConnectTime = job.ConnectTime;
            faxJob.ConnectSpeed = job.ConnectSpeed;
            faxJob.PagesDelivered = job.PagesDelivered;
            faxJob.RemoteId = job.RemoteId;
            // A job the driver took and is still processing was submitted; its end comes through
            // the send event.
            return result == GartaRix.Client.FaxResult.Processing ? FaxResult.Success : (FaxResult)result;
        }

        public int CancelFax(int channel)
        {
            return IsNativeDriver ? NativeMethods.CancelFax(channel) : _managedDriver.CancelFax(channel);
        }

        public int GetChannelCount()
        {
            // For the managed driver, the counts come from its properties rather than from calls.
            return IsNativeDriver ? NativeMethods.GetChannelCount() : _managedDriver.Channels;
        }

        public int GetModuleCount()
        {
            return IsNativeDriver ? NativeMethods.GetModuleCount() : _managedDriver.Modules;
        }

        public int GetActiveChannelCount()
        {
            return IsNativeDriver ? NativeMethods.GetActiveChannelCount() : _managedDriver.ActiveChannels;
        }

        public int GetDriverUtilization()
        {
            return IsNativeDriver ? NativeMethods.GetDriverUtilization() : _managedDriver.Utilization;
        }

        /// <summary>
        /// Windows services the driver needs, comma separated, or null.
        /// </summary>
        public string GetServiceDependencies()
        {
            // PtrToStringAnsi copies the native string into a managed one and gives null for a
            // zero pointer.
            return IsNativeDriver ? Marshal.PtrToStringAnsi(NativeMethods.GetServiceDependencies()) : _managedDriver.ServiceDependencies;
        }

        public int GetModuleInfo(int module, ref ModuleInfo info)
        {
            if (IsNativeDriver)
            {
                return NativeMethods.GetModuleInfo(module, ref info);
            }
            // A new managed struct is filled, and only Channels is copied back into info.
            GartaRix.Common.ModuleInfo managed = new GartaRix.Common.ModuleInfo();
            int result = _managedDriver.GetModuleInfo(module, ref managed);
            info.Channels = managed.Channels;
            return result;
        }

        public int GetChannelInfo(int channel, ref ChannelInfo info)
        {
            if (IsNativeDriver)
            {
                return NativeMethods.GetChannelInfo(channel, ref info);
            }
            GartaRix.Common.ChannelInfo managed = new GartaRix.Common.ChannelInfo();
            int result = _managedDriver.GetChannelInfo(channel, ref managed);
            // On a zero result, info is left as passed. On success, only ReceiveEnabled is
            // overwritten, so Enabled, SendEnabled and the rest keep the values FaxChannel already
            // held.
            if (result != 0)
            {
                info.ReceiveEnabled = managed.ReceiveEnabled;
            }
            return result;
        }

        /// <summary>
        /// Commits a channel's settings; the managed driver takes whether the channel receives.
        /// </summary>
        public int SetChannelInfo(int channel, ChannelInfo info, StatusCallback statusCallback)
        {
            if (IsNativeDriver)
            {
                return NativeMethods.SetChannelInfo(channel, ref info, statusCallback);
            }
            // Folds Enabled into the one value the managed driver takes. Enabled 1 with
            // ReceiveEnabled 1 gives 1; Enabled 0 gives 0 whatever ReceiveEnabled says.
            GartaRix.Common.ChannelInfo managed = new GartaRix.Common.ChannelInfo
            {
                ReceiveEnabled = info.Enabled != 0 ? info.ReceiveEnabled : 0
            };
            // Each managed status report is converted on every call, with State cast by number and
            // Tag made a string, then passed to FaxChannel's callback.
            return _managedDriver.SetChannelInfo(channel, managed, new GartaRix.Common.StatusCallback(s => statusCallback(new ChannelStatusInfo
            {
                State = (ChannelState)s.State,
                CurrentPage = s.CurrentPage,
                ConnectTime = s.ConnectTime,
                ConnectSpeed = s.ConnectSpeed,
                RemoteId = s.RemoteId,
                Tag = s.Tag == null ? null : s.Tag.ToString()
            })));
        }

        public override string ToString()
        {
            // The enum name, for example GartaRix or FaxBack.
            return _driverType.ToString();
        }

        /// <summary>
        /// Each import binds to the exported function of the same name in NativeModule. The module
        /// is loaded on the first call, so a managed driver never loads it unless one of these is
        /// reached.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport(NativeModule)] public static extern int Start(string configPath, string servicePath);
            [DllImport(NativeModule)] public static extern int Stop();
            [DllImport(NativeModule)] public static extern int Suspend();
            [DllImport(NativeModule)] public static extern int Resume();
            [DllImport(NativeModule)] public static extern int SendFax(int channel, IntPtr faxJob, int wait);
            [DllImport(NativeModule)] public static extern int CancelFax(int channel);
            [DllImport(NativeModule)] public static extern int GetChannelCount();
            [DllImport(NativeModule)] public static extern int GetModuleCount();
            [DllImport(NativeModule)] public static extern int GetActiveChannelCount();
            [DllImport(NativeModule)] public static extern int GetDriverUtilization();
            [DllImport(NativeModule)] public static extern IntPtr GetServiceDependencies();
            [DllImport(NativeModule)] public static extern int GetModuleInfo(int module, ref ModuleInfo info);
            [DllImport(NativeModule)] public static extern int GetChannelInfo(int channel, ref ChannelInfo info);
            [DllImport(NativeModule)] public static extern int SetChannelInfo(int channel, ref ChannelInfo info, StatusCallback statusCallback);
            [DllImport(NativeModule)] public static extern void SetLogCallback(LogCallback callback);
            [DllImport(NativeModule)] public static extern void SetSendCallback(SendCallback callback);
            [DllImport(NativeModule)] public static extern void SetReceiveCallback(ReceiveCallback callback);
            [DllImport(NativeModule)] public static extern void SetValidateCallback(ValidateCallback callback);
        }
    }
}
