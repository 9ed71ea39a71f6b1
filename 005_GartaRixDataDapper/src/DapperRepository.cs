/*
 * Runs reads and writes for one entity type through Dapper. Each read builds no SQL here: it is
 * passed to the first registered query handler that accepts it. Writes either join the caller's
 * transaction on its connection or open, use and dispose a connection from the default data
 * source. The sync and async members follow the same steps. Every public operation except the
 * delete-by-id shortcuts first passes its argument to the logger, and the DML methods set the
 * connection factory's dialect on the command and wrap any failure in a QueryException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DapperExtensions;
using GartaRix.Data.DmlQueries;
using GartaRix.Data.Logging;
using GartaRix.Data.Queries;
using GartaRix.Domain.Contracts.Data;
using Microsoft.Extensions.Options;

namespace GartaRix.Data.Dapper
{
    /// <summary>
    /// T must be a class with a parameterless constructor; TKey is used only by the delete-by-id
    /// overloads.
    /// </summary>
    public class DapperRepository<T, TKey> : IRepository<T, TKey>, IAsyncRepository<T, TKey>
        where T : class, new()
    {
        /// <summary>
        /// Searched in enumeration order on every query, so when several handlers accept the same
        /// query the one registered first wins.
        /// </summary>
        private readonly IEnumerable<DapperQueryHandler<T>> _queryHandlers;
        /// <summary>
        /// Value is read on each call that opens its own connection, to pick DefaultDataSource.
        /// </summary>
        private readonly IOptions<DapperRepositoryOptions> _options;
        private readonly IConnectionFactory _connectionFactory;
        private readonly IRepositoryLogger _logger;

        public Task<IEnumerable<T>> QueryAsync(IQuery<T> query, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(query);
            // The cancellation token is not passed on here; the handler chosen by GetQueryHandler
            // does the work.
            return GetQueryHandler(query).QueryAsync(query);
        }

        public Task<TScalar> ScalarAsync<TScalar>(IQuery<T> query, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(query);
            return GetQueryHandler(query).ScalarAsync<TScalar>(query, null);
        }

        public Task<int> CountAsync<TCountQuery>(TCountQuery query, CancellationToken cancellationToken = default) where TCountQuery : CountQuery<T>
        {
            _logger.LogMethodCall(query);
            return GetQueryHandler(query).CountAsync(query);
        }

        /// <summary>
        /// With a transaction, the instance is written on the transaction's own connection, which
        /// is left open for the caller. Without one, a connection is opened and disposed around the
        /// single insert. Either way the same instance object is returned.
        /// </summary>
        public async Task<T> InsertAsync(T instance, IDbTransaction transaction = null, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(instance);
            if (transaction != null)
            {
                await transaction.Connection.InsertAsync(instance, transaction);
                return instance;
            }

            using (var cn = await _connectionFactory.GetConnectionAsync(_options.Value.DefaultDataSource))
            {
                await cn.InsertAsync(instance);
            }

            return instance;
        }

        public async Task<T> UpdateAsync(T instance, IDbTransaction transaction = null, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(instance);
            if (transaction != null)
            {
                await transaction.Connection.UpdateAsync(instance, transaction);
                return instance;
            }

            using (var cn = await _connectionFactory.GetConnectionAsync(_options.Value.DefaultDataSource))
            {
                await cn.UpdateAsync(instance);
            }

            return instance;
        }

        public async Task DeleteAsync(T instance, IDbTransaction transaction = null, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(instance);
            if (transaction != null)
            {
                await transaction.Connection.DeleteAsync(instance, transaction);
                return;
            }

            using (var cn = await _connectionFactory.GetConnectionAsync(_options.Value.DefaultDataSource))
            {
                await cn.DeleteAsync(instance);
            }
        }

        /// <summary>
        /// Goes through DmlOperationAsync, so the dialect is set and failures are wrapped the same
        /// way as for any other DML command.
        /// </summary>
        public Task DeleteAsync(TKey id, IDbTransaction transaction = null, CancellationToken cancellationToken = default)
        {
            return DmlOperationAsync(new DeleteByIdQuery<T, TKey>(id), transaction);
        }

        /// <summary>
        /// Returns the count that ExecuteAsync reports for the command.
        /// </summary>
        public async Task<int> DmlOperationAsync(DmlCommandQuery<T> dmlCommandQuery, IDbTransaction transaction = null, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(dmlCommandQuery);

            try
            {
                // Set before executing, so the command is built for the same dialect as the
                // connections the factory hands out.
                dmlCommandQuery.Dialect = _connectionFactory.Dialect;
                if (transaction != null)
                {
                    var result = await transaction.Connection.ExecuteAsync(dmlCommandQuery, transaction);
                    return result;
                }

                using (var cn = await _connectionFactory.GetConnectionAsync(_options.Value.DefaultDataSource))
                {
                    var result = await cn.ExecuteAsync(dmlCommandQuery);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new QueryException(dmlCommandQuery.CommandText, dmlCommandQuery.CommandParameters, ex);
            }
        }

        public Task<IQueryMultipleResult> QueryMultipleAsync(IQuery<T> query, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(query);
            return GetQueryHandler(query).QueryMultipleAsync(query);
        }

        public IAsyncEnumerable<T> EnumerateAsync(IQuery<T> query, CancellationToken cancellationToken = default)
        {
            _logger.LogMethodCall(query);
            return GetQueryHandler(query).EnumerateAsync(query, cancellationToken);
        }


        /// <summary>
        /// Protected, so instances come through a subclass such as DapperRepository&lt;T&gt;. The
        /// logger is optional: null becomes the shared NullRepositoryLogger, so _logger is never
        /// null and the log calls need no checks.
        /// </summary>
        protected DapperRepository(IOptions<DapperRepositoryOptions> options, IEnumerable<DapperQueryHandler<T>> queryHandlers, IConnectionFactory connectionFactory, IRepositoryLogger logger = null)
        {
            _queryHandlers = queryHandlers ?? throw new ArgumentNullException(nameof(queryHandlers));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _logger = logger ?? NullRepositoryLogger.Instance;
        }

        private DapperQueryHandler<T> GetQueryHandler(IQuery<T> query)
        {
            // First throws InvalidOperationException when no handler accepts the query.
            return _queryHandlers.First(x => x.CanHandle(query));
        }

        public TScalar Scalar<TScalar>(IQuery<T> query)
        {
            _logger.LogMethodCall(query);
            return GetQueryHandler(query).Scalar<TScalar>(query, null);
        }

        public int Count()
        {
            // Counts with a fresh CountQuery that carries no extra conditions of its own.
            return Count(new CountQuery<T>());
        }

        /// <summary>
        /// Switches the query into count mode only for the duration of the call. A query passed in
        /// with IsCount false is set to true, counted, and set back to false. One already true is
        /// left untouched, so the caller gets the query back as it was.
        /// </summary>
        public int Count(SelectQuery<T> query)
        {
            _logger.LogMethodCall(query);
            var originalState = query.IsCount;
            if (!originalState)
            {
                query.IsCount = true;
            }

            var result = GetQueryHandler(query).Count(query);
            if (!originalState)
            {
                query.IsCount = false;
            }

            return result;
        }

        public IEnumerable<T> Query(IQuery<T> query)
        {
            _logger.LogMethodCall(query);
            return GetQueryHandler(query).Query(query);
        }

        /// <summary>
        /// Same pattern as InsertAsync: the transaction's connection if one is given, otherwise a
        /// connection opened and disposed here.
        /// </summary>
        public T Insert(T instance, IDbTransaction transaction = null)
        {
            _logger.LogMethodCall(instance);
            if (transaction != null)
            {
                transaction.Connection.Insert(instance, transaction);
                return instance;
            }

            using (var cn = _connectionFactory.GetConnection(_options.Value.DefaultDataSource))
            {
                cn.Insert(instance);
            }

            return instance;
        }

        public T Update(T instance, IDbTransaction transaction = null)
        {
            _logger.LogMethodCall(instance);
            if (transaction != null)
            {
                transaction.Connection.Update(instance, transaction);
                return instance;
            }

            using (var cn = _connectionFactory.GetConnection(_options.Value.DefaultDataSource))
            {
                cn.Update(instance);
            }

            return instance;
        }

        public void Delete(T instance, IDbTransaction transaction = null)
        {
            _logger.LogMethodCall(instance);
            if (transaction != null)
            {
                transaction.Connection.Delete(instance, transaction);
                return;
            }

            using (var cn = _connectionFactory.GetConnection(_options.Value.DefaultDataSource))
            {
                cn.Delete(instance);
            }
        }

        public void Delete(TKey id, IDbTransaction transaction = null)
        {
            DmlOperation(new DeleteByIdQuery<T>(id), transaction);
        }

        /// <summary>
        /// Synchronous twin of DmlOperationAsync, with the same dialect assignment and
        /// QueryException wrapping.
        /// </summary>
        public int DmlOperation(DmlCommandQuery<T> dmlCommandQuery, IDbTransaction transaction = null)
        {
            _logger.LogMethodCall(dmlCommandQuery);

            try
            {
                dmlCommandQuery.Dialect = _connectionFactory.Dialect;
                if (transaction != null)
                {
                    var result = transaction.Connection.Execute(dmlCommandQuery, transaction);
                    return result;
                }

                using (var cn = _connectionFactory.GetConnection(_options.Value.DefaultDataSource))
                {
                    var result = cn.Execute(dmlCommandQuery);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw new QueryException(dmlCommandQuery.CommandText, dmlCommandQuery.CommandParameters, ex);
            }
        }
    }

    /// <summary>
    /// Fixes the key type to object and exposes a public constructor, so this is the type the
    /// container can build directly.
    /// </summary>
    public class DapperRepository<T> : DapperRepository<T, object>, IRepository<T>, IAsyncRepository<T>
    where T : class, new()
    {
        public DapperRepository(IOptions<DapperRepositoryOptions> options, IEnumerable<DapperQueryHandler<T>> queryHandlers, IConnectionFactory connectionFactory, IRepositoryLogger logger = null)
            : base(options, queryHandlers, connectionFactory, logger)
        {

        }
    }
}
