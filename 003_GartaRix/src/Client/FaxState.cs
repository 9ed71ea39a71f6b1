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
        Conversion
    }
}
