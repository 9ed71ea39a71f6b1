/*
 * Two unread-count replies. UnreadFaxDeviceResult adds an Action value and is serialized under the
 * contract name UnreadFaxResult, which is also the plain class's name.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract(Name = "UnreadFaxResult")]
    public class UnreadFaxDeviceResult
    {
        [DataMember]
        public int UnreadFaxes { get; set; }
        [DataMember]
        public int Action { get; set; }
    }

    [DataContract]
    public class UnreadFaxResult
    {
        [DataMember]
        public int UnreadFaxes { get; set; }
    }
}
