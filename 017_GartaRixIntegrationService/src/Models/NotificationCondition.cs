namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// NotificationCondition defines the condition on which notification should take place.
    /// </summary>
    public enum NotificationCondition : int
    {
        /// <summary>
        /// Always is 0, so an unset condition sends every time.
        /// </summary>
        Always,      // Send always
        Success,     // Send only on success
        Error        // Send only on error
    }
}
