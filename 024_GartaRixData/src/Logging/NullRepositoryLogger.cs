/*
 * Repository logger whose three LogMethodCall overloads, for an instance, a query and a query with
 * a return type, all do nothing. The shared Instance serves wherever repository logging is off,
 * and each method is marked for aggressive inlining.
 */
using System.Runtime.CompilerServices;

// ReSharper disable HeapView.BoxingAllocation

namespace GartaRix.Data.Logging;

public class NullRepositoryLogger : IRepositoryLogger
{
    public static readonly IRepositoryLogger Instance = new NullRepositoryLogger();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void LogMethodCall<T>(T instance, string methodName = default) { }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void LogMethodCall<T>(IQuery<T> query, string methodName = default) where T : class, new() { }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void LogMethodCall<T, TReturn>(IQuery<T> query, string methodName = default) where T : class, new() { }
}
