/*
 * Lists Outbox rows that are in use and have a JobId, oldest ScheduledOn first. A ServiceId of 0
 * lists every service; any other value adds ServiceId = @ServiceId to the filter.
 */
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    public class OutboxActiveQuery : SelectQuery<Outbox>
    {
        public int ServiceId { get; set; }

        protected override string Where => ServiceId == 0 ? $"InUse = 1 AND JobId is NOT NULL" : $"InUse = 1 AND JobId is NOT NULL AND ServiceId = @ServiceId";
        protected override string[] OrderBy => new[] { "ScheduledOn asc" };
        public override object CommandParameters => new { ServiceId };
    }
}
