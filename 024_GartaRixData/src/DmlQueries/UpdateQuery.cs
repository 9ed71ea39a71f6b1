/*
 * Subclasses supply Fields, the columns to set, and Conditions, the columns to match; both shape
 * the SQL text and are merged into one parameter object.
 */
using GartaRix.Extensions;
using System.Data;

namespace GartaRix.Data.DmlQueries;

public abstract class UpdateQuery<T> : DmlSqlQuery<T> where T : class, new()
{
    protected abstract object Fields { get; }

    protected abstract object Conditions { get; }

    public override string CommandText
    {
        get
        {
            if (Fields == null || Conditions == null)
            {
                return string.Empty;
            }

            // Only the names of Fields reach the dialect; their values travel in
            // CommandParameters.
            var values = Fields.ToDictionary().Select(x => x.Key);
            // With {Id = 3, Tenant = 1} and names left unchanged by Sanitize, this gives "Id = @Id
            // AND Tenant = @Tenant".
            var pairs = string.Join(" AND ",
                Conditions.ToDictionary().Select(x => $"{Dialect.Sanitize(x.Key)} = @{x.Key}"));
            return Dialect.GetUpdateRecordStatement(Table, values, pairs);
        }
    }

    public override object CommandParameters => Fields.Merge(Conditions);
}
