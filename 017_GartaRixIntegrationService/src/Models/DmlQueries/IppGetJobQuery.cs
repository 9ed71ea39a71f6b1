/*
 * Selects the Outbox row whose Id equals the Id property, which is passed as the @Id parameter.
 */
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    public class IppGetJobQuery : SelectQuery<Outbox>
    {
        public int Id { get; set; }
        protected override string Where => "Id = @Id";
        public override object CommandParameters => new { Id };
    }
}
