/*
 * Carries one account's summary as a data contract, and all seven properties are DataMembers, so
 * each one is serialized.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class AccountStatus
    {
        [DataMember()]
        public string Account { get; set; }
        [DataMember()]
        public int AccountId { get; set; }

        [DataMember()]
        public int Ports { get; set; }

        [DataMember()]
        public string Status { get; set; }

        /// <summary>
        /// Features is a single string here, unlike the string array in FaxAccount.
        /// </summary>
        [DataMember()]
        public string Features { get; set; }

        [DataMember()]
        public int Numbers { get; set; }

        /// <summary>
        /// CreatedOn is not nullable, so an unset value serializes as the DateTime default.
        /// </summary>
        [DataMember()]
        public DateTime CreatedOn { get; set; }
    }
}
