/*
 * Data reader logger that discards every call. Instance is a public static field without readonly,
 * so it can be replaced.
 */
using System.Data;
using System.Runtime.CompilerServices;

// ReSharper disable HeapView.BoxingAllocation

namespace GartaRix.Data.Logging;

public class NullDataReaderOperationsLogger : IDataReaderOperationsLogger
{
    public static IDataReaderOperationsLogger Instance = new NullDataReaderOperationsLogger();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void LogMethodCall(IDataReader reader, [CallerMemberName] string methodName = default) { }
}
