/*
 * Base for authentication client messages that passes the type on and starts each instance with
 * AddResponseLength set; callers may replace Settings.
 */
namespace GartaRix.Client.PushNotifications.Protocol.Client
{
    internal abstract class BaseAuthenticateMessage : ClientMessage
    {
        protected BaseAuthenticateMessage(MessageType messageType)
            : base(messageType)
        {
            Settings = new AuthenticateSettings
            {
                AddResponseLength = true
            };
        }

        public AuthenticateSettings Settings { get; set; }
    }
}
