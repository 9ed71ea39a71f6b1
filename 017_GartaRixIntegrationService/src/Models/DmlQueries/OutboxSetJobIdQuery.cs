using GartaRix.Data.DmlQueries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Marks a submitted job active: its fax service job id, the service sending it, in use.
    /// </summary>
    public class OutboxSetJobIdQuery : DmlSqlQuery<Outbox>
    {
        public int Id { get; set; }
        public Guid? JobId { get; set; }
        public int ServiceId { get; set; }
        public override string CommandText => $"UPDATE {Table} SET JobId = @JobId, ServiceId = @ServiceId, InUse = @InUse WHERE Id = @Id";
        public override object CommandParameters => new { Id, JobId, ServiceId, InUse = true };
    }
}
