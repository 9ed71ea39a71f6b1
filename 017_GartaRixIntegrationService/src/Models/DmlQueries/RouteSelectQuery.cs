using GartaRix.Data.Queries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Looks up one route by its Id.
    /// </summary>
    public class RouteSelectQuery : SelectQuery<Route>
    {
        public string Id { get; set; }
        protected override string Where => "Id = @Id";
        public override object CommandParameters => new { Id };
    }
}
