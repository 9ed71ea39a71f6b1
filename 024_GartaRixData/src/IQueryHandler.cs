using System.Linq.Expressions;

namespace GartaRix.Data;

public interface IQueryHandler<T> where T : class, new()
{
    bool CanHandle(IQuery<T> query);
    TScalar Scalar<TScalar>(IQuery<T> query, Expression<Func<T, TScalar>> projection, AggregateFunction? aggregateFunction = null);
    int Count(IQuery<T> query);
    T Get(IQuery<T> query);
    IEnumerable<T> Query(IQuery<T> query);
    IEnumerable<TProjected> Query<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection) where TProjected : new();
}

public interface IAsyncQueryHandler<T> where T : class, new()
{
    bool CanHandle(IQuery<T> query);
    Task<TScalar> ScalarAsync<TScalar>(IQuery<T> query, Expression<Func<T, TScalar>> projection, AggregateFunction? aggregateFunction = null, CancellationToken cancellationToken = default);
    Task<int> CountAsync(IQuery<T> query, CancellationToken cancellationToken = default);
    Task<T> GetAsync(IQuery<T> query, CancellationToken cancellationToken = default);
    Task<IEnumerable<T>> QueryAsync(IQuery<T> query, CancellationToken cancellationToken = default);
    Task<IEnumerable<TProjected>> QueryAsync<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection, CancellationToken cancellationToken = default) where TProjected : new();
    Task<IQueryMultipleResult> QueryMultipleAsync(IQuery<T> query, CancellationToken cancellationToken = default);
    IAsyncEnumerable<T> EnumerateAsync(IQuery<T> query, CancellationToken cancellationToken = default);
    IAsyncEnumerable<TProjected> EnumerateAsync<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection, CancellationToken cancellationToken = default) where TProjected : new();
}

/// <summary>
/// Result sets of one command, read in order.
/// </summary>
public interface IQueryMultipleResult : IDisposable
{
    bool Ended { get; }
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
