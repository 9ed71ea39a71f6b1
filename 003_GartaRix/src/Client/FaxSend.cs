namespace GartaRix.Client
{
    /// <summary>
    /// An outgoing fax job; FaxImage travels as base64 in JSON.
    /// </summary>
    public class FaxSend
    {
        public string DialNumber { get; set; }
        public string LocalId { get; set; }
        public string CallerId { get; set; }
        public int TotalPages { get; set; }
        public int TimeZoneOffset { get; set; }
        public int Priority { get; set; }
        public string Tag { get; set; }
        public byte[] FaxImage { get; set; }
        public string TZ { get; set; }
        public FaxSendOptions Options { get; set; }
    }
}
