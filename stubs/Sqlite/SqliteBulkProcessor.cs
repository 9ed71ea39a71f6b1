// Stand-in for 007's SqlServerBulkProcessor (SqlBulkCopy needs a SQL Server): the rows are
// inserted one by one through 006's SqliteDialect, inside one transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Data.SqlGeneration;

namespace GartaRix.Data.Sqlite
{
    public class SqliteBulkProcessor<T> : IBulkProcessor<T>
    {
        private readonly IConnectionFactory _connectionFactory;

        public SqliteBulkProcessor(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        }

        public async Task BulkInsertAsync(DataSource dataSource, IEnumerable<T> entities, IDbTransaction transaction = null, CancellationToken cancellationToken = default)
        {
            if (transaction is not null)
            {
                await InsertAllAsync(entities, transaction.Connection, transaction, cancellationToken);
                return;
            }

            using var cn = await _connectionFactory.GetConnectionAsync(dataSource, true, cancellationToken);
            using var tx = cn.BeginTransaction();
            await InsertAllAsync(entities, cn, tx, cancellationToken);
            tx.Commit();
        }

        private async Task InsertAllAsync(IEnumerable<T> entities, IDbConnection cn, IDbTransaction tx, CancellationToken cancellationToken)
        {
            foreach (var entity in entities)
            {
                using var cmd = cn.CreateCommand();
                cmd.Transaction = tx;
                // Same statement and parameters as IConnectionFactoryExtensions.ExecuteInsertAsync.
                cmd.CommandText = _connectionFactory.Dialect.GetInsertRecordStatement<T>(false);
                foreach (var item in Mapping.ClassDescriptor.GetColumnsWithValues(entity, true))
                {
                    cmd.AddParameter("@" + item.Key, item.Value);
                }
                await _connectionFactory.CommandOperations.ExecuteNonQueryAsync(cmd, cancellationToken);
            }
        }
    }
}
