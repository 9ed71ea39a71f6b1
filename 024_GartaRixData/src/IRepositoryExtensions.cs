/*
 * Gives repositories shorthand reads by wrapping query objects: a lookup by key, a full listing, a
 * row count and a single-result query. Get and All pass any projections through to their query
 * objects, and Get goes through QueryOne, which keeps only the first row that Query returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using GartaRix.Data;
using GartaRix.Data.Queries;

namespace GartaRix.Data
{
    public static class IRepositoryExtensions
    {
        public static TEntity Get<TEntity, TKey>(
            this IRepository<TEntity, TKey> repository,
            TKey id,
            params Expression<Func<TEntity, object>>[] projections
        ) where TEntity : class, new()
        {
            return repository.QueryOne(new
                SelectByIdQuery<TEntity>(id, projections)
            );
        }

        public static IEnumerable<TEntity> All<TEntity, TKey>(
            this IRepository<TEntity, TKey> repository,
            params Expression<Func<TEntity, object>>[] projections
        ) where TEntity : class, new()
        {
            return repository.Query(
                new SelectAllQuery<TEntity>(projections)
            );
        }

        public static int Count<TEntity, TKey>(
            this IRepository<TEntity, TKey> repository
        ) where TEntity : class, new()
        {
            // Every call reuses the one shared CountQuery instance instead of building a new
            // query.
            return repository.Count(CountQuery<TEntity>.Default);
        }

        public static TEntity QueryOne<TEntity, TKey>(
            this IRepository<TEntity, TKey> repository,
            IQuery<TEntity> query
        ) where TEntity : class, new()
        {
            // FirstOrDefault gives null when no row comes back, since TEntity is a class; any rows
            // after the first are ignored.
            return repository.Query(query).FirstOrDefault();
        }
    }
}
