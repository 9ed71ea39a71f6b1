using GartaRix.Data.DmlQueries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Records when the sent fax with JobId was delivered.
    /// </summary>
    public class SentItemSetDeliveredOnQuery : DmlSqlQuery<SentItem>
    {
        public Guid? JobId { get; set; }
        public DateTime DeliveredOn { get; set; }
        public override string CommandText => $"UPDATE {Table} SET DeliveredOn = @DeliveredOn WHERE JobId = @JobId";
        public override object CommandParameters => new { JobId, DeliveredOn };
    }
}
