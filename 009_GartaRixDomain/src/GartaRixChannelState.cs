namespace GartaRix.Domain
{
    /// <summary>
    /// Values are implicit from 0 and match FaxState member for member, so the two enums line up by
    /// number.
    /// </summary>
    public enum GartaRixChannelState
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
        Conversion,
    }
}
