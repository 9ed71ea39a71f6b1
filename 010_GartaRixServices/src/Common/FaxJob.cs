using System;
using GartaRix.Client;

namespace GartaRix.Common
{
    /// <summary>
    /// A send job handed to a driver; the driver fills in the results when it waits for the end.
    /// </summary>
    public class FaxJob
    {
        public string DialNumber { get; set; }
        public string SendFile { get; set; }
        public int TotalPages { get; set; }
        public string LocalId { get; set; }
        public string CallerId { get; set; }
        public object Tag { get; set; }
        public FaxResult FaxResult { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public int PagesDelivered { get; set; }
        public string RemoteId { get; set; }
        public DateTime CompletedOn { get; set; }
    }
}
