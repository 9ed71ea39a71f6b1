using System;
using GartaRix.Client;

namespace GartaRix.Common
{
    /// <summary>
    /// A fax received on a driver channel; ReceiveFile is the TIFF the driver wrote.
    /// </summary>
    public class FaxReceiveEventArgs
    {
        public int Channel { get; set; }
        public FaxResult FaxResult { get; set; }
        public int PagesReceived { get; set; }
        public string RemoteId { get; set; }
        public string CallingNumber { get; set; }
        public string CalledNumber { get; set; }
        public int ConnectSpeed { get; set; }
        public int ConnectTime { get; set; }
        public FaxEncoding Encoding { get; set; }
        public string ReceiveFile { get; set; }
        public int ScanResults { get; set; }
        public DateTime ReceivedOn { get; set; }
        public string ReferredId { get; set; }
    }
}
