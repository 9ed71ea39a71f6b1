using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    /// <summary>
    /// Outcome of an outgoing fax job; Result is a plain int rather than GartaRixResult, so callers
    /// cast it themselves.
    /// </summary>
    [DataContract()]
    public class FaxSendResult
    {
        [DataMember()]
        public Guid JobId { get; set; }
        [DataMember()]
        public int Result { get; set; }

        /// <summary>
        /// Not a DataMember, so ResultString is never serialized and arrives unset on the receiving
        /// side.
        /// </summary>
        public string ResultString { get; set; }
        
        [DataMember()]
        public string DialNumber { get; set; }

        [DataMember()]
        public int ConnectTime { get; set; }

        [DataMember()]
        public int ConnectSpeed { get; set; }

        [DataMember()]
        public string RemoteId { get; set; }

        [DataMember()]
        public int PagesDelivered { get; set; }

        [DataMember()]
        public string Tag { get; set; }

        [DataMember()]
        public DateTime? ScheduledOn { get; set; }

        [DataMember()]
        public DateTime? DeliveredOn { get; set; }


    }
}
