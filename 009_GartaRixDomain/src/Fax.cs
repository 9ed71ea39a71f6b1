/*
 * Defines the account, device and number records that are exchanged for fax service, plus small
 * payloads for device logs, registration, updates and event switches. Most of these types are data
 * contracts, so only members marked as data members are serialized. FaxAccount also keeps unmarked
 * properties, such as credentials and routing defaults, that stay out of that contract.
 * FaxAccount.IsDevice is derived from DeviceId.
 */
using System;
using System.Runtime.Serialization;
using GartaRix.Core;

namespace GartaRix.Domain
{
    [DataContract]
    public class FaxAccount
    {
        [DataMember]
        public string Account { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int AccountId { get; set; }
        [DataMember]
        public int Ports { get; set; }
        [DataMember]
        public bool Enabled { get; set; }
        [DataMember]
        public string[] Features { get; set; }
        [DataMember]
        public string[] AcceptedFormats { get; set; }
        [DataMember]
        public int Numbers { get; set; }
        [DataMember]
        public int Devices { get; set; }
        [DataMember]
        public int Country { get; set; }
        [DataMember]
        public string TimeZone { get; set; }
        [DataMember]
        public Licenses[] Licenses { get; set; }
        [DataMember]
        public DateTime? CreatedOn { get; set; }
        /// <summary>
        /// The properties from here down have no DataMember attribute, so the data contract
        /// serializer skips them and they come back with default values after a round trip.
        /// FeaturesMask is an int kept beside the serialized Features string array.
        /// </summary>
        public int FeaturesMask { get; set; }
        public string SupportedFormats { get; set; }
        public DateTime LastConnected { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string DefaultCSID { get; set; }
        public int? TimeZoneId { get; set; }
        public string Device { get; set; }
        public int? DeviceId { get; set; }
        public int? Action { get; set; }
        public string DefaultRoute { get; set; }
        public string CallerId { get; set; }
        public string AllowedIPs { get; set; }
        public bool DefaultBlockInbound { get; set; }
        public bool DefaultBlockOutbound { get; set; }

        /// <summary>
        /// True only when DeviceId is set and positive. For example, DeviceId = 5 gives true, while
        /// null, 0 or -1 give false.
        /// </summary>
        public bool IsDevice => DeviceId.HasValue && DeviceId.Value > 0;
    }

    /// <summary>
    /// A device record in which every member is serialized. CreatedOn and RegisteredOn are
    /// nullable, so either can be absent.
    /// </summary>
    [DataContract]
    public class FaxDevice
    {
        [DataMember]
        public int DeviceId { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public bool Enabled { get; set; }
        [DataMember]
        public bool SendEnable { get; set; }
        [DataMember]
        public bool ReceiveEnable { get; set; }
        [DataMember]
        public int Reporting { get; set; }
        [DataMember]
        public int SkipLines { get; set; }
        [DataMember]
        public string LocalId { get; set; }
        [DataMember]
        public string CallerId { get; set; }
        [DataMember]
        public string PrinterIp { get; set; }
        [DataMember]
        public int DeviceType { get; set; }
        [DataMember]
        public int DeviceGroup { get; set; }
        [DataMember]
        public int DeviceFlags { get; set; }
        [DataMember]
        public DateTime? CreatedOn { get; set; }
        [DataMember]
        public DateTime? RegisteredOn { get; set; }
        [DataMember]
        public string TimeZone { get; set; }
    }

    /// <summary>
    /// A plain holder for two log texts, a fax log and a modem log, with no data contract
    /// attribute.
    /// </summary>
    public class FaxDeviceLogParams
    {
        public String FaxLog { get; set; }
        public String ModemLog { get; set; }
    }

    /// <summary>
    /// Both the device token and the signature are serialized.
    /// </summary>
    [DataContract]
    public class FaxDeviceRegistration
    {
        [DataMember]
        public string DeviceToken { get; set; }
        [DataMember]
        public string Signature { get; set; }
    }

    /// <summary>
    /// Update is a yes/no switch sent together with version, firmware and signature strings.
    /// </summary>
    [DataContract]
    public class FaxDeviceUpdate
    {
        [DataMember]
        public bool Update { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string Firmware { get; set; }
        [DataMember]
        public string Signature { get; set; }
    }

    /// <summary>
    /// Three independent switches, each false unless set.
    /// </summary>
    [DataContract]
    public class FaxEvents
    {
        [DataMember]
        public bool FaxReceived { get; set; }
        [DataMember]
        public bool FaxCompleted { get; set; }
        [DataMember]
        public bool FaxStatus { get; set; }
    }

    /// <summary>
    /// A fax number with its enabled switch and a nullable creation time.
    /// </summary>
    [DataContract]
    public class FaxNumber
    {
        [DataMember]
        public string Number { get; set; }
        [DataMember]
        public bool Enabled { get; set; }
        [DataMember]
        public DateTime? CreatedOn { get; set; }
    }
}
