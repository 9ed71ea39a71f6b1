using System;
using System.Net;

namespace GartaRix.Common
{
    /// <summary>
    /// UDP ports for broadcast notices, one per message kind; UdpBroadcaster defaults to Fax.
    /// </summary>
    public enum BroadcastPort
    {
        Sms = 11001,
        Fax = 11002
    }

    public enum BroadcastType
    {
        FaxCreated = 0,       // A FaxSend was passed in
        FaxReceived,    // A FaxReceive was passed in
        FaxCompleted,   // A FaxCompleted was passed in
        FaxStatus,      // A FaxStatus was passed in
        DocumentCreated,
        /// <summary>
        /// Set apart at 16, so new fax types can follow DocumentCreated without colliding.
        /// </summary>
        ConfigChange = 16
    }

    /// <summary>
    /// A struct, so handlers receive a copy; changes made by a handler do not reach the listener.
    /// </summary>
    public struct UdpBroadcastEventArgs
    {
        public byte[] Data { get; set; }
        public IPEndPoint EndPoint { get; set; }
    }

    /// <summary>
    /// Broadcast payload; type holds a BroadcastType value as an int.
    /// </summary>
    public class BroadcastMessage
    {
        public int type { get; set; }

        public int owner { get; set; }

        public Guid id { get; set; }

        public int sid { get; set; }
    }
}
