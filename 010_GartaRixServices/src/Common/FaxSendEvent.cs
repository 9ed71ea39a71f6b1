namespace GartaRix.Common
{
    /// <summary>
    /// Raised by a driver when a send job has finished on a channel.
    /// </summary>
    public delegate void FaxSendEvent(FaxSendEventArgs e);

    /// <summary>
    /// Raised by a driver with a received fax; true when the receiver has taken it, so the driver
    /// may mark it received.
    /// </summary>
    public delegate bool FaxReceiveEvent(FaxReceiveEventArgs e);

    /// <summary>
    /// Called by a driver when the state of a channel changes.
    /// </summary>
    public delegate void StatusCallback(ChannelStatusInfo status);
}
