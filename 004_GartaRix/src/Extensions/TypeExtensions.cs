/*
 * Tells whether a type is a closed Nullable<T>: true for int?, false for int.
 */
using System;

namespace GartaRix.Extensions
{
    public static class TypeExtensions
    {
        public static bool IsNullableType(this Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
