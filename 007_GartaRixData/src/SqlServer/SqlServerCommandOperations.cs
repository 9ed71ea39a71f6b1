/*
 * Runs commands with the async SqlCommand methods when the command is a SqlCommand. Any other
 * IDbCommand falls back to its synchronous method, and the result is returned as an already
 * completed task.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Data.SqlServer
{
    public class SqlServerCommandOperations : ICommandOperations
    {
        public async Task<int> ExecuteNonQueryAsync(IDbCommand cmd, CancellationToken cancellationToken = default)
        {
            // The fallback blocks the calling thread and never observes the cancellation token. A
            // wrapper around a SqlCommand also takes this path, because the type test looks only
            // at the outer object.
            if (cmd is not SqlCommand sqlCmd)
            {
                return cmd.ExecuteNonQuery();
            }
            return await sqlCmd.ExecuteNonQueryAsync(cancellationToken);
        }

        public async Task<IDataReader> ExecuteReaderAsync(IDbCommand cmd, CommandBehavior behavior = CommandBehavior.Default, CancellationToken cancellationToken = default)
        {
            if (cmd is not SqlCommand sqlCmd)
            {
                // The behavior flag is passed through on both paths, so options such as
                // CloseConnection apply either way.
                return cmd.ExecuteReader(behavior);
            }
            return await sqlCmd.ExecuteReaderAsync(behavior, cancellationToken);
        }

        public async Task<object> ExecuteScalarAsync(IDbCommand cmd, CancellationToken cancellationToken = default)
        {
            if (cmd is not SqlCommand sqlCmd)
            {
                return cmd.ExecuteScalar()!;
            }
            return await sqlCmd.ExecuteScalarAsync(cancellationToken);
        }
    }
}
