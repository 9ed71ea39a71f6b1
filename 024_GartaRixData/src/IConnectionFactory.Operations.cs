/*
 * Declares the contracts between the data layer and a database engine. A connection factory
 * returns connections for a DataSource and exposes the engine's SQL dialect. It also exposes the
 * command and reader operation objects, through which commands run and results are read
 * asynchronously. DataAccessBuilder registers each of the three as a singleton.
 */
using System.Data;
using GartaRix.Data.SqlGeneration;

namespace GartaRix.Data;

/// <summary>
/// Makes connections to one database engine and gives the dialect that speaks to it.
/// </summary>
public interface IConnectionFactory
{
    Dialect Dialect { get; }
    ICommandOperations CommandOperations { get; }
    IDataReaderOperations DataReaderOperations { get; }
    /// <summary>
    /// The open parameter defaults to true. The dataSource parameter is optional and may be left
    /// null.
    /// </summary>
    IDbConnection GetConnection(DataSource dataSource = null, bool open = true);
    Task<IDbConnection> GetConnectionAsync(DataSource dataSource = null, bool open = true, CancellationToken cancellationToken = default);
}

public interface ICommandOperations
{
    Task<int> ExecuteNonQueryAsync(IDbCommand cmd, CancellationToken cancellationToken = default);
    Task<IDataReader> ExecuteReaderAsync(IDbCommand cmd, CommandBehavior behavior = CommandBehavior.Default, CancellationToken cancellationToken = default);
    Task<object> ExecuteScalarAsync(IDbCommand cmd, CancellationToken cancellationToken = default);
}

public interface IDataReaderOperations
{
    Task<bool> ReadAsync(IDataReader reader, CancellationToken cancellationToken = default);
    Task<bool> NextResultAsync(IDataReader reader, CancellationToken cancellationToken = default);
    Task<bool> IsDBNullAsync(IDataReader reader, int index, CancellationToken cancellationToken = default);
}
