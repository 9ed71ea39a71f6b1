/*
 * Counts Outbox rows that are in use and have a JobId. A ServiceId of 0 drops the service filter
 * and counts every service; any other value counts only that service.
 */
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    public class OutboxActiveCountQuery : CountQuery<Outbox>
    {
        public int ServiceId { get; set; }

        protected override string Where => ServiceId == 0 ? $"InUse = 1 AND JobId is NOT NULL" : $"InUse = 1 AND JobId is NOT NULL AND ServiceId = @ServiceId";
        public override object CommandParameters => new { ServiceId };
    }
}
