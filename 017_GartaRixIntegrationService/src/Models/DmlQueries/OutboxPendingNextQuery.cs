using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Pending jobs (not in use, not held past now), oldest scheduled first; the caller takes the
    /// first. In clustered mode, or with ServiceId 0, jobs of every service are candidates; the
    /// job is claimed for this service when its job id is set (OutboxSetJobIdQuery).
    /// </summary>
    public class OutboxPendingNextQuery : SelectQuery<Outbox>
    {
        public bool IsClustered { get; set; }
        public int ServiceId { get; set; }

        protected override string Where => IsClustered || ServiceId == 0
            ? "(InUse IS NULL OR InUse = @InUse) AND (HoldUntil IS NULL OR HoldUntil <= @Now)"
            : "(InUse IS NULL OR InUse = @InUse) AND (HoldUntil IS NULL OR HoldUntil <= @Now) AND ServiceId = @ServiceId";

        protected override string[] OrderBy => new[] { "ScheduledOn asc" };
        public override object CommandParameters => new { ServiceId, InUse = false, Now = DateTime.UtcNow };
    }
}
