/*
 * Describes a route for data-contract serialization: its target, type, accepted formats,
 * resolutions, page widths, encryption settings, name and a list of endpoints. RouteEndpoint pairs
 * an endpoint string with its type and is not itself a data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract]
    public class RouteInfo
    {
        [DataMember]
        public string Route { get; set; }
        [DataMember]
        public RouteType RouteType { get; set; }
        [DataMember]
        public string[] AcceptedFormats { get; set; }
        [DataMember]
        public string[] Resolutions { get; set; }
        [DataMember]
        public string[] PageWidths { get; set; }
        [DataMember]
        public EncryptionParams Encryption { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public List<RouteEndpoint> Endpoints { get; set; }
    }

    public class RouteEndpoint
    {
        public string Type { get; set; }
        public string Endpoint { get; set; }
    }
}
