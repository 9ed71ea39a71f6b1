/*
 * Command logger whose LogCommand does nothing, for use where commands need no logging.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;

// ReSharper disable HeapView.BoxingAllocation

namespace GartaRix.Data.Logging;

public class NullDbCommandLogger : IDbCommandLogger
{
    public static IDbCommandLogger Instance = new NullDbCommandLogger();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void LogCommand(DbCommand command, string methodName = null) { }
}
