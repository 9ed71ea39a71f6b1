/*
 * Selects the SentItem row whose Id equals the Id property, which is passed as the @Id parameter.
 */
using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    public class IppGetJobSentQuery : SelectQuery<SentItem>
    {
        public int Id { get; set; }
        protected override string Where => "Id = @Id";
        public override object CommandParameters => new { Id };
    }
}
