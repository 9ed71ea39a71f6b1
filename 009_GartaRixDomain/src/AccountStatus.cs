/*
 * Carries an account's summary for data-contract serialization. Every property is a data member,
 * so all of them are written and read, including the nested license array and the creation time.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract]
    public class AccountStatus
    {
        [DataMember]
        public string Account { get; set; }
        [DataMember]
        public int AccountId { get; set; }
        [DataMember]
        public int Ports { get; set; }
        [DataMember]
        public string TimeZone { get; set; }
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string Features { get; set; }
        [DataMember]
        public int Numbers { get; set; }
        [DataMember]
        public int Devices { get; set; }
        /// <summary>
        /// Each entry pairs a license name with the holder of its count. The array is null unless
        /// it is set.
        /// </summary>
        [DataMember]
        public Licenses[] Licenses { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
    }
}
