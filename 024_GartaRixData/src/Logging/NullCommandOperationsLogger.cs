/*
 * No-op command operations logger; Instance is one shared object for use where execution logging
 * is not wanted.
 */
using System.Data;
using System.Runtime.CompilerServices;

// ReSharper disable HeapView.BoxingAllocation

namespace GartaRix.Data.Logging;

public class NullCommandOperationsLogger : ICommandOperationsLogger
{
    public static readonly ICommandOperationsLogger Instance = new NullCommandOperationsLogger();

    public void LogMethodCall(IDbCommand command, [CallerMemberName] string methodName = default) { }
}
