// Stand-in for 007's SqlServerConnectionFactory (SQL Server does not run here): connections to a
// SQLite database (Microsoft.Data.Sqlite), with the connection string named by the data source and
// 006's SqliteDialect.
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Data.SqlGeneration;
using Microsoft.Data.Sqlite;

namespace GartaRix.Data.Sqlite
{
    public class SqliteConnectionFactory : IConnectionFactory
    {
        private readonly IDataSourceConnectionStringProvider _dataSourceConnectionStringProvider;
        private readonly DataSource _defaultDataSource;

        public SqliteConnectionFactory(IDataSourceConnectionStringProvider dataSourceConnectionStringProvider, DataSource defaultDataSource = null)
        {
            _dataSourceConnectionStringProvider = dataSourceConnectionStringProvider ?? throw new System.ArgumentNullException(nameof(dataSourceConnectionStringProvider));
            _defaultDataSource = defaultDataSource ?? DataSource.Default;
        }

        public Dialect Dialect { get; } = SqliteDialect.Default;

        public ICommandOperations CommandOperations { get; } = new SqliteCommandOperations();

        public IDataReaderOperations DataReaderOperations { get; } = new SqliteDataReaderOperations();

        public IDbConnection GetConnection(DataSource dataSource = null, bool open = true)
        {
            var cn = new SqliteConnection(_dataSourceConnectionStringProvider.GetConnectionStringFor(dataSource ?? _defaultDataSource));
            if (open)
            {
                cn.Open();
            }
            return cn;
        }

        public async Task<IDbConnection> GetConnectionAsync(DataSource dataSource = null, bool open = true, CancellationToken cancellationToken = default)
        {
            var cn = new SqliteConnection(_dataSourceConnectionStringProvider.GetConnectionStringFor(dataSource ?? _defaultDataSource));
            if (open)
            {
                await cn.OpenAsync(cancellationToken);
            }
            return cn;
        }
    }
}
