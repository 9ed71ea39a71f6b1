using System;

namespace GartaRix.Client
{
    /// <summary>
    /// Carries the fax pushed as received (without its image).
    /// </summary>
    public class FaxReceiveEventArgs : EventArgs
    {
        public FaxReceive Receive { get; set; }
    }
}
