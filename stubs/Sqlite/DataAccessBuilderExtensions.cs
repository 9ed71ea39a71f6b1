// Stand-in for 007's AddSqlServer (SQL Server does not run here): registers the SQLite bulk
// processor, connection factory, command operations and data reader operations.
namespace GartaRix.Data.Sqlite
{
    public static class DataAccessBuilderExtensions
    {
        public static DataAccessBuilder AddSqlite(this DataAccessBuilder builder)
        {
            return builder
                .AddBulkProcessor(typeof(SqliteBulkProcessor<>))
                .AddConnectionFactory<SqliteConnectionFactory>()
                .AddCommandOperations<SqliteCommandOperations>()
                .AddDataReaderOperations<SqliteDataReaderOperations>();
        }
    }
}
