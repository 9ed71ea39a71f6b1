namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// NotificationType defines the action to be taken on event.
    /// </summary>
    public enum NotificationType : int
    {
        /// <summary>
        /// File is 0, so a new Notification defaults to file output.
        /// </summary>
        File,         // Output to a file
        Email,        // Output to an email
        Print,        // Output to a printer
        Exec          // Execute a program
    }
}
