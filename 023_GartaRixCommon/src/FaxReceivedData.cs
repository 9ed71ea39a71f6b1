/*
 * Records one received fax as a row of job id, times, numbers, page count and cost, with each
 * property marked DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    public class FaxReceivedData
    {
        [DataMember]
        public Guid JobId { get; set; }
        [DataMember]
        public DateTime ReceivedOn { get; set; }
        [DataMember]
        public DateTime DownloadOn { get; set; }
        [DataMember]
        public string CallingNumber { get; set; }
        [DataMember]
        public string CalledNumber { get; set; }
        [DataMember]
        public int PagesReceived { get; set; }
        [DataMember]
        public string Onnet { get; set; }
        /// <summary>
        /// Cost is a decimal, so monetary amounts keep exact fractional digits instead of binary
        /// floating-point error.
        /// </summary>
        [DataMember]
        public decimal Cost { get; set; }
    }
}
