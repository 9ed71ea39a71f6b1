/*
 * Decorates a connection factory so that each connection request is logged and each returned
 * connection is a LoggedDbConnection, whose commands report to the command logger. GetConnection
 * and GetConnectionAsync take the same path: log the data source, get a connection from the
 * wrapped factory and wrap it. On any exception they log it with event id 2000 and rethrow it.
 * Dialect and the two operation objects pass straight through without logging.
 */
using System.Data;
using System.Data.Common;
using GartaRix.Data.SqlGeneration;
using Microsoft.Extensions.Logging;

// ReSharper disable HeapView.BoxingAllocation

namespace GartaRix.Data.Logging;

/// <summary>
///     Logs the data interactions of a connection factory from which connections are acquired
/// </summary>
public class LoggedConnectionFactory : IConnectionFactory
{
    public Dialect Dialect => _wrappedConnectionFactory.Dialect;

    public ICommandOperations CommandOperations => _wrappedConnectionFactory.CommandOperations;
    public IDataReaderOperations DataReaderOperations => _wrappedConnectionFactory.DataReaderOperations;

    private readonly IConnectionFactoryLogger _connectionlogger;
    private readonly IConnectionFactory _wrappedConnectionFactory;
    private readonly IDbCommandLogger _commandLogger;

    private readonly ILogger<LoggedConnectionFactory> _logger;

    public LoggedConnectionFactory(IConnectionFactory wrappedConnectionFactory,
        IConnectionFactoryLogger connectionlogger,
        IDbCommandLogger commandLogger,
        ILogger<LoggedConnectionFactory> logger)
    {
        _wrappedConnectionFactory =
            wrappedConnectionFactory ?? throw new ArgumentNullException(nameof(wrappedConnectionFactory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _commandLogger = commandLogger ?? throw new ArgumentNullException(nameof(commandLogger));
        _connectionlogger = connectionlogger;
    }

    public async Task<IDbConnection> GetConnectionAsync(DataSource dataSource, bool open = true,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // A null data source is logged as DataSource.Default, but the wrapped factory still
            // receives the original argument.
            _connectionlogger
                .LogMethodCall(dataSource ?? DataSource.Default);

            // The cast needs the wrapped factory to return a DbConnection; any other IDbConnection
            // raises InvalidCastException, which the catch below logs and rethrows.
            return new LoggedDbConnection(
                (DbConnection)await _wrappedConnectionFactory.GetConnectionAsync(dataSource,
                    open,
                    cancellationToken),
                _commandLogger);
        }
        catch (Exception exception)
        {
            // The bare throw keeps the original stack trace after logging.
            _logger.LogError(2000, exception, exception.Message);
            throw;
        }
    }

    public IDbConnection GetConnection(DataSource dataSource,
        bool open = true)
    {
        try
        {
            // Same order as the async path: log the request, get the connection, wrap it for
            // command logging.
            _connectionlogger
                .LogMethodCall(dataSource ?? DataSource.Default);

            return new LoggedDbConnection(
                (DbConnection)_wrappedConnectionFactory.GetConnection(dataSource,
                    open),
                _commandLogger);
        }
        catch (Exception exception)
        {
            _logger.LogError(2000, exception, exception.Message);
            throw;
        }
    }
}
