/*
 * Builds DELETE text for T through the dialect. It deletes the whole table when DeleteAll is true,
 * otherwise adds a WHERE clause from CommandParameters, and gives an empty string when there are
 * no parameters.
 */
using GartaRix.Data.Mapping;
using System.Data;
using GartaRix.Data.SqlGeneration;
using GartaRix.Extensions;

namespace GartaRix.Data.DmlQueries;

public abstract class DeleteQuery<T> : DmlSqlQuery<T> where T : class, new()
{
    /// <summary>
    /// Subclasses override this to true to drop the WHERE clause and delete every row.
    /// </summary>
    protected virtual bool DeleteAll => false;

    public override string CommandText
    {
        get
        {
            if (DeleteAll)
            {
                return Dialect.GetDeleteTableStatement<T>();
            }

            if (CommandParameters == null)
            {
                return string.Empty;
            }

            // Each parameter becomes "Key = @Key", except SqlFormula values, which are written
            // inline; e.g. {Id = 5, Stamp = SqlFormula("NOW()")} gives "Id = @Id AND Stamp =
            // NOW()".
            var whereClauses = string.Join(" AND ", CommandParameters.ToDictionary()
                .Select(x => x.Value is SqlFormula ? $"{x.Key} = {x.Value}" : $"{x.Key} = @{x.Key}"));
            return Dialect.GetDeleteTableStatement<T>(whereClauses);
        }
    }
}
