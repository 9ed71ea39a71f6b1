using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Counts jobs waiting to be sent: not in use and not held past now. ServiceId 0 counts jobs
    /// for all services.
    /// </summary>
    public class OutboxPendingCountQuery : CountQuery<Outbox>
    {
        public int ServiceId { get; set; }

        protected override string Where => ServiceId == 0
            ? "(InUse IS NULL OR InUse = @InUse) AND (HoldUntil IS NULL OR HoldUntil <= @Now)"
            : "(InUse IS NULL OR InUse = @InUse) AND (HoldUntil IS NULL OR HoldUntil <= @Now) AND ServiceId = @ServiceId";

        public override object CommandParameters => new { ServiceId, InUse = false, Now = DateTime.UtcNow };
    }
}
