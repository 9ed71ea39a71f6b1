/*
 * Wraps a received fax as an INotification for an account. JobId and DeviceId are read through
 * InboundFax, so InboundFax must be set before either one is read.
 */
using System;
using System.Collections.Generic;
using GartaRix.Core;

namespace GartaRix.Domain
{
    public class InboundNotification : INotification
    {
        static string QueueName => "InboundNotification";

        public int AccountId { get; set; }
        public int DeviceTypeId { get; set; }
        public string AdditionalProperties { get; set; }
        public FaxReceive InboundFax { get; set; }

        public Guid JobId => InboundFax.JobId;
        /// <summary>
        /// A null device id on the fax reads as 0.
        /// </summary>
        public int DeviceId => InboundFax.DeviceId.GetValueOrDefault();

        public Dictionary<string, object> Properties { get; } = new();
    }
}
