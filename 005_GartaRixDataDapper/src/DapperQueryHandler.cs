/*
 * Declares the abstract base for Dapper-backed query handlers, satisfying both the synchronous and
 * the asynchronous handler interface with abstract members that subclasses implement. A caller
 * checks CanHandle first, then uses the scalar, count, single-row, list, multi-result or streaming
 * member it needs. Projected variants require TProjected to have a parameterless constructor,
 * matching the new() constraint on T.
 */
using GartaRix.Data;
using GartaRix.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Data.Dapper
{
	public abstract class DapperQueryHandler<T> : IQueryHandler<T>, IAsyncQueryHandler<T> where T : class, new()
	{
		/// <summary>
		/// Lets a dispatcher choose a handler for a given query; each derived handler decides which
		/// query kinds it accepts.
		/// </summary>
		public abstract bool CanHandle(IQuery<T> query);

		/// <summary>
		/// aggregateFunction is optional; passing null leaves the aggregation to the
		/// implementation.
		/// </summary>
		public abstract Task<TScalar> ScalarAsync<TScalar>(IQuery<T> query, Expression<Func<T, TScalar>> projection, AggregateFunction? aggregateFunction = null, CancellationToken cancellationToken = default);

		public abstract TScalar Scalar<TScalar>(IQuery<T> query, Expression<Func<T, TScalar>> projection, AggregateFunction? aggregateFunction = null);

		public abstract Task<int> CountAsync(IQuery<T> query, CancellationToken cancellationToken = default);

		public abstract int Count(IQuery<T> query);

		public abstract Task<T> GetAsync(IQuery<T> query, CancellationToken cancellationToken = default);

		public abstract T Get(IQuery<T> query);
		public abstract Task<IEnumerable<T>> QueryAsync(IQuery<T> query, CancellationToken cancellationToken = default);

		public abstract IEnumerable<T> Query(IQuery<T> query);

		public abstract Task<IEnumerable<TProjected>> QueryAsync<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection, CancellationToken cancellationToken = default) where TProjected : new();

		public abstract IEnumerable<TProjected> Query<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection) where TProjected : new();

		/// <summary>
		/// Returns a reader over several result sets produced by one query, which the caller reads
		/// in order.
		/// </summary>
		public abstract Task<IQueryMultipleResult> QueryMultipleAsync(IQuery<T> query, CancellationToken cancellationToken = default);

		public abstract IAsyncEnumerable<T> EnumerateAsync(IQuery<T> query, CancellationToken cancellationToken = default);

		/// <summary>
		/// Yields rows asynchronously one at a time instead of building the full list first.
		/// </summary>
		public abstract IAsyncEnumerable<TProjected> EnumerateAsync<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection, CancellationToken cancellationToken = default) where TProjected : new();
	}
}
