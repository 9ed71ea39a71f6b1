namespace GartaRix.Client.PushNotifications.Protocol.Server
{
    /// <summary>
    /// A message from the push server; "type" picks the class.
    /// </summary>
    internal abstract class ServerMessage
    {
        public MessageType Type { get; set; }
    }
}
