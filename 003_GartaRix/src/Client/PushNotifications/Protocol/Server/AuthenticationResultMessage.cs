/*
 * Login reply; unless Success is set, PushListener fails the connection, quoting Message.
 */
namespace GartaRix.Client.PushNotifications.Protocol.Server
{
    internal class AuthenticationResultMessage : ServerMessage
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
