/*
 * Wraps another ICommandOperations and reports each command to a logger before running it.
 * ExecuteReaderAsync, ExecuteScalarAsync and ExecuteNonQueryAsync all log synchronously and then
 * return the wrapped task unchanged. The entry is therefore written before execution starts and
 * covers commands that later fail, while an exception thrown by the logger keeps the command from
 * running.
 */
using System.Data;

namespace GartaRix.Data.Logging;

public class LoggedCommandOperations : ICommandOperations
{
    private readonly ICommandOperationsLogger _logger;

    private readonly ICommandOperations _wrappedCommandOperations;


    /// <summary>
    /// Both dependencies are required; a null one throws ArgumentNullException.
    /// </summary>
    public LoggedCommandOperations(ICommandOperations wrappedCommandOperations, ICommandOperationsLogger logger)
    {
        _wrappedCommandOperations =
            wrappedCommandOperations ?? throw new ArgumentNullException(nameof(wrappedCommandOperations));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<IDataReader> ExecuteReaderAsync(IDbCommand cmd, CommandBehavior behavior = CommandBehavior.Default,
        CancellationToken cancellationToken = default)
    {
        _logger.LogMethodCall(cmd);

        return _wrappedCommandOperations.ExecuteReaderAsync(cmd, behavior, cancellationToken);
    }

    public Task<object> ExecuteScalarAsync(IDbCommand cmd, CancellationToken cancellationToken = default)
    {
        _logger.LogMethodCall(cmd);
        return _wrappedCommandOperations.ExecuteScalarAsync(cmd, cancellationToken);
    }

    public Task<int> ExecuteNonQueryAsync(IDbCommand cmd, CancellationToken cancellationToken = default)
    {
        _logger.LogMethodCall(cmd);
        return _wrappedCommandOperations.ExecuteNonQueryAsync(cmd, cancellationToken);
    }
}
