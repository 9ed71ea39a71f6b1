/*
 * Serializable document metadata: its type, length, hash and name, all exchanged as data members.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract]
    public class DocumentParams
    {
        [DataMember]
		public string Type { get; set; }
        [DataMember]
        public int Length { get; set; }
        [DataMember]
        public string Hash { get; set; }
        [DataMember]
        public string Name { get; set; }
    }
}
