/*
 * These types carry what the fax server reports to its handlers. FaxDriver wraps the managed
 * driver's send and receive events into FaxSendEventArgs and FaxReceiveEventArgs. FaxChannel turns
 * each driver status report into ChannelStatusEventArgs and adds its own channel number.
 */
using System;

namespace WelsaRix.Common
{
    public delegate void FaxSendEvent(FaxSendEventArgs e);

    /// <summary>
    /// True when the receiver has taken the fax.
    /// </summary>
    public delegate bool FaxReceiveEvent(FaxReceiveEventArgs e);

    public delegate void ChannelStatusEvent(ChannelStatusEventArgs e);

    public delegate void ValidateRouteEvent(ValidateRouteEventArgs e);

    public class FaxSendEventArgs
    {
        public int Channel { get; set; }
        public FaxResult FaxResult { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public FaxEncoding Encoding { get; set; }
        public int ExtendedResult { get; set; }
        public int PagesDelivered { get; set; }
        public string RemoteId { get; set; }
        /// <summary>
        /// Passed through unconverted, as the managed driver's event supplies it.
        /// </summary>
        public object Tag { get; set; }
    }

    public class FaxReceiveEventArgs
    {
        public int Channel { get; set; }
        public FaxResult FaxResult { get; set; }
        public int PagesReceived { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public FaxEncoding Encoding { get; set; }
        public string ReceiveFile { get; set; }
        public string RemoteId { get; set; }
        public string CallingNumber { get; set; }
        public string CalledNumber { get; set; }
        public string RoutingInfo { get; set; }
        public string ReferredId { get; set; }
        /// <summary>
        /// Copied from the managed driver's receive event.
        /// </summary>
        public int ScanResults { get; set; }
        public string ScanResultsFile { get; set; }
    }

    public class ChannelStatusEventArgs
    {
        /// <summary>
        /// The channel number FaxChannel was created with, not one sent by the driver.
        /// </summary>
        public int Channel { get; set; }
        public ChannelState State { get; set; }
        public int CurrentPage { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public string RemoteId { get; set; }
        /// <summary>
        /// FaxChannel fills this from ChannelStatusInfo.Tag, which is a string. FaxDriver turns the
        /// managed driver's tag into that string by ToString, and null stays null.
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// A call asks for Route (the called number or collected digits); the handler sets Action and
    /// may set the LocalId to answer with.
    /// </summary>
    public class ValidateRouteEventArgs
    {
        public int Channel { get; set; }
        public string Route { get; set; }
        /// <summary>
        /// Its default, None, is what stays when a handler sets nothing.
        /// </summary>
        public ValidateRouteAction Action { get; set; }
        public string LocalId { get; set; }
    }
}
