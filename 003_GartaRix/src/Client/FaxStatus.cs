/*
 * Job state returned by SendFax and GetFaxStatus and pushed through FaxStatusEvent. JobId and both
 * dates are nullable, so an absent value stays null instead of becoming an empty Guid or
 * DateTime.MinValue.
 */
using System;

namespace GartaRix.Client
{
    /// <summary>
    /// Progress or final state of an outgoing fax.
    /// </summary>
    public class FaxStatus
    {
        public Guid? JobId { get; set; }
        public FaxResult FaxResult { get; set; }
        public FaxState State { get; set; }
        public string DialNumber { get; set; }
        public int PagesDelivered { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public string RemoteId { get; set; }
        public string Tag { get; set; }
        public DateTime? CompletedOn { get; set; }
        public DateTime? DeliveredOn { get; set; }
    }
}
