using System;

namespace GartaRix.Client
{
    /// <summary>
    /// Carries the status pushed for an outgoing fax.
    /// </summary>
    public class FaxStatusEventArgs : EventArgs
    {
        public FaxStatus Status { get; set; }
    }
}
