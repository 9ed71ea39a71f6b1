/*
 * Wraps an outbound FaxStatus as an INotification for an account and device. JobId reads through
 * FaxStatus, which must be non-null, and gives Guid.Empty when the job id is missing.
 */
using System;
using System.Collections.Generic;
using GartaRix.Core;

namespace GartaRix.Domain
{
    public class OutboundNotification : INotification
    {
        static string QueueName => "OutboundNotification";

        public int AccountId { get; set; }
        public int DeviceId { get; set; }
        public Services.ServiceProperties ServiceProperties { get; set; }
        public FaxStatus FaxStatus { get; set; }

        public Guid JobId => FaxStatus.JobId ?? Guid.Empty;

        public Dictionary<string, object> Properties { get; } = new();
    }
}
