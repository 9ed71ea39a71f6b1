using System;

namespace GartaRix.Client.PushNotifications
{
    /// <summary>
    /// A failure on the push channel.
    /// </summary>
    public class PushClientException : Exception
    {
        public PushClientException(string message)
            : base(message)
        {
        }

        public PushClientException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
