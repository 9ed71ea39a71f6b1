/*
 * Serialized counts of pending faxes and available channels.
 */
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract]
    public class PendingFaxResult
    {
        [DataMember]
        public int PendingFaxes { get; set; }
        [DataMember]
        public int AvailableChannels { get; set; }
    }
}
