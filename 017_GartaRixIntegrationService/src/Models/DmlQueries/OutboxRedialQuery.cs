using GartaRix.Data.DmlQueries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Puts an active job back as pending until HoldUntil and counts the dial attempt.
    /// </summary>
    public class OutboxRedialQuery : DmlSqlQuery<Outbox>
    {
        public int Id { get; set; }
        public DateTime? HoldUntil { get; set; }
        public override string CommandText => $"UPDATE {Table} SET HoldUntil = @HoldUntil, DialAttempts = DialAttempts + 1, InUse = @InUse WHERE Id = @Id";
        public override object CommandParameters => new { Id, HoldUntil, InUse = false };
    }
}
