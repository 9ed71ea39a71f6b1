/*
 * Tells whether a type is Nullable<T>, so callers can unwrap it to its underlying type.
 */
using System;

namespace GartaRix.Data.SqlGeneration
{
    internal static class TypeExtensions
    {
        internal static bool IsNullableType(this Type type) {
            // For example, typeof(int?) gives true, while typeof(int) and typeof(string) give
            // false.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
