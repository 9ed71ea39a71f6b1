using GartaRix.Client;

namespace GartaRix.Common
{
    /// <summary>
    /// Outcome of a send job on a driver channel; Tag is the job's own tag.
    /// </summary>
    public class FaxSendEventArgs
    {
        public int Channel { get; set; }
        public FaxResult FaxResult { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public int PagesDelivered { get; set; }
        public string RemoteId { get; set; }
        public object Tag { get; set; }
        public FaxEncoding Encoding { get; set; }
    }
}
