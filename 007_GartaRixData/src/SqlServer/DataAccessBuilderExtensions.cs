/*
 * Registers the SQL Server bulk processor (as an open generic type), connection factory, command
 * operations and data reader operations on a DataAccessBuilder, returning the builder for
 * chaining.
 */
using GartaRix.Data;

namespace GartaRix.Data.SqlServer
{
    public static class DataAccessBuilderExtensions
    {
        public static DataAccessBuilder AddSqlServer(this DataAccessBuilder builder)
        {
            return builder
                .AddBulkProcessor(typeof(SqlServerBulkProcessor<>))
                .AddConnectionFactory<SqlServerConnectionFactory>()
                .AddCommandOperations<SqlServerCommandOperations>()
                .AddDataReaderOperations<SqlServerDataReaderOperations>();
        }
    }
}
