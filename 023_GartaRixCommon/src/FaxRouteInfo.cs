/*
 * Describes a routing entry that ties an owner id and account to a local id, feature value and
 * connection time, as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace GartaRix.Common
{
    [DataContract()]
    public class FaxRouteInfo
    {
        [DataMember()]
        public int Owner { get; set; }

        [DataMember()]
        public string Account { get; set; }

        [DataMember()]
        public bool Enabled { get; set; }

        [DataMember()]
        public string LocalId { get; set; }

        /// <summary>
        /// Features is an int here, unlike the string forms used in the account types.
        /// </summary>
        [DataMember()]
        public int Features { get; set; }

        [DataMember()]
        public DateTime ConnectedOn { get; set; }
    }
}
