/*
 * Serialized result holding a nullable file id, which may be absent.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract]
    public class FileCreateResult
    {
        [DataMember]
        public Guid? FileId { get; set; }
    }
}
