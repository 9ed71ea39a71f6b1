/*
 * Result codes for fax operations: implicit values from zero for call, channel and file outcomes,
 * then a second block starting at 100.
 */
namespace GartaRix.Client
{
    public enum FaxResult
    {
        /// <summary>
        /// Members after Success take implicit values, so inserting one shifts every later number;
        /// as it stands TrainingError is 28.
        /// </summary>
        Success = 0,
        Error,
        InProgress,
        LineBusy,
        LineDead,
        LineFailure,
        NoDialTone,
        NoAnswer,
        InvalidOrMissingNumber,
        InvalidOrMissingFile,
        InvalidChannel,
        UnexpectedDisconnect,
        NoChannelsAvailable,
        ChannelUnavailable,
        NothingToCancel,
        DeviceTimeout,
        DeviceBusy,
        NotFaxMachine,
        IncompatibleFaxMachine,
        FileError,
        FileNotFound,
        FileUnsupported,
        CallCollision,
        Cancelled,
        CallBlocked,
        DestinationBlackListed,
        RemoteDisconnect,
        NegotiationError,
        TrainingError,
        /// <summary>
        /// Other names that callers use for the outcomes above; they share their values.
        /// </summary>
        Processing = InProgress,
        /// <summary>
        /// Because these aliases share values, ToString on such a value may return either name, and
        /// a switch cannot list an alias and its target as separate cases.
        /// </summary>
        Connected = InProgress,
        Failed = Error,
        Busy = LineBusy,
        NoChannel = NoChannelsAvailable,
        GenericRetry = NoChannelsAvailable,
        ChannelInvalid = InvalidChannel,
        ChannelBusy = ChannelUnavailable,
        FileOpenError = FileError,
        FileFormatError = FileUnsupported,
        MissingFile = InvalidOrMissingFile,
        BadDestinationNumber = InvalidOrMissingNumber,
        InvalidNumber = InvalidOrMissingNumber,
        MissingNumber = InvalidOrMissingNumber,
        BlacklistedNumber = DestinationBlackListed,
        Voice = NotFaxMachine,
        TrainingFailed = TrainingError,
        ProtocolError = NegotiationError,
        CarrierLost = UnexpectedDisconnect,
        NoCarrier = RemoteDisconnect,
        /// <summary>
        /// Starts a separate block: the members below count on from 100, so InvalidParameter is 101
        /// and DocumentTooLarge is 109.
        /// </summary>
        Unauthorized = 100,
        InvalidParameter,
        NotImplemented,
        ItemNotFound,
        EncryptionDisabled,
        EncryptionRequired,
        DecryptFailure,
        DocumentRejected,
        DocumentNotSupported,
        DocumentTooLarge
    }
}
