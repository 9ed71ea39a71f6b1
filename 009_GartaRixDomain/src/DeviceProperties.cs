namespace GartaRix.Domain
{
    /// <summary>
    /// Push notification and web hook settings for a device.
    /// </summary>
    public class DeviceProperties
    {
        // Push Notification Channel ID
        public string Channel { get; set; }
        // Push Notification Device ID
        public string ChannelId { get; set; }
        // Push Notification Channel Team ID
        public string TeamId { get; set; }
        // Push Notification Device Token
        public string DeviceToken { get; set; }
        // Web Hook URL for information
        public string WebHook { get; set; }
    }
}
