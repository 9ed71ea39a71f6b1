namespace GartaRix.Client.PushNotifications.Protocol
{
    /// <summary>
    /// A message from the client to the push server.
    /// </summary>
    internal abstract class ClientMessage
    {
        protected ClientMessage(MessageType messageType)
        {
            Type = messageType;
        }

        public MessageType Type { get; set; }
    }
}
