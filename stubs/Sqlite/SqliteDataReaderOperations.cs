// Stand-in for 007's SqlServerDataReaderOperations (SQL Server does not run here): the same calls
// for SQLite readers.
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace GartaRix.Data.Sqlite
{
    public class SqliteDataReaderOperations : IDataReaderOperations
    {
        public async Task<bool> ReadAsync(IDataReader reader, CancellationToken cancellationToken = default)
        {
            if (reader is not SqliteDataReader sqliteReader)
            {
                return reader.Read();
            }
            return await sqliteReader.ReadAsync(cancellationToken);
        }

        public async Task<bool> NextResultAsync(IDataReader reader, CancellationToken cancellationToken = default)
        {
            if (reader is not SqliteDataReader sqliteReader)
            {
                return reader.NextResult();
            }
            return await sqliteReader.NextResultAsync(cancellationToken);
        }

        public async Task<bool> IsDBNullAsync(IDataReader reader, int index, CancellationToken cancellationToken = default)
        {
            if (reader is not SqliteDataReader sqliteReader)
            {
                return reader.IsDBNull(index);
            }
            return await sqliteReader.IsDBNullAsync(index, cancellationToken);
        }
    }
}
