/*
 * Reports the progress of a fax as a data contract, combining a result code, the channel state,
 * page and connection counts, a tag and an optional completion time.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class FaxStatus
    {
        /// <summary>
        /// JobId is nullable, so a status can be serialized without a job id.
        /// </summary>
        [DataMember()]
        public Guid? JobId { get; set; }

        [DataMember()]
        public GartaRixResult FaxResult { get; set; }

        /// <summary>
        /// State uses GartaRixChannelState, while FaxResult uses GartaRixResult.
        /// </summary>
        [DataMember()]
        public GartaRixChannelState State { get; set; }

        [DataMember()]
        public int PagesDelivered { get; set; }

        [DataMember()]
        public int ConnectTime { get; set; }

        [DataMember()]
        public int ConnectSpeed { get; set; }
        
        [DataMember()]
        public string RemoteId { get; set; }

        [DataMember()]
        public string Tag { get; set; }
        
        [DataMember()]
        public DateTime? CompletedOn { get; set; }
    }
}
