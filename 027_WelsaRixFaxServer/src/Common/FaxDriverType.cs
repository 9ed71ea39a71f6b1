namespace WelsaRix.Common
{
    /// <summary>
    /// The driver a fax server runs: GartaRix is the managed cloud driver, the others are fax
    /// boards reached through a native driver module.
    /// </summary>
    public enum FaxDriverType
    {
        Boston,
        FaxBack,
        Monopond,
        WORLDOX,
        GartaRix
    }

    /// <summary>
    /// Results as the drivers report them; the numbers are those of GartaRix.Client.FaxResult.
    /// </summary>
    public enum FaxResult
    {
        Success = 0,
        Fail = 1,
        NoAnswer = 7,
        NoDialNumber = 8,
        InvalidSendFile = 9,
        ImageError = 19
    }

    /// <summary>
    /// Channel states as the drivers report them (the first four are the cloud driver's), then
    /// the states of a channel out of service.
    /// </summary>
    public enum ChannelState
    {
        Idle,
        Dialing,
        Waiting,
        Listening,
        Offline,
        Unavailable
    }

    public enum FaxEncoding
    {
        Unknown
    }

    public enum FaxResolution
    {
        Standard,
        Fine
    }

    public enum GreetingTypes
    {
        None
    }

    public enum FaxReceiveFormats
    {
        Tif
    }

    /// <summary>
    /// Answer to a route validation: None lets the call go on with the channel's local id.
    /// </summary>
    public enum ValidateRouteAction
    {
        None,
        Accept,
        Reject
    }
}
