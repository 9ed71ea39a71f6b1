/*
 * Holds three on/off flags, one for each fax event kind, serialized as a data contract.
 */
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class FaxEvents
    {
        [DataMember()]
        public bool FaxReceived { get; set; }

        [DataMember()]
        public bool FaxCompleted { get; set; }

        [DataMember()]
        public bool FaxStatus { get; set; }
    }
}
