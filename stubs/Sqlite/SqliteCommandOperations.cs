// Stand-in for 007's SqlServerCommandOperations (SQL Server does not run here): the same calls
// for SQLite commands.
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace GartaRix.Data.Sqlite
{
    public class SqliteCommandOperations : ICommandOperations
    {
        public async Task<int> ExecuteNonQueryAsync(IDbCommand cmd, CancellationToken cancellationToken = default)
        {
            if (cmd is not SqliteCommand sqliteCmd)
            {
                return cmd.ExecuteNonQuery();
            }
            return await sqliteCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        public async Task<IDataReader> ExecuteReaderAsync(IDbCommand cmd, CommandBehavior behavior = CommandBehavior.Default, CancellationToken cancellationToken = default)
        {
            if (cmd is not SqliteCommand sqliteCmd)
            {
                return cmd.ExecuteReader(behavior);
            }
            return await sqliteCmd.ExecuteReaderAsync(behavior, cancellationToken);
        }

        public async Task<object> ExecuteScalarAsync(IDbCommand cmd, CancellationToken cancellationToken = default)
        {
            if (cmd is not SqliteCommand sqliteCmd)
            {
                return cmd.ExecuteScalar();
            }
            return await sqliteCmd.ExecuteScalarAsync(cancellationToken);
        }
    }
}
