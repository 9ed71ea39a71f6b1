using System;

namespace GartaRix.Common
{
    /// <summary>
    /// GartaRix API Enumerations
    /// </summary>

    // GartaRix Result Codes
    public enum GartaRixResult
    {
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
        /// <summary>
        /// Codes from 100 up are API or request errors, kept apart from the call and line results
        /// below them.
        /// </summary>
        Unauthorized = 100,
        InvalidParameter,
        NotImplemented,
        ItemNotFound
    };

    // GartaRix Channel States
    public enum GartaRixChannelState
    {
        /// <summary>
        /// Values are sent in FaxStatus.State, so their numbers must stay fixed.
        /// </summary>
        Idle = 0,
        Initializing,
        Dialing,
        Answering,
        Negotiating,
        Sending,
        Receiving,
        Cancelling,
        Disconnecting,
        Conversion
    };

    // GartaRix Feature Flags
    // The Client Features field controls the feature behavior. Most features are
    // defaulted, and specifying features will override the default settings. To
    // override specific features use the flags below.
    public enum GartaRixFeatures
    {
        /// <summary>
        /// Bit flags meant to be OR'd together; each value must stay a distinct power of two.
        /// </summary>
        FaxResume = 0x01,		/* Attempt to resume broken fax jobs */
        FaxArchive = 0x02,		/* Archive received faxes */
        NoRedialAttempts = 0x04,		/* Disable redial attempts */
        InternationalDialing = 0x08,		/* Enable international dialing */
        /// <summary>
        /// The two international date formats are separate bits; setting both is not prevented
        /// here.
        /// </summary>
        InternationalDateFormat24 = 0x10,		/* DD/MM/YY, 24 hour time */
        InternationalDateFormat12 = 0x20,        /* DD/MM/YY, 12 hour time */
        InactiveCallRejection = 0x40,		/* Reject inactive calls */
        DisableBlacklist = 0x80,		/* Override Blacklist check */
        DebugImages = 0x10000,       /* Archive all document debug images */
        AccountFunctions = 0x20000,	/* Enable account administration functions */
    };

}
