/*
 * Counts Outbox rows that are in use, have a JobId, and match the given DialNumber exactly through
 * the @DialNumber parameter.
 */
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    public class OutboxCallCountQuery : CountQuery<Outbox>
    {
        public string DialNumber { get; set; }
        protected override string Where => $"DialNumber = @DialNumber AND InUse = 1 AND JobId is NOT NULL";
        public override object CommandParameters => new { DialNumber };
    }
}
