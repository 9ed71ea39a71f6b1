/*
 * Holds routing details for a fax destination. The owner, account, enabled switch, local id,
 * features value and connection time are serialized. The device id, format lists, name, encryption
 * settings and blocking switches are left out of the data contract.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    [DataContract]
    public class FaxRouteInfo
    {
        [DataMember]
        public int Owner { get; set; }
        [DataMember]
        public string Account { get; set; }
        [DataMember]
        public bool Enabled { get; set; }
        [DataMember]
        public string LocalId { get; set; }
        [DataMember]
        public int Features { get; set; }
        [DataMember]
        public DateTime ConnectedOn { get; set; }
        public int? DeviceId { get; set; }
        public string[] SupportedFormats { get; set; }
        public string[] Resolutions { get; set; }
        public string[] PageWidths { get; set; }
        public string Name { get; set; }
        public EncryptionParams Encryption { get; set; }
        public bool FocDatePast { get; set; }
        public bool DefaultBlockInbound { get; set; }
    }
}
