/*
 * Returns a single count of pending faxes as a data contract.
 */
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class PendingFaxResult
    {
        [DataMember()]
        public int PendingFaxes { get; set; }
    }
}
