using System.Runtime.InteropServices;

namespace WelsaRix.Common
{
    /// <summary>
    /// A send job; a class laid out for the native drivers, which get it as a pointer and hand it
    /// back, results filled in, to the send callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class FaxJob
    {
        public string DialNumber;
        public string SendFile;
        public string LocalId;
        public string LocalCallerId;
        public string HeaderString;
        public string Tag;
        public FaxResolution FaxResolution;
        public int TotalPages;
        public int StartPage;
        public FaxResult FaxResult;
        public int ExtendedResult;
        public int ConnectTime;
        public int ConnectSpeed;
        public int Encoding;
        public int PagesDelivered;
        public string RemoteId;
    }

    /// <summary>
    /// A received fax as a native driver passes it to the receive callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FaxReceive
    {
        public FaxResult FaxResult;
        public int PagesReceived;
        public int ConnectTime;
        public int ConnectSpeed;
        public FaxEncoding Encoding;
        public string ReceiveFile;
        public string RemoteId;
        public string CallingNumber;
        public string CalledNumber;
        public string RoutingInfo;
        public string ReferredId;
    }

    /// <summary>
    /// Settings of a channel as a driver takes them; the int flags are 0 or 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ChannelInfo
    {
        public int Enabled;
        public int SendEnabled;
        public int ReceiveEnabled;
        public GreetingTypes GreetingType;
        public FaxReceiveFormats FaxReceiveFormat;
        public int DialTimeout;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ModuleInfo
    {
        public int Channels;
    }

    /// <summary>
    /// State of a channel as a driver reports it to the channel's status callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ChannelStatusInfo
    {
        public ChannelState State;
        public int CurrentPage;
        public int ConnectTime;
        public int ConnectSpeed;
        public string RemoteId;
        public string Tag;
    }
}
