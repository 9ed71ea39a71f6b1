using System;

namespace GartaRix.Client
{
    /// <summary>
    /// Carries an error of the push channel.
    /// </summary>
    public class FaxErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }
}
