/*
 * Describes one fax number, with its enabled flag and an optional creation time, as a data
 * contract.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class FaxNumber
    {
        [DataMember()]
        public string Number { get; set; }
        
        [DataMember()]
        public bool Enabled { get; set; }

        [DataMember()]
        public DateTime? CreatedOn { get; set; }
    }
}
