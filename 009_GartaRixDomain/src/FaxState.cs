namespace GartaRix.Domain
{
    /// <summary>
    /// Numerically equal to GartaRixChannelState member for member, so a cast between them keeps
    /// the meaning.
    /// </summary>
    [System.Obsolete("Use GartaRix.Domain.GartaRixChannelState")]
    public enum FaxState
    {
        /// <summary>
        /// Idle state.
        /// </summary>
        Idle,
        /// <summary>
        /// Initializing state.
        /// </summary>
        Initializing,
        /// <summary>
        /// Dialing state.
        /// </summary>
        Dialing,
        /// <summary>
        /// Answering state.
        /// </summary>
        Answering,
        /// <summary>
        /// Negotiating state.
        /// </summary>
        Negotiating,
        /// <summary>
        /// Sending state.
        /// </summary>
        Sending,
        /// <summary>
        /// Receiving state.
        /// </summary>
        Receiving,
        /// <summary>
        /// Cancelling state.
        /// </summary>
        Cancelling,
        /// <summary>
        /// Disconnecting state.
        /// </summary>
        Disconnecting,
        /// <summary>
        /// Conversion state.
        /// </summary>
        Conversion
    }
}
