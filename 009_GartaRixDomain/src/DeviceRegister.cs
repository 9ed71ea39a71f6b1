namespace GartaRix.Domain
{
    /// <summary>
    /// Registration request sent by a device; every field is carried as text.
    /// </summary>
    public class DeviceRegister
    {
        // GUID for this device type and model
        public string Id { get; set; }
        // Description for this device
        public string Description { get; set; }
        // A unique ID for the device assigned by the Device.java process
        public string RequestId { get; set; }
        // Device Profile ID
        public string Profile { get; set; }
        // Device Signature
        public string Signature { get; set; }
        // Device properties
        public string Properties { get; set; }
    }
}
