namespace GartaRix.Client
{
    /// <summary>
    /// Current phase of a fax call, starting at Idle.
    /// </summary>
    public enum FaxState
    {
        Idle,
        Initializing,
        Dialing,
        Answering,
        Negotiating,
        Sending,
        Receiving,
        Cancelling,
        Disconnecting,
        Conversion,
        Failed,
        Unknown,
        /// <summary>
        /// Other names that callers use for the states above; they share their values.
        /// </summary>
        None = Idle,
        Connect = Negotiating,
        TransmitPage = Sending,
        Convert = Conversion
    }
}
