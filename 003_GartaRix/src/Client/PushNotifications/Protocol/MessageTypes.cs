/*
 * Shared type names for the push protocol: the two login requests, the login reply and pushed
 * data. A type read from JSON equals one of these only on an exact ordinal match.
 */
namespace GartaRix.Client.PushNotifications.Protocol
{
    /// <summary>
    /// The message types of the push channel.
    /// </summary>
    internal static class MessageTypes
    {
        public static readonly MessageType AuthenticateApiKey = new MessageType("authenticateApiKey");
        public static readonly MessageType AuthenticateUser = new MessageType("authenticateUser");
        public static readonly MessageType AuthenticateResponse = new MessageType("authenticateResponse");
        public static readonly MessageType Data = new MessageType("data");
    }
}
