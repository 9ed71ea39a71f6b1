using System;

namespace WelsaRix.Common
{
    // Callbacks a native driver module calls; the fax server keeps them referenced while the
    // driver runs.

    /// <summary>
    /// A send job ended; faxJob is a FaxJob block the receiver frees.
    /// </summary>
    public delegate void SendCallback(int channel, IntPtr faxJob);

    public delegate void ReceiveCallback(int channel, FaxReceive faxReceive);

    /// <summary>
    /// Returns the local id to answer with, an empty string to go on, or null to reject the call.
    /// </summary>
    public delegate string ValidateCallback(int channel, string route);

    public delegate void LogCallback(string level, string msg);

    public delegate void StatusCallback(ChannelStatusInfo status);
}
