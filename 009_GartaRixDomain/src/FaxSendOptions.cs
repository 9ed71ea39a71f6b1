using System;

namespace GartaRix.Domain
{
    /// <summary>
    /// GartaRix Send Options
    /// </summary>
    [Flags]
    public enum FaxSendOptions
    {
        /// <summary>
        /// Do not use the GartaRix fax header.
        /// </summary>
        NoFaxHeader = 1 << 0,
        /// <summary>
        /// Fax document is native data.
        /// </summary>
        NativeDocument = 1 << 1,
        /// <summary>
        /// Encrypted streaming using GartaRix RSA/AES secure protocol.
        /// </summary>
        Encrypted = 1 << 2,
        /// <summary>
        /// Send in color.
        /// </summary>
        Color = 1 << 3,
        /// <summary>
        /// Always the document using the new capture align process.
        /// </summary>
        CaptureDocument = 1 << 4,
        /// <summary>
        /// Senx federated route.
        /// </summary>
        Federation = 32768
    }
}
