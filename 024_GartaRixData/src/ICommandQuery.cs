using System.Data;
using GartaRix.Data.SqlGeneration;

namespace GartaRix.Data;

/// <summary>
/// A query carried to the database as one command.
/// </summary>
public interface ICommandQuery
{
    string CommandText { get; }
    CommandType CommandType { get; }
    Dialect Dialect { get; set; }
    DataSource DataSource { get; }
    object CommandParameters { get; }
    int? CommandTimeout { get; }
    IDictionary<string, object> OutputParameters { get; }
}
