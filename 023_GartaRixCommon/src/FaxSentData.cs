/*
 * Records one sent fax as a data contract row of job id, schedule and completion times, dial
 * number, pages delivered and cost.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract]
    public class FaxSentData
    {
        [DataMember]
        public Guid JobId { get; set; }
        /// <summary>
        /// Both times are non-nullable here, unlike the nullable ScheduledOn and DeliveredOn in
        /// FaxSendResult.
        /// </summary>
        [DataMember]
        public DateTime ScheduledOn { get; set; }
        [DataMember]
        public DateTime CompletedOn { get; set; }
        [DataMember]
        public string DialNumber { get; set; }
        [DataMember]
        public int PagesDelivered { get; set; }
        [DataMember]
        public string Onnet { get; set; }
        [DataMember]
        public decimal Cost { get; set; }
    }
}
