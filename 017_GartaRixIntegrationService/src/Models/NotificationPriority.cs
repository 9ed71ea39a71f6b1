namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// NotificationPriority specifies the notification priority for this transmission
    /// </summary>
    public enum NotificationPriority : int
    {
        Highest,      // The email is marked as "Highest" priority.
        High,         // The email is marked as "High" priority.
        Normal,       // The email is marked as "Normal" priority.
        Low,          // The email is marked as "Low" priority.
        Lowest,       // The email is marked as "Lowest" priority.
        /// <summary>
        /// Default is another name for Normal; both are 2. Highest is 0, so lower numbers mean
        /// higher priority.
        /// </summary>
        Default = 2   // Set to "Normal".
    }
}
