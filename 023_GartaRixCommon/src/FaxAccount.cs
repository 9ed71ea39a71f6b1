/*
 * Describes a fax account as a data contract in which every property is a DataMember.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class FaxAccount
    {
        [DataMember()]
        public string Account { get; set; }
        [DataMember()]
        public string Name { get; set; }

        [DataMember()]
        public int AccountId { get; set; }

        [DataMember()]
        public int Ports { get; set; }

        [DataMember()]
        public bool Enabled { get; set; }

        /// <summary>
        /// Features is a string array, so each feature travels as its own entry.
        /// </summary>
        [DataMember()]
        public string[] Features { get; set; }

        [DataMember()]
        public int Numbers { get; set; }

        /// <summary>
        /// CreatedOn is nullable, so an unset date serializes as null instead of the DateTime
        /// default.
        /// </summary>
        [DataMember()]
        public DateTime? CreatedOn { get; set; }
    }
}
