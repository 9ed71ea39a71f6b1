/*
 * Declares logging hooks, one for each layer: repository, command, connection factory, command
 * operations and reader operations. Where methodName carries CallerMemberName, the compiler fills
 * in the calling member's name when the argument is omitted.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace GartaRix.Data.Logging;

public interface IRepositoryLogger
{
    void LogMethodCall<T>(T instance, [CallerMemberName] string methodName = default);
    void LogMethodCall<T>(IQuery<T> query, [CallerMemberName] string methodName = default) where T : class, new();
}

public interface IDbCommandLogger
{
    /// <summary>
    /// This methodName has no CallerMemberName attribute, so it stays null unless the caller passes
    /// it.
    /// </summary>
    void LogCommand(DbCommand command, string methodName = null);
}

public interface IConnectionFactoryLogger
{
    void LogMethodCall(DataSource dataSource, [CallerMemberName] string methodName = default);
}

public interface ICommandOperationsLogger
{
    void LogMethodCall(IDbCommand command, [CallerMemberName] string methodName = default);
}

public interface IDataReaderOperationsLogger
{
    void LogMethodCall(IDataReader reader, [CallerMemberName] string methodName = default);
}
