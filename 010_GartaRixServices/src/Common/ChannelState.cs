namespace GartaRix.Common
{
    /// <summary>
    /// State of a driver channel. The order counts: from ChannelWaiting on the channel is in a
    /// call, and its current page is reported.
    /// </summary>
    public enum ChannelState
    {
        ChannelIdle,
        ChannelDialing,
        ChannelWaiting,
        ChannelListening
    }

    public enum FaxEncoding
    {
        Unknown
    }

    public enum ScanResult
    {
        Success
    }

    /// <summary>
    /// Whether a channel busy with a send may also take a received fax.
    /// </summary>
    public enum FaxReceiveMode
    {
        Disabled
    }
}
