/*
 * Base for DML queries run as plain SQL text against the table mapped for T.
 */
using System.Data;
using System.Runtime.CompilerServices;
using GartaRix.Data.Mapping;

namespace GartaRix.Data.DmlQueries;

public abstract class DmlSqlQuery<T> : DmlCommandQuery<T> where T : class, new()
{
    /// <summary>
    /// Subclasses may override this to target another table.
    /// </summary>
    protected virtual string Table => ClassDescriptor.GetTableName<T>();

    public override CommandType CommandType => CommandType.Text;
}
