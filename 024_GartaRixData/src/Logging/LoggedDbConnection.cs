/*
 * Wraps a provider DbConnection so that commands created through it are LoggedDbCommand instances
 * sharing one command logger; every other member forwards to the wrapped connection. Transactions,
 * batches and schema tables come straight from the wrapped connection without wrapping, so
 * commands in a batch are not logged here. Open, close and dispose act on the wrapped connection,
 * which holds the real state.
 */
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Transactions;

namespace GartaRix.Data.Logging;

/// <summary>
///     Logs all data interactions from a particular connection
/// </summary>
public class LoggedDbConnection : DbConnection
{
    private readonly DbConnection _wrappedConnection;
    private readonly IDbCommandLogger _commandLogger;

    /// <summary>
    /// Both arguments are required; a null one throws ArgumentNullException.
    /// </summary>
    public LoggedDbConnection(DbConnection wrappedConnection, IDbCommandLogger commandLogger)
    {
        _wrappedConnection =
            wrappedConnection ?? throw new ArgumentNullException(nameof(wrappedConnection));
        _commandLogger = commandLogger ?? throw new ArgumentNullException(nameof(commandLogger));
    }

    #region BaseMethods

    /// <summary>
    /// The result is the wrapped connection's own transaction object, not a wrapper.
    /// </summary>
    protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel) =>
        _wrappedConnection.BeginTransaction(isolationLevel);

    protected override ValueTask<DbTransaction> BeginDbTransactionAsync(System.Data.IsolationLevel isolationLevel,
        CancellationToken cancellationToken) =>
        _wrappedConnection.BeginTransactionAsync(isolationLevel, cancellationToken);

    public override void ChangeDatabase(string databaseName) => _wrappedConnection.ChangeDatabase(databaseName);

    public override Task ChangeDatabaseAsync(string databaseName, CancellationToken cancellationToken = default) =>
        _wrappedConnection.ChangeDatabaseAsync(databaseName, cancellationToken);

    public override void Close() => _wrappedConnection.Close();

    public override Task CloseAsync() => _wrappedConnection.CloseAsync();

    /// <summary>
    /// Batches come from the wrapped connection, so their commands bypass LoggedDbCommand.
    /// </summary>
    protected override DbBatch CreateDbBatch() => _wrappedConnection.CreateBatch();

    /// <summary>
    /// Left empty, so this wrapper raises nothing itself; handlers hear state changes through
    /// StateChange below, which the wrapped connection raises.
    /// </summary>
    protected override void OnStateChange(StateChangeEventArgs stateChange) { }

    public override void Open() => _wrappedConnection.Open();

    public override Task OpenAsync(CancellationToken cancellationToken) =>
        _wrappedConnection.OpenAsync(cancellationToken);

    public override string ConnectionString
    {
        get => _wrappedConnection.ConnectionString;
        set => _wrappedConnection.ConnectionString = value;
    }

    public override int ConnectionTimeout => _wrappedConnection.ConnectionTimeout;

    public override string Database => _wrappedConnection.Database;

    public override ConnectionState State => _wrappedConnection.State;
    public override bool CanCreateBatch => _wrappedConnection.CanCreateBatch;

    /// <summary>
    /// Handlers attach to the wrapped connection, so the sender they receive is that connection,
    /// not this wrapper.
    /// </summary>
    public override event StateChangeEventHandler? StateChange
    {
        add => _wrappedConnection.StateChange += value;
        remove => _wrappedConnection.StateChange -= value;
    }

    public override string DataSource => _wrappedConnection.DataSource;

    public override string ServerVersion => _wrappedConnection.ServerVersion;

    /// <summary>
    /// The one member that adds behaviour: each command from CreateCommand logs its executions.
    /// </summary>
    protected override DbCommand CreateDbCommand() =>
        new LoggedDbCommand(_wrappedConnection.CreateCommand(), _commandLogger);

    /// <summary>
    /// Async disposal goes only to the wrapped connection; Dispose(bool) below does not run on this
    /// path.
    /// </summary>
    public override ValueTask DisposeAsync() => _wrappedConnection.DisposeAsync();


    public override void EnlistTransaction(Transaction? transaction) =>
        _wrappedConnection.EnlistTransaction(transaction);

    public override DataTable GetSchema() => _wrappedConnection.GetSchema();

    public override DataTable GetSchema(string collectionName) => _wrappedConnection.GetSchema(collectionName);

    public override DataTable GetSchema(string collectionName, string?[] restrictionValues) =>
        _wrappedConnection.GetSchema(collectionName, restrictionValues);

    public override Task<DataTable> GetSchemaAsync(CancellationToken cancellationToken = default) =>
        _wrappedConnection.GetSchemaAsync(cancellationToken);

    public override Task<DataTable> GetSchemaAsync(string collectionName, CancellationToken cancellationToken = default) =>
        _wrappedConnection.GetSchemaAsync(collectionName, cancellationToken);

    public override Task<DataTable> GetSchemaAsync(string collectionName, string?[] restrictionValues,
        CancellationToken cancellationToken = default) =>
        _wrappedConnection.GetSchemaAsync(collectionName, restrictionValues, cancellationToken);

    public override string ToString() => _wrappedConnection.ToString();

    public override ISite Site
    {
        get => _wrappedConnection.Site;
        set => _wrappedConnection.Site = value;
    }

    [Obsolete("This Remoting API is not supported and throws PlatformNotSupportedException.",
        DiagnosticId = "SYSLIB0010", UrlFormat = "https://aka.ms/dotnet-warnings/{0}")]
    public override object InitializeLifetimeService() => _wrappedConnection.InitializeLifetimeService();

    // ReSharper disable once RedundantOverriddenMember
    protected override void Dispose(bool disposing)
    {
        // Disposes the wrapped connection before the base cleanup.
        if (disposing)
        {
            _wrappedConnection.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion
}
