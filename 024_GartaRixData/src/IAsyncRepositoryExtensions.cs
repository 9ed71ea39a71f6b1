using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using GartaRix.Data.Queries;

namespace GartaRix.Data
{
    /// <summary>
    /// Extension methods for <see cref="IAsyncRepository{TEntity, TKey}"/>.
    /// </summary>
    public static class IAsyncRepositoryExtensions
    {
        /// <summary>
        /// Selects the entity whose key is <paramref name="id"/> from the repository
        /// with optional <paramref name="projections"/> applied.
        /// </summary>
        /// <returns><c>null</c> when no entity found.</returns>
        public static async Task<TEntity> GetAsync<TEntity, TKey>(this IAsyncRepository<TEntity, TKey> repository, TKey id, CancellationToken cancellationToken = default, params Expression<System.Func<TEntity, object>>[] projections)
            where TEntity : class, new()
        {
            // This runs the full query and keeps the first row, so a key matching several rows
            // does not throw.
            return await repository.QueryOneAsync(new SelectByIdQuery<TEntity>(id, projections), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Selects all from the repository with optional <paramref name="projections"/> applied.
        /// </summary>
        public static async Task<IEnumerable<TEntity>> AllAsync<TEntity, TKey>(this IAsyncRepository<TEntity, TKey> repository, CancellationToken cancellationToken = default, params Expression<System.Func<TEntity, object>>[] projections)
            where TEntity : class, new()
        {
            return await repository.QueryAsync(new SelectAllQuery<TEntity>(projections), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the entity count in the repository
        /// </summary>
        public static async Task<int> CountAsync<TEntity, TKey>(this IAsyncRepository<TEntity, TKey> repository, CancellationToken cancellationToken = default)
              where TEntity : class, new()
        {
            // A shared CountQuery instance is reused for every call.
            return await repository.CountAsync<CountQuery<TEntity>>(CountQuery<TEntity>.Default, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Queries the repository for a single/first entity provided by the specified query.
        /// </summary>
        /// <returns><c>null</c> when no match.</returns>
        public static async Task<TEntity> QueryOneAsync<TEntity, TKey>(this IAsyncRepository<TEntity, TKey> repository, IQuery<TEntity> query, CancellationToken cancellationToken = default)
              where TEntity : class, new()
        {
            // FirstOrDefault returns null for an empty result, since TEntity is a reference type.
            return (await repository.QueryAsync(query, cancellationToken).ConfigureAwait(false)).FirstOrDefault();
        }

        /// <summary>
        /// Asynchronously enumerates <see cref="SelectAllQuery{TEntity}" /> from the repository with optional <paramref name="projections"/> applied.
        /// </summary>
        public static System.Collections.Generic.IAsyncEnumerable<TEntity> EnumerateAllAsync<TEntity, TKey>(this IAsyncRepository<TEntity, TKey> repository, CancellationToken cancellationToken = default, params Expression<System.Func<TEntity, object>>[] projections)
            where TEntity : class, new()
        {
            // This is not awaited, so rows are streamed as the caller enumerates instead of being
            // buffered.
            return repository.EnumerateAsync(new SelectAllQuery<TEntity>(projections), cancellationToken);
        }
    }
}
