/*
 * Turns a reader's row-by-row asynchronous reads into an async stream, advancing each row through
 * the supplied operations object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using System.Data;
using System.Threading;

namespace GartaRix.Data
{
    public static class IDataReaderOperationsExtensions
    {
        public static async IAsyncEnumerable<IDataRecord> EnumerateRecordsAsync(
            this IDataReaderOperations operations,
            IDataReader reader,
            [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken)
        ) {
            while (await operations.ReadAsync(reader, cancellationToken)) {
                // A row that was already read is dropped rather than yielded if cancellation
                // arrived during that read.
                if (cancellationToken.IsCancellationRequested) {
                    break;
                }
                // The reader itself is yielded, not a copy, so a record's values are only valid
                // until the consumer asks for the next one.
                yield return reader;
            }
        }
    }
}
