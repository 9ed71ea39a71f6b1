namespace GartaRix.Domain
{
    /// <summary>
    /// Fax results enumeration
    /// </summary>
    [System.Obsolete("Use GartaRix.Domain.GartaRixResult")]
    public enum FaxResult
    {
        /// <summary>
        /// Successful operation.
        /// </summary>
        Success,
        /// <summary>
        /// Unspecified error or failure of operation.
        /// </summary>
        Error,
        /// <summary>
        /// Operation in progress.
        /// </summary>
        InProgress,
        /// <summary>
        /// Line busy or unable to retrieve dialtone.
        /// </summary>
        LineBusy,
        /// <summary>
        /// Line dead or no cotroller signal (NCS).
        /// </summary>
        LineDead,
        /// <summary>
        /// Network or line failure. Unable to set a proper line.
        /// </summary>
        LineFailure,
        /// <summary>
        /// No dial tone.
        /// </summary>
        NoDialTone,
        /// <summary>
        /// No answer from destination machine or transfer.
        /// </summary>
        NoAnswer,
        /// <summary>
        /// Invalid or missing dial phone string.
        /// </summary>
        InvalidOrMissingNumber,
        /// <summary>
        /// Invalid or missing document.
        /// </summary>
        InvalidOrMissingFile,
        /// <summary>
        /// Invalid or missing fax channel.
        /// </summary>
        InvalidChannel,
        /// <summary>
        /// Unexpected disconnect, or error in a multiple page transfer.
        /// </summary>
        UnexpectedDisconnect,
        /// <summary>
        /// Line not configured for required service such that no channels are available
        /// at the time this request was issued.
        /// </summary>
        NoChannelsAvailable,
        /// <summary>
        /// Channel not configured for required service in a fax channel (FAXCHAN) operation.
        /// </summary>
        ChannelUnavailable,
        /// <summary>
        /// A cancel operation attempted on a line or channel not participating in a
        /// fax transfer.
        /// </summary>
        NothingToCancel,
        /// <summary>
        /// Destination machine does not respond to HDLC frames.
        /// </summary>
        DeviceTimeout,
        /// <summary>
        /// A busy signal was received from the destination machine.
        /// </summary>
        DeviceBusy,
        /// <summary>
        /// The destination device did not respond to a V.21 query tone.
        /// </summary>
        NotFaxMachine,
        /// <summary>
        /// Incompatible fax machine. Destination device does not support
        /// minimum required Class 1 or Class 2/2.0 commands.
        /// </summary>
        IncompatibleFaxMachine,
        /// <summary>
        /// File could not be properly opened for reading.
        /// </summary>
        FileError,
        /// <summary>
        /// File specified for reading could not be found.
        /// </summary>
        FileNotFound,
        /// <summary>
        /// File type is not supported for transmission.
        /// </summary>
        FileUnsupported,
        /// <summary>
        /// A caller or a fax machine arbitration control (FAC) call was received on the channel after
        /// a disconnect.
        /// </summary>
        CallCollision,
        /// <summary>
        /// The cancel API was called for this document or the remote caller
        /// canceled the document.
        /// </summary>
        Cancelled,
        /// <summary>
        /// The outbound fax call is blocked by the destination network.
        /// </summary>
        CallBlocked,
        /// <summary>
        /// Destination number is black listed.
        /// </summary>
        DestinationBlackListed,
        /// <summary>
        /// Invalid or missing authentication information, or attempting an operation on a resource for which this user does not have access rights.
        /// </summary>
        Unauthorized = 100,
        /// <summary>
        /// Request body is incorrect or required parameters are not present.
        /// </summary>
        InvalidParameter,
        /// <summary>
        /// Not supported.
        /// </summary>
        NotImplemented,
        /// <summary>
        /// Invalid entity or entity does not exist.
        /// </summary>
        ItemNotFound
    }
}
