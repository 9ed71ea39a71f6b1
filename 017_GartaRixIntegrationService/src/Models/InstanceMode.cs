namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// InstanceMode defines whether a tag applies to a single session or to multiple sessions.
    /// </summary>
    public enum InstanceMode : int
    {
        /// <summary>
        /// Single is 0, so it is the default when no mode is set.
        /// </summary>
        Single,        // The tag is attached to a single session
        Multi          // The tag is attached to multiple sessions
    }
}
