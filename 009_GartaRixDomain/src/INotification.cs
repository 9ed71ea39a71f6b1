/*
 * Identifies a notification by job, account and device, with an open property bag.
 */
using System;
using System.Collections.Generic;

namespace GartaRix.Domain
{
    public interface INotification
    {
        Guid JobId { get; }
        int AccountId { get; }
        int DeviceId { get; }

        Dictionary<string, object?> Properties { get; }
    }
}
