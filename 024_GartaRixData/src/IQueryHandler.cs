namespace GartaRix.Data;

/// <summary>
/// Implemented by DapperQueryHandler, which the repositories use as its own type; no caller uses a
/// member of these interfaces.
/// </summary>
public interface IQueryHandler<T> where T : class, new()
{
}

public interface IAsyncQueryHandler<T> where T : class, new()
{
}

/// <summary>
/// Result sets of one command, read in order.
/// </summary>
public interface IQueryMultipleResult : IDisposable
{
    Task<IEnumerable<T>> NextAsync<T>();
}

/// <summary>
/// A failed query, with the command text and parameters that were sent.
/// </summary>
public class QueryException : Exception
{
    public QueryException(string commandText, object parameters, Exception innerException)
        : base($"Query failed: {commandText}", innerException)
    {
    }
}
