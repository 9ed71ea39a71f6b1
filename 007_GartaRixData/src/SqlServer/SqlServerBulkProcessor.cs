/*
 * Bulk-inserts a sequence of entities into the table that ClassDescriptor gives for T, using
 * SqlBulkCopy. BulkInsertAsync chooses the connection: the caller's transaction and its connection
 * when one is given, otherwise a newly opened connection from the factory. PerformBulkCopyAsync
 * then builds the column mappings and streams the entities through an ObjectDataReader.
 */
using GartaRix.Data.Mapping;
using StackExchange.Profiling.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Data.SqlServer
{
    public class SqlServerBulkProcessor<T> : IBulkProcessor<T>
    {
        private readonly IConnectionFactory _connectionFactory;
        public SqlServerBulkProcessor(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        }
        public async Task BulkInsertAsync(DataSource dataSource, IEnumerable<T> entities, IDbTransaction? transaction = null, CancellationToken cancellationToken = default)
        {
            if (transaction is not null)
            {
                // The copy joins the caller's transaction, and the caller keeps ownership of both
                // the transaction and its connection.
                await PerformBulkCopyAsync(entities, transaction.Connection, transaction, cancellationToken);
            }
            else
            {
                // Without a transaction, the connection is opened here and disposed when this
                // method returns, after the copy has finished or failed.
                using var cn = await _connectionFactory.GetConnectionAsync(dataSource, true, cancellationToken);
                await PerformBulkCopyAsync(entities, cn, null, cancellationToken);
            }
        }

        private static async Task PerformBulkCopyAsync(IEnumerable<T> entities, IDbConnection cn, IDbTransaction? transaction = null, CancellationToken cancellationToken = default)
        {
            // A profiling data source wraps the connection and transaction; the bulk copy takes
            // the SqlClient ones inside. FireTriggers makes the destination table's insert
            // triggers run.
            if (cn is ProfiledDbConnection profiledConnection) cn = profiledConnection.WrappedConnection;
            if (transaction is ProfiledDbTransaction profiledTransaction) transaction = profiledTransaction.WrappedTransaction;
            // After unwrapping, the casts throw InvalidCastException if the connection or
            // transaction is not a SqlClient one.
            using var bulkCopy = new SqlBulkCopy((SqlConnection)cn, SqlBulkCopyOptions.FireTriggers, (SqlTransaction?)transaction);
            var hasMultipleKeys = ClassDescriptor.HasMultipleKeys<T>();
            bulkCopy.DestinationTableName = ClassDescriptor.GetTableName<T>();
            foreach (var column in ClassDescriptor.GetColumns<T>())
            {
                // A column is mapped when the type has more than one key, when the column is not a
                // key, or when its key is flagged as assigned. For a type with a single key that
                // is not assigned, the key column gets no mapping, so no value is sent for it.
                if (hasMultipleKeys || !ClassDescriptor.IsKey(column.Key) || ClassDescriptor.IsKeyAssigned(column.Key))
                {
                    var mapping = new SqlBulkCopyColumnMapping(column.Value, column.Value);
                    bulkCopy.ColumnMappings.Add(mapping);
                }
            }
            // Only mapped columns are written. Cancelling the token stops the write.
            await bulkCopy.WriteToServerAsync(new ObjectDataReader<T>(entities), cancellationToken);
        }
    }
}
