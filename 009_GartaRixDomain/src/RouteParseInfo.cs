/*
 * Holds the parts of a parsed route: origin, international dial prefix, destination, normalized
 * form and E.164 number. It carries DataMember markers but no DataContract attribute.
 */
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    public class RouteParseInfo
    {
        [DataMember]
        public string Route { get; set; }
        [DataMember]
        public string Origin { get; set; }
        [DataMember]
        public string InternationalDialPrefix { get; set; }
        [DataMember]
        public string Destination { get; set; }
        [DataMember]
        public string Normalized { get; set; }
        [DataMember]
        public string E164 { get; set; }
    }
}
