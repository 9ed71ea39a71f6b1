/*
 * Counts Outbox rows that have a HoldUntil value. A ServiceId of 0 counts across all services;
 * otherwise only rows with that ServiceId are counted.
 */
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    public class OutboxHoldCountQuery : CountQuery<Outbox>
    {
        public int ServiceId { get; set; }

        protected override string Where => ServiceId == 0 ? $"HoldUntil is not NULL" : $"HoldUntil is not NULL AND ServiceId = @ServiceId";
        public override object CommandParameters => new { ServiceId };
    }
}
