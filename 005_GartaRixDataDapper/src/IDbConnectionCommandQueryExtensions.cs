/*
 * Maps a CommandQuery onto Dapper calls: every method except EnumerateAsync builds a
 * CommandDefinition through Definition from the query's text, parameters, timeout and command
 * type, then hands it to the matching Dapper extension. Reads pass no transaction, and only the
 * Execute pair accepts one. EnumerateAsync streams rows unbuffered instead of collecting them
 * first.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using GartaRix.Data.DmlQueries;

namespace GartaRix.Data.Dapper
{
    /// <summary>
    /// Runs a CommandQuery through Dapper: its text, parameters, timeout and command type.
    /// </summary>
    public static class IDbConnectionCommandQueryExtensions
    {
        /// <summary>
        /// Shared by the buffered calls; the transaction defaults to null, so commands built
        /// without one carry no transaction.
        /// </summary>
        private static CommandDefinition Definition<T>(CommandQuery<T> query, IDbTransaction transaction = null, CancellationToken cancellationToken = default)
            where T : class, new()
        {
            return new CommandDefinition(query.CommandText, query.CommandParameters, transaction, query.CommandTimeout, query.CommandType, cancellationToken: cancellationToken);
        }

        public static Task<IEnumerable<TReturn>> QueryAsync<T, TReturn>(this IDbConnection connection, CommandQuery<T> query, CancellationToken cancellationToken = default)
            where T : class, new()
        {
            return connection.QueryAsync<TReturn>(Definition(query, null, cancellationToken));
        }

        public static IEnumerable<TReturn> Query<T, TReturn>(this IDbConnection connection, CommandQuery<T> query)
            where T : class, new()
        {
            return connection.Query<TReturn>(Definition(query));
        }

        /// <summary>
        /// Rows are read one by one as the caller enumerates.
        /// </summary>
        public static async IAsyncEnumerable<TProjected> EnumerateAsync<T, TProjected>(this IDbConnection connection, CommandQuery<T> query, [EnumeratorCancellation] CancellationToken cancellationToken = default)
            where T : class, new()
        {
            // QueryUnbufferedAsync is defined only on DbConnection, so another IDbConnection type
            // throws InvalidCastException once enumeration starts. The call takes no token, so
            // cancellation comes through WithCancellation below.
            var rows = ((DbConnection)connection).QueryUnbufferedAsync<TProjected>(query.CommandText, query.CommandParameters, null, query.CommandTimeout, query.CommandType);
            // Because of EnumeratorCancellation, a token passed as an argument or through the
            // caller's own WithCancellation reaches this loop.
            await foreach (var row in rows.WithCancellation(cancellationToken))
            {
                yield return row;
            }
        }

        /// <summary>
        /// The caller owns the returned GridReader: it must read the result sets in order and
        /// dispose the reader.
        /// </summary>
        public static Task<SqlMapper.GridReader> QueryMultipleAsync<T>(this IDbConnection connection, CommandQuery<T> query, CancellationToken cancellationToken = default)
            where T : class, new()
        {
            return connection.QueryMultipleAsync(Definition(query, null, cancellationToken));
        }

        /// <summary>
        /// Resolves to the row count Dapper reports; the optional transaction is carried into the
        /// command.
        /// </summary>
        public static Task<int> ExecuteAsync<T>(this IDbConnection connection, DmlCommandQuery<T> query, IDbTransaction transaction = null)
            where T : class, new()
        {
            return connection.ExecuteAsync(Definition(query, transaction));
        }

        public static int Execute<T>(this IDbConnection connection, DmlCommandQuery<T> query, IDbTransaction transaction = null)
            where T : class, new()
        {
            return connection.Execute(Definition(query, transaction));
        }
    }
}
