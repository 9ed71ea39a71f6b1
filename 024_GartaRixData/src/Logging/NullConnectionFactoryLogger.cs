/*
 * Connection factory logger that discards every call; use the shared Instance where request
 * logging is not wanted.
 */
using System.Runtime.CompilerServices;

// ReSharper disable HeapView.BoxingAllocation

namespace GartaRix.Data.Logging;

public class NullConnectionFactoryLogger : IConnectionFactoryLogger
{
    public static readonly IConnectionFactoryLogger Instance = new NullConnectionFactoryLogger();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void LogMethodCall(DataSource dataSource, [CallerMemberName] string methodName = default) { }
}
