/*
 * Wraps a provider DbCommand so that each execution is reported to a command logger, while every
 * other member forwards to the wrapped command. The sync and async reader, non-query and scalar
 * paths all log first and then execute. ToString renders the text with parameter names and values.
 * It masks any name found in a static, case-insensitive set unless DisplaySensitiveParameters is
 * true, and both the set and the flag are shared by every instance.
 */
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Data.Logging;

public class LoggedDbCommand : DbCommand
{
    private static ISet<string> _sensitiveParameters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "@password",
        "@passwordsalt"
    };

    private readonly DbCommand _wrappedCommand;
    private readonly IDbCommandLogger _commandLogger;

    public LoggedDbCommand(DbCommand command, IDbCommandLogger commandLogger)
    {
        _wrappedCommand = command ?? throw new ArgumentNullException(nameof(command));
        _commandLogger = commandLogger;
    }

    /// <summary>
    /// Static, so turning it on unmasks values in the ToString output of every instance.
    /// </summary>
    public static bool DisplaySensitiveParameters { get; set; }


    public static void AddSensitiveParameter(string parameterName)
    {
        if (string.IsNullOrWhiteSpace(parameterName))
        {
            return;
        }

        if (parameterName[0] != '@')
        {
            parameterName = '@' + parameterName;
        }

        _sensitiveParameters.Add(parameterName);
    }

    /// <summary>
    /// Normalizes like AddSensitiveParameter, so either spelling removes the stored entry.
    /// </summary>
    public static void RemoveSensitiveParameter(string parameterName)
    {
        if (string.IsNullOrWhiteSpace(parameterName))
        {
            return;
        }

        if (parameterName[0] != '@')
        {
            parameterName = '@' + parameterName;
        }

        _sensitiveParameters.Remove(parameterName);
    }

    /// <summary>
    /// Also removes the two built-in names, leaving nothing masked until names are added again.
    /// </summary>
    public static void ClearSensitiveParameters()
    {
        _sensitiveParameters.Clear();
    }

    #region BaseMethods

    public override void Cancel() => _wrappedCommand.Cancel();

    /// <summary>
    /// Parameters are created by the wrapped provider command, so they are of its type.
    /// </summary>
    protected override DbParameter CreateDbParameter() => _wrappedCommand.CreateParameter();

    /// <summary>
    /// Goes straight to the wrapped command; this wrapper's Dispose(bool) is not run on the async
    /// path.
    /// </summary>
    public override ValueTask DisposeAsync() => _wrappedCommand.DisposeAsync();

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
        // Passes this wrapper rather than the wrapped command, and logs before executing, so
        // commands that fail are still logged.
        _commandLogger.LogCommand(this);

        return _wrappedCommand.ExecuteReader(behavior);
    }

    protected override Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior,
        CancellationToken cancellationToken)
    {
        _commandLogger.LogCommand(this);

        return _wrappedCommand.ExecuteReaderAsync(behavior, cancellationToken);
    }

    public override int ExecuteNonQuery()
    {
        _commandLogger.LogCommand(this);

        return _wrappedCommand.ExecuteNonQuery();
    }

    public override object ExecuteScalar()
    {
        _commandLogger.LogCommand(this);

        return _wrappedCommand.ExecuteScalar();
    }

    public override void Prepare() => _wrappedCommand.Prepare();

    public override string CommandText
    {
        get => _wrappedCommand.CommandText;
        set => _wrappedCommand.CommandText = value;
    }

    public override int CommandTimeout
    {
        get => _wrappedCommand.CommandTimeout;
        set => _wrappedCommand.CommandTimeout = value;
    }

    public override CommandType CommandType
    {
        get => _wrappedCommand.CommandType;
        set => _wrappedCommand.CommandType = value;
    }

    public override UpdateRowSource UpdatedRowSource
    {
        get => _wrappedCommand.UpdatedRowSource;
        set => _wrappedCommand.UpdatedRowSource = value;
    }

    /// <summary>
    /// Reads and writes the wrapped command's own connection, which this class does not wrap.
    /// </summary>
    protected override DbConnection DbConnection
    {
        get => _wrappedCommand.Connection;
        set => _wrappedCommand.Connection = value;
    }

    protected override DbParameterCollection DbParameterCollection => _wrappedCommand.Parameters;

    protected override DbTransaction DbTransaction
    {
        get => _wrappedCommand.Transaction;
        set => _wrappedCommand.Transaction = value;
    }

    public override bool DesignTimeVisible
    {
        get => _wrappedCommand.DesignTimeVisible;
        set => _wrappedCommand.DesignTimeVisible = value;
    }

    public override Task PrepareAsync(CancellationToken cancellationToken = default) =>
        _wrappedCommand.PrepareAsync(cancellationToken);

    public override Task<object> ExecuteScalarAsync(CancellationToken cancellationToken)
    {
        _commandLogger.LogCommand(this);

        return _wrappedCommand.ExecuteScalarAsync(cancellationToken);
    }

    public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
    {
        _commandLogger.LogCommand(this);

        return _wrappedCommand.ExecuteNonQueryAsync(cancellationToken);
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append(CommandText);

        if (Parameters.Count > 0)
        {
            sb.Append(" [ ");
            foreach (DbParameter parameter in Parameters)
            {
                // An empty ParameterName is shown as "@".
                var name = parameter.ParameterName.StartsWith('@') ? parameter.ParameterName : '@' + parameter.ParameterName;
                var value = parameter.Value;

                // The check uses the '@'-prefixed name, matching how the set stores names.
                if (!DisplaySensitiveParameters && _sensitiveParameters.Contains(name))
                {
                    value = "********";
                }

                sb.Append($"{name} = {value}, ");
            }

            // Drops the trailing ", " after the last parameter; reached only when at least one
            // parameter was written.
            sb.Remove(sb.Length - 2, 2);
            sb.Append(" ]");
        }

        return sb.ToString();
    }

    public override ISite Site
    {
        get => _wrappedCommand.Site;
        set => _wrappedCommand.Site = value;
    }

    [Obsolete("This Remoting API is not supported and throws PlatformNotSupportedException.",
        DiagnosticId = "SYSLIB0010", UrlFormat = "https://aka.ms/dotnet-warnings/{0}")]
    public override object InitializeLifetimeService() => _wrappedCommand.InitializeLifetimeService();

    // ReSharper disable once RedundantOverriddenMember
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _wrappedCommand.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion
}
