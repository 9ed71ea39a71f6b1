/*
 * Carries one outgoing fax request as a data contract, holding the job id, dial and caller
 * details, page count, priority, a tag and the image bytes.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class FaxSend
    {
        /// <summary>
        /// JobId is a Guid, the same type that FaxSendResult and FaxStatus carry for a job.
        /// </summary>
        [DataMember()]
        public Guid JobId { get; set; }
        [DataMember()]
        public string DialNumber { get; set; }

        [DataMember()]
        public string LocalId { get; set; }

        [DataMember()]
        public string CallerId { get; set; }

        [DataMember()]
        public int TotalPages { get; set; }

        [DataMember()]
        public int TimeZoneOffset { get; set; }

        [DataMember()]
        public int Priority { get; set; }

        [DataMember()]
        public string Tag { get; set; }

        /// <summary>
        /// The whole image goes inline with the request as a byte array.
        /// </summary>
        [DataMember()]
        public byte[] FaxImage { get; set; }

    }
}
