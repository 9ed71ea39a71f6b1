/*
 * Creates SQL Server connections for a DataSource. The connection string comes from the provider.
 * When the data source enables profiling, the SqlConnection is wrapped in a ProfiledDbConnection
 * tied to MiniProfiler.Current. The connection is opened unless open is false. GetConnection and
 * GetConnectionAsync follow the same steps and differ only in how the connection is opened.
 */
using GartaRix.Data.SqlGeneration;
using StackExchange.Profiling;
using StackExchange.Profiling.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Data.SqlServer
{
    public class SqlServerConnectionFactory : IConnectionFactory
    {
        private readonly IDataSourceConnectionStringProvider _dataSourceConnectionStringProvider;
        private readonly DataSource _defaultDataSource;

        public SqlServerConnectionFactory(
            IDataSourceConnectionStringProvider dataSourceConnectionStringProvider,
            SqlServerDialect? dialect = null,
            DataSource? defaultDataSource = null)
        {
            _dataSourceConnectionStringProvider = dataSourceConnectionStringProvider ?? throw new ArgumentNullException(nameof(dataSourceConnectionStringProvider));
            // A null data source at call time falls back to this value, which itself defaults to
            // DataSource.Default.
            _defaultDataSource = defaultDataSource ?? DataSource.Default;
            Dialect = dialect ?? SqlServerDialect.Instance;
        }

        public Dialect Dialect { get; }

        /// <summary>
        /// Each factory instance gets its own operations objects. They hold no fields, so sharing
        /// them between calls is harmless.
        /// </summary>
        public ICommandOperations CommandOperations { get; } = new SqlServerCommandOperations();
        public IDataReaderOperations DataReaderOperations { get; } = new SqlServerDataReaderOperations();

        public IDbConnection GetConnection(DataSource? dataSource = null, bool open = true)
        {
            dataSource ??= _defaultDataSource;
            var connectionString = _dataSourceConnectionStringProvider.GetConnectionStringFor(dataSource);
            System.Data.Common.DbConnection cn = new SqlConnection(connectionString);
            // This profiled wrapper is the one that SqlServerBulkProcessor unwraps before it
            // builds a SqlBulkCopy.
            if (dataSource.EnableProfiling)
            {
                cn = new ProfiledDbConnection(cn, MiniProfiler.Current);
            }
            // With open set to false, the caller gets an unopened connection. Either way, the
            // caller owns the returned connection and must dispose it.
            if (open)
            {
                cn.Open();
            }
            return cn;
        }

        public async Task<IDbConnection> GetConnectionAsync(DataSource? dataSource = null, bool open = true, CancellationToken cancellationToken = default)
        {
            dataSource ??= _defaultDataSource;
            var connectionString = _dataSourceConnectionStringProvider.GetConnectionStringFor(dataSource);
            System.Data.Common.DbConnection cn = new SqlConnection(connectionString);
            if (dataSource.EnableProfiling)
            {
                cn = new ProfiledDbConnection(cn, MiniProfiler.Current);
            }
            if (open)
            {
                await cn.OpenAsync(cancellationToken);
            }
            return cn;
        }
    }
}
