/*
 * Declares the repository contracts for entity type T. The keyed forms take TKey, and the unkeyed
 * forms fix TKey to object. The async contract extends the sync one, so one implementation serves
 * both. DataAccessBuilder registers one type for the unkeyed pair and another for the keyed pair.
 */
using System.Data;
using GartaRix.Data.DmlQueries;
using GartaRix.Data.Queries;

namespace GartaRix.Data;

public interface IRepository<T, TKey> where T : class, new()
{
    IEnumerable<T> Query(IQuery<T> query);
    int Count();
    /// <summary>
    /// The synchronous count takes any SelectQuery&lt;T&gt;, while CountAsync requires a
    /// CountQuery&lt;T&gt;.
    /// </summary>
    int Count(SelectQuery<T> query);
    T Insert(T instance, IDbTransaction transaction = null);
}

public interface IRepository<T> : IRepository<T, object> where T : class, new()
{
}

/// <summary>
/// The asynchronous repository; it also offers the synchronous calls.
/// </summary>
public interface IAsyncRepository<T, TKey> : IRepository<T, TKey> where T : class, new()
{
    Task<IEnumerable<T>> QueryAsync(IQuery<T> query, CancellationToken cancellationToken = default);
    Task<int> CountAsync<TCountQuery>(TCountQuery query, CancellationToken cancellationToken = default) where TCountQuery : CountQuery<T>;
    Task<T> InsertAsync(T instance, IDbTransaction transaction = null, CancellationToken cancellationToken = default);
    Task<T> UpdateAsync(T instance, IDbTransaction transaction = null, CancellationToken cancellationToken = default);
    Task DeleteAsync(T instance, IDbTransaction transaction = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// This overload deletes by key alone, without an entity instance.
    /// </summary>
    Task DeleteAsync(TKey id, IDbTransaction transaction = null, CancellationToken cancellationToken = default);
    Task<int> DmlOperationAsync(DmlCommandQuery<T> dmlCommandQuery, IDbTransaction transaction = null, CancellationToken cancellationToken = default);
    IAsyncEnumerable<T> EnumerateAsync(IQuery<T> query, CancellationToken cancellationToken = default);
}

/// <summary>
/// Lists IRepository&lt;T&gt; as well, because IAsyncRepository&lt;T, object&gt; reaches only
/// IRepository&lt;T, object&gt;. Without it, an async repository would not convert to the unkeyed
/// sync interface.
/// </summary>
public interface IAsyncRepository<T> : IAsyncRepository<T, object>, IRepository<T> where T : class, new()
{
}
