/*
 * Carries the outcome and content of one received fax as a data contract, including the result
 * code, connection details, the numbers involved and the image bytes.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class FaxReceive
    {
        [DataMember()]
        public Guid JobId { get; set; }

        [DataMember()]
        public GartaRixResult FaxResult { get; set; }

        /// <summary>
        /// ResultString, RedirectNumber and ReferredId have no DataMember attribute, so the data
        /// contract serializer leaves them out.
        /// </summary>
        public string ResultString { get; set; }

        [DataMember()]
        public int ConnectTime { get; set; }

        [DataMember()]
        public int ConnectSpeed { get; set; }

        [DataMember()]
        public int PagesReceived { get; set; }

        [DataMember()]
        public string RemoteId { get; set; }

        [DataMember()]
        public string CalledNumber { get; set; }

        [DataMember()]
        public string CallingNumber { get; set; }

        public string RedirectNumber { get; set; }

        public string ReferredId { get; set; }

        [DataMember()]
        public DateTime ReceivedOn { get; set; }

        /// <summary>
        /// The received image travels inline as a byte array in the same message.
        /// </summary>
        [DataMember()]
        public byte [] FaxImage { get; set; }

    }
}
