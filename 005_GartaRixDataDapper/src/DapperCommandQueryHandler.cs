/*
 * Runs raw command queries through Dapper on connections from the injected factory, filling in the
 * abstract handler contract. Every entry point treats the incoming query as a CommandQuery<T>,
 * sets the factory's dialect on it, and resolves its data source, falling back to the configured
 * default. The scalar, count and single-row methods take the first item of the list from the
 * shared ExecuteQuery helpers, and the list methods return that list directly. Failures on the
 * list and multi-result paths are rethrown as QueryException carrying the command text and
 * parameters.
 */
using GartaRix.Data;
using GartaRix.Domain.Contracts.Data;
using GartaRix.Domain.Contracts.Mapping;
using GartaRix.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Data.Dapper
{
	public class DapperCommandQueryHandler<T> : DapperQueryHandler<T> where T : class, new()
	{
		private readonly IConnectionFactory _connectionFactory;

		private readonly Microsoft.Extensions.Options.IOptions<DapperRepositoryOptions> _options;

		public DapperCommandQueryHandler(IConnectionFactory connectionFactory, Microsoft.Extensions.Options.IOptions<DapperRepositoryOptions> options)
		{
			_connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
			_options = options ?? throw new ArgumentNullException(nameof(options));
		}

		/// <summary>
		/// Only CommandQuery&lt;T&gt; instances are accepted, and the other members of this class
		/// assume the query they receive is one.
		/// </summary>
		public override bool CanHandle(IQuery<T> query) => query is CommandQuery<T>;

		/// <summary>
		/// The value is the first item the command text returns, or default(TScalar) when it
		/// returns no rows.
		/// </summary>
		public override async Task<TScalar> ScalarAsync<TScalar>(IQuery<T> query, Expression<Func<T, TScalar>> projection, AggregateFunction? aggregateFunction = null, CancellationToken cancellationToken = default) =>
			(await ExecuteQueryAsync<TScalar>(query, cancellationToken)).FirstOrDefault();

		public override TScalar Scalar<TScalar>(IQuery<T> query, Expression<Func<T, TScalar>> projection, AggregateFunction? aggregateFunction = null) => ExecuteQuery<TScalar>(query).FirstOrDefault();

		/// <summary>
		/// A command that returns no rows yields 0 rather than an error, because FirstOrDefault on
		/// an empty int sequence gives default(int).
		/// </summary>
		public override async Task<int> CountAsync(IQuery<T> query, CancellationToken cancellationToken = default) => (await ExecuteQueryAsync<int>(query, cancellationToken)).FirstOrDefault();

		public override int Count(IQuery<T> query) => ExecuteQuery<int>(query).FirstOrDefault();

		/// <summary>
		/// Returns null when the command returns no rows, since T is a reference type.
		/// </summary>
		public override async Task<T> GetAsync(IQuery<T> query, CancellationToken cancellationToken = default) => (await ExecuteQueryAsync<T>(query, cancellationToken)).FirstOrDefault();

		public override T Get(IQuery<T> query) => ExecuteQuery<T>(query).FirstOrDefault();

		public override Task<IEnumerable<T>> QueryAsync(IQuery<T> query, CancellationToken cancellationToken = default) => ExecuteQueryAsync<T>(query, cancellationToken);

		public override IEnumerable<T> Query(IQuery<T> query) => ExecuteQuery<T>(query);

		public override Task<IEnumerable<TProjected>> QueryAsync<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection, CancellationToken cancellationToken = default) => ExecuteQueryAsync<TProjected>(query, cancellationToken);

		public override IEnumerable<TProjected> Query<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection) => ExecuteQuery<TProjected>(query);

		/// <summary>
		/// The connection is requested with false as the second argument, where the list helpers
		/// pass true. The grid reader Dapper returns is wrapped so the caller can read each result
		/// set in turn and then dispose it.
		/// </summary>
		public override async Task<IQueryMultipleResult> QueryMultipleAsync(IQuery<T> query, CancellationToken cancellationToken = default)
		{
			CommandQuery<T> commandQuery = query as CommandQuery<T>;
			commandQuery.Dialect = _connectionFactory.Dialect;
			try
			{
				return new DapperQueryMultipleResult(await (await _connectionFactory.GetConnectionAsync(commandQuery.DataSource ?? _options.Value.DefaultDataSource, false)).QueryMultipleAsync<T>(commandQuery, cancellationToken));
			}
			catch (Exception exception)
			{
				// Wrapping keeps the failing SQL and its parameters attached to the original
				// exception, so a caller can see which command failed.
				throw new QueryException(commandQuery.CommandText, commandQuery.CommandParameters, exception);
			}
		}

		/// <summary>
		/// Delegates to the projected overload with a null projection, so rows come back as T
		/// itself.
		/// </summary>
		public override IAsyncEnumerable<T> EnumerateAsync(IQuery<T> query, CancellationToken cancellationToken = default) => EnumerateAsync<T>(query, null, cancellationToken);

		/// <summary>
		/// Rows are yielded one at a time while the connection stays open. The using declaration
		/// closes the connection only when enumeration finishes or the consumer disposes the
		/// enumerator early. Exceptions on this path reach the caller unwrapped, not as
		/// QueryException.
		/// </summary>
		public override async IAsyncEnumerable<TProjected> EnumerateAsync<TProjected>(IQuery<T> query, Expression<Func<T, TProjected>> projection, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
		{
			CommandQuery<T> commandQuery = query as CommandQuery<T>;
			commandQuery.Dialect = _connectionFactory.Dialect;
			using IDbConnection connection = await _connectionFactory.GetConnectionAsync(commandQuery.DataSource ?? _options.Value.DefaultDataSource, true);
			var items = connection.EnumerateAsync<T, TProjected>(commandQuery, cancellationToken: cancellationToken);
			await foreach (TProjected item in items)
			{
				yield return item;
			}
		}

		/// <summary>
		/// The async list, get, count and scalar methods all go through this helper. The connection
		/// is disposed once the awaited query completes, so callers use the returned sequence after
		/// its connection has closed.
		/// </summary>
		private async Task<IEnumerable<TReturn>> ExecuteQueryAsync<TReturn>(IQuery<T> query, CancellationToken cancellationToken = default)
		{
			CommandQuery<T> commandQuery = query as CommandQuery<T>;
			commandQuery.Dialect = _connectionFactory.Dialect;
			try
			{
				using IDbConnection cn = await _connectionFactory.GetConnectionAsync(commandQuery.DataSource ?? _options.Value.DefaultDataSource, true);
				return await cn.QueryAsync<T, TReturn>(commandQuery, cancellationToken);
			}
			catch (Exception exception)
			{
				throw new QueryException(commandQuery.CommandText, commandQuery.CommandParameters, exception);
			}
		}

		/// <summary>
		/// Synchronous counterpart of ExecuteQueryAsync, with the same dialect setting, data-source
		/// fallback, connection disposal and error wrapping.
		/// </summary>
		private IEnumerable<TReturn> ExecuteQuery<TReturn>(IQuery<T> query)
		{
			CommandQuery<T> commandQuery = query as CommandQuery<T>;
			commandQuery.Dialect = _connectionFactory.Dialect;
			try
			{
				using IDbConnection cn = _connectionFactory.GetConnection(commandQuery.DataSource ?? _options.Value.DefaultDataSource, true);
				return cn.Query<T, TReturn>(commandQuery);
			}
			catch (Exception exception)
			{
				throw new QueryException(commandQuery.CommandText, commandQuery.CommandParameters, exception);
			}
		}
	}
}
