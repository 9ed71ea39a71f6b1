/*
 * Runs reader steps with the async SqlDataReader methods when the reader is a SqlDataReader. Any
 * other IDataReader falls back to its synchronous Read, NextResult or IsDBNull, and the
 * cancellation token goes unused.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Data.SqlServer
{
    public class SqlServerDataReaderOperations : IDataReaderOperations
    {
        public async Task<bool> ReadAsync(IDataReader reader, CancellationToken cancellationToken = default)
        {
            // A reader that wraps a SqlDataReader, such as a profiled one, is not itself a
            // SqlDataReader, so it takes the synchronous path.
            if (reader is not SqlDataReader sqlReader)
            {
                return reader.Read();
            }
            return await sqlReader.ReadAsync(cancellationToken);
        }

        /// <summary>
        /// Moves to the next result set of a multi-statement batch. False means no result set is
        /// left.
        /// </summary>
        public async Task<bool> NextResultAsync(IDataReader reader, CancellationToken cancellationToken = default)
        {
            if (reader is not SqlDataReader sqlReader)
            {
                return reader.NextResult();
            }
            return await sqlReader.NextResultAsync(cancellationToken);
        }

        /// <summary>
        /// The index is passed unchanged to the reader on both paths.
        /// </summary>
        public async Task<bool> IsDBNullAsync(IDataReader reader, int index, CancellationToken cancellationToken = default)
        {
            if (reader is not SqlDataReader sqlReader)
            {
                return reader.IsDBNull(index);
            }
            return await sqlReader.IsDBNullAsync(index, cancellationToken);
        }
    }
}
