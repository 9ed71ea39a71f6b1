namespace GartaRix.Domain
{
    /// <summary>
    /// Bits 12 to 15 are unused; a new feature can take them without moving existing values. The
    /// enum has no Flags attribute, so ToString does not split combined values.
    /// </summary>
    public enum GartaRixFeatures
    {
        /// <summary>
        /// Resume
        /// </summary>
        FaxResume = 1 << 0,
        /// <summary>
        /// Archive
        /// </summary>
        FaxArchive = 1 << 1,
        /// <summary>
        /// No Redial Attempts
        /// </summary>
        NoRedialAttempts = 1 << 2,

        /// <summary>
        /// International Dialing
        /// </summary>
        InternationalDialing = 1 << 3,

        /// <summary>
        /// International Date Format (24 hour)
        /// </summary>
        InternationalDateFormat24 = 1 << 4,

        /// <summary>
        /// International Date Format (12 hour)
        /// </summary>
        InternationalDateFormat12 = 1 << 5,

        /// <summary>
        /// Inactive Call Rejection
        /// </summary>
        InactiveCallRejection = 1 << 6,

        /// <summary>
        /// Disable Blacklist
        /// </summary>
        DisableBlacklist = 1 << 7,

        /// <summary>
        /// Allow Custom Fax Headers
        /// </summary>
        CustomFaxHeader = 1 << 8,

        /// <summary>
        /// Enable Streaming Encryption
        /// </summary>
        StreamingEncryption = 1 << 9,

        /// <summary>
        /// Data Soverignty (TX/RX Country Redirection)
        /// </summary>
        EnableDataSovereignty = 1 << 10,

        /// <summary>
        /// Data Anonimization
        /// </summary>
        EnableAnonymizeData = 1 << 11,

        /// <summary>
        /// Debug Images
        /// </summary>
        DebugImages = 1 << 16,

        /// <summary>
        /// Account Functions
        /// </summary>
        AccountFunctions = 1 << 17,

        /// <summary>
        /// Device Functions
        /// </summary>
        DeviceFunctions = 1 << 18,

        /// <summary>
        /// Queue OnChannel Overflow
        /// </summary>
        QueueOnChannelOverflow = 1 << 19,

        /// <summary>
        /// Enable Encryption
        /// </summary>
        Encryption = 1 << 20,

        /// <summary>
        /// Require Encryption
        /// </summary>
        EncryptionRequired = 1 << 21,

        /// <summary>
        /// Auto Create Device Records
        /// </summary>
        DeviceAutoCreate = 1 << 22,

        /// <summary>
        /// Enable NPI Lookup
        /// </summary>
        EnableNpiLookup = 1 << 23,

        /// <summary>
        /// Disable SEN Delivery
        /// </summary>
        DisableSenx = 1 << 24,

        /// <summary>
        /// Enable enhanced rendering
        /// </summary>
        EnhancedRendering = 1 << 25
    }
}
