/*
 * Login message PushListener sends when no API key is set; User and Password are null if no
 * credentials were given.
 */
namespace GartaRix.Client.PushNotifications.Protocol.Client
{
    internal class UserAuthenticateMessage : BaseAuthenticateMessage
    {
        public UserAuthenticateMessage(string user, string password)
            : base(MessageTypes.AuthenticateUser)
        {
            User = user;
            Password = password;
        }

        public string User { get; set; }
        public string Password { get; set; }
    }
}
