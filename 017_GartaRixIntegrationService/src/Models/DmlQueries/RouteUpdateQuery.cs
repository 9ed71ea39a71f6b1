/*
 * Rewrites one route row. SET writes every column, so a caller must fill in the fields it leaves
 * unchanged too. WHERE matches OriginalId.
 */
using GartaRix.Data.DmlQueries;

namespace GartaRix.Integration.Service.Models.DmlQueries
{
    /// <summary>
    /// Updates the route stored under OriginalId; Id may give it a new key.
    /// </summary>
    public class RouteUpdateQuery : DmlSqlQuery<Route>
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public NotificationType Type { get; set; }
        public string Path { get; set; }
        public PrintFormat Format { get; set; }
        public PrintForm Form { get; set; }
        public bool Enabled { get; set; }
        public string OriginalId { get; set; }

        /// <summary>
        /// Passing the current key as both Id and OriginalId keeps the key. A different Id moves
        /// the row to that key; for example, OriginalId a and Id b renames route a to b.
        /// </summary>
        public override string CommandText =>
            $"UPDATE {Table} SET Id = @Id, Description = @Description, Type = @Type, Path = @Path, Format = @Format, Form = @Form, Enabled = @Enabled WHERE Id = @OriginalId";

        public override object CommandParameters => new { Id, Description, Type, Path, Format, Form, Enabled, OriginalId };
    }
}
