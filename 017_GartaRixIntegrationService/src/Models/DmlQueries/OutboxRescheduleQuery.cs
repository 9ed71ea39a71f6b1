using GartaRix.Data.DmlQueries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Holds a pending job until HoldUntil; null puts it back at once.
    /// </summary>
    public class OutboxRescheduleQuery : DmlSqlQuery<Outbox>
    {
        public int Id { get; set; }
        public DateTime? HoldUntil { get; set; }
        public override string CommandText => $"UPDATE {Table} SET HoldUntil = @HoldUntil WHERE Id = @Id";
        public override object CommandParameters => new { Id, HoldUntil };
    }
}
