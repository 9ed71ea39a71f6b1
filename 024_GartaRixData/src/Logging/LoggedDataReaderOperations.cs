/*
 * Decorates data reader operations. ReadAsync and NextResultAsync report the reader to the logger
 * and then return the wrapped task, while IsDBNullAsync is forwarded without logging. Both
 * constructor arguments are required, and a null one throws ArgumentNullException.
 */
using System.Data;

// ReSharper disable HeapView.BoxingAllocation

namespace GartaRix.Data.Logging;

/// <summary>
///     Logging data reader operations
/// </summary>
public class LoggedDataReaderOperations : IDataReaderOperations
{
    private readonly IDataReaderOperations _wrappedDataReaderOps;
    private readonly IDataReaderOperationsLogger _logger;

    public LoggedDataReaderOperations(IDataReaderOperations wrappedDataReaderOps, IDataReaderOperationsLogger logger)
    {
        _wrappedDataReaderOps =
            wrappedDataReaderOps ?? throw new ArgumentNullException(nameof(wrappedDataReaderOps));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));;
    }

    public Task<bool> ReadAsync(IDataReader reader, CancellationToken cancellationToken = default)
    {
        // Logged before each advance, so one entry is written per call, including the last call
        // that returns false.
        _logger.LogMethodCall(reader);

        return _wrappedDataReaderOps.ReadAsync(reader, cancellationToken);
    }

    public Task<bool> NextResultAsync(IDataReader reader, CancellationToken cancellationToken = default)
    {
        _logger.LogMethodCall(reader);

        return _wrappedDataReaderOps.NextResultAsync(reader, cancellationToken);
    }

    public Task<bool> IsDBNullAsync(IDataReader reader, int index, CancellationToken cancellationToken = default)
    {
        return _wrappedDataReaderOps.IsDBNullAsync(reader, index, cancellationToken);
    }
}
