/*
 * Login message PushListener sends after the TLS handshake when the client holds an API key.
 */
namespace GartaRix.Client.PushNotifications.Protocol.Client
{
    internal class ApiKeyAuthenticateMessage : BaseAuthenticateMessage
    {
        public ApiKeyAuthenticateMessage(string apiKey)
            : base(MessageTypes.AuthenticateApiKey)
        {
            ApiKey = apiKey;
        }

        public string ApiKey { get; set; }
    }
}
