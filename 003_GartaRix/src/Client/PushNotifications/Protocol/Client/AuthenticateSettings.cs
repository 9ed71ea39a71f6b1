namespace GartaRix.Client.PushNotifications.Protocol.Client
{
    internal class AuthenticateSettings
    {
        /// <summary>
        /// Asks the server to put a 4-byte length before each reply.
        /// </summary>
        public bool AddResponseLength { get; set; }
    }
}
