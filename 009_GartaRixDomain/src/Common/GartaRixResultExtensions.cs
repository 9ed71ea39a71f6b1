namespace GartaRix.Domain.Common;

public static class GartaRixResultExtensions
{
    /// <summary>
    /// Turns a fax result code into message text. LineDead and LineFailure share one message, as do
    /// NoChannelsAvailable and ChannelUnavailable. Any value not listed, including one added to
    /// GartaRixResult later, gives an empty string rather than throwing, so a new code needs its
    /// own case here to show text. Messages are returned exactly as written, so callers that
    /// compare against this text depend on the spelling staying the same.
    /// </summary>
    public static string ToHumanReadable(this GartaRixResult result) => result switch
    {
        GartaRixResult.Success => "Fax successful",
        GartaRixResult.Error => "Unspecified error",
        GartaRixResult.InProgress => "Fax currently in progress",
        GartaRixResult.LineBusy => "Line busy",
        GartaRixResult.LineDead or GartaRixResult.LineFailure => "Line/communication failure",
        GartaRixResult.NoDialTone => "No dial tone",
        GartaRixResult.NoAnswer => "No answer at destination",
        GartaRixResult.InvalidOrMissingNumber => "Bad telephone number",
        GartaRixResult.InvalidOrMissingFile => "Bad file/image format",
        GartaRixResult.InvalidChannel => "Invalid channel",
        GartaRixResult.UnexpectedDisconnect => "Unexpected disconnect/communication failure",
        GartaRixResult.NoChannelsAvailable or GartaRixResult.ChannelUnavailable => "No channels available",
        GartaRixResult.NothingToCancel => "Nothing to cancel",
        GartaRixResult.DeviceTimeout => "Device timeout",
        GartaRixResult.DeviceBusy => "Device busy",
        GartaRixResult.NotFaxMachine => "Not fax machine (possible voice)",
        GartaRixResult.IncompatibleFaxMachine => "Incomptatible fax machine",
        GartaRixResult.FileError => "File error",
        GartaRixResult.FileNotFound => "File not found",
        GartaRixResult.FileUnsupported => "File unsupported",
        GartaRixResult.CallCollision => "Call collision detected",
        GartaRixResult.Cancelled => "Fax cancelled",
        GartaRixResult.CallBlocked => "Call blocked to destination",
        GartaRixResult.DestinationBlackListed => "Destination black listed",
        GartaRixResult.RemoteDisconnect => "Remote fax unexpectedly disconnected",
        GartaRixResult.NegotiationError => "Fax negotiation phase failure",
        GartaRixResult.TrainingError => "Fax training failure",
        GartaRixResult.InvalidParameter => "Invalid parameter specified",
        GartaRixResult.NotImplemented => "Function not implemented",
        GartaRixResult.ItemNotFound => "Specified item not found",
        GartaRixResult.EncryptionDisabled => "Remote fax encryption is disabled",
        GartaRixResult.EncryptionRequired => "Remote fax system requires encryption",
        GartaRixResult.DecryptFailure => "Fax decrypt operation failed",
        GartaRixResult.DocumentRejected => "Fax was rejected by desination",
        GartaRixResult.DocumentNotSupported => "Document not supported by destination",
        GartaRixResult.DocumentTooLarge => "Document is too large",
        _ => ""
    };
}
