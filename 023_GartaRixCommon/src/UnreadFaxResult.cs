/*
 * Returns a single count of unread faxes as a data contract.
 */
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class UnreadFaxResult
    {
        [DataMember()]
        public int UnreadFaxes { get; set; }
    }
}
