using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Spooled print jobs of this service that are not held past now.
    /// </summary>
    public class PrintJobPendingQuery : SelectQuery<PrintJob>
    {
        public int ServiceId { get; set; }

        protected override string Where => "(HoldUntil IS NULL OR HoldUntil <= @Now) AND ServiceId = @ServiceId";
        public override object CommandParameters => new { ServiceId, Now = DateTime.UtcNow };
    }
}
