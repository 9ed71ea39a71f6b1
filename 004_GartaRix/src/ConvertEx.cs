using System.Runtime.CompilerServices;

namespace GartaRix
{
    /// <summary>
    /// Type conversion that also handles nullable targets and enums, which Convert.ChangeType alone
    /// does not.
    /// </summary>
    public static class ConvertEx
    {
        /// <summary>
        /// Converts the value to the specified type.
        /// </summary>
        /// <typeparam name="T">The Destination Type.</typeparam>
        /// <param name="value">The Value to be Converted.</param>
        /// <returns><typeparamref name="T"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T ChangeType<T>(object value) => (T) ChangeType(value, typeof(T));
        
        /// <summary>Returns an object of the specified type and whose value is equivalent to the specified object.</summary>
        /// <param name="value">An object that implements the <see langword="System.IConvertible" /> interface.</param>
        /// <param name="targetType">The type of object to return.</param>
        /// <returns>An object whose type is <paramref name="targetType"/> and whose value is equivalent to <paramref name="value"/>.
        /// Enum types are parsed from strings or converted from their underlying values. This method returns <see langword="null" /> if <paramref name="value"/>
        /// is <see langword="null" /> and <paramref name="targetType"/> is a reference type or a nullable type. It throws
        /// <see cref="System.InvalidCastException"/> if <paramref name="value"/> is <see langword="null" />
        /// and <paramref name="targetType"/> is a non-nullable value type.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object ChangeType(object value, System.Type targetType)
        {
            // A null value is valid only for targets that can hold null.
            if (value == null)
            {
                // A type is nullable when GetUnderlyingType returns non-null, or when it is a
                // reference type.
                if (!(System.Nullable.GetUnderlyingType(targetType) == null) ||
                    !targetType.IsValueType) return null;
                throw new System.InvalidCastException("Cannot convert null to non-nullable type.");
            }

            // Nullable targets are unwrapped so that int? converts as int, for example.
            System.Type underlyingType = System.Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlyingType.IsEnum)
            {
                string str = value as string;
                // Strings are parsed by enum member name, ignoring case; any other value is
                // treated as the underlying integer.
                if (str != null)
                    return System.Enum.Parse(underlyingType, str, true);
                return System.Enum.ToObject(underlyingType, value);
            }

            return System.Convert.ChangeType(value, underlyingType);
        }

    }
}
