namespace GartaRix.Common
{
    /// <summary>
    /// Settings of a driver channel: its local id, the routing digits it collects and whether it
    /// receives (non-zero).
    /// </summary>
    public struct ChannelInfo
    {
        public string LocalId;
        public int ToneDetectDigits;
        public int ReceiveEnabled;
    }

    /// <summary>
    /// A driver module (board) and the number of channels it holds.
    /// </summary>
    public struct ModuleInfo
    {
        public int Module;
        public int Channels;
    }

    /// <summary>
    /// State of a channel as passed to its StatusCallback; State is a ChannelState.
    /// </summary>
    public class ChannelStatusInfo
    {
        public int State { get; set; }
        public int CurrentPage { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public int Encoding { get; set; }
        public string RemoteId { get; set; }
        public object Tag { get; set; }
    }
}
