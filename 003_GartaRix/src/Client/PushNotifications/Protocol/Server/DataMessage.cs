using Newtonsoft.Json.Linq;

namespace GartaRix.Client.PushNotifications.Protocol.Server
{
    /// <summary>
    /// A pushed event; DataType names the payload ("FaxStatus" or "FaxReceive").
    /// </summary>
    internal class DataMessage : ServerMessage
    {
        public string DataType { get; set; }
        public JToken Data { get; set; }
    }
}
