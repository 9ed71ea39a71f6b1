/*
 * Serialized description of a service endpoint: region, URL, type and version, all data members.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract]
    public class ServiceInfo
    {
        [DataMember]
        public string Region { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string Version { get; set; }
    }
}
