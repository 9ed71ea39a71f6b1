using System;
using System.Data;

using GartaRix;

namespace System.Data
{
    /// <summary>
    /// Typed column readers over IDataRecord. A database null becomes default(T), so value types
    /// read as zero or false.
    /// </summary>
    public static class IDataRecordExtensions
    {
        /// <summary>
        /// Gets the column with the specified name and converts it to the provided type.
        /// </summary>
        /// <typeparam name="T">Type to return</typeparam>
        /// <param name="name">Name of column</param>
        public static T Get<T>(this IDataRecord record, string name)
        {
            return Get<T>(record, record.GetOrdinal(name));
        }

        /// <summary>
        /// Gets the column with the specified column index and converts it to the provided type.
        /// </summary>
        /// <typeparam name="T">Type to return</typeparam>
        /// <param name="index">Column index</param>
        public static T Get<T>(this IDataRecord record, int index)
        {
            // Checked before conversion, because DBNull would otherwise be handed to ChangeType.
            if (record.IsDBNull(index)) 
                return default;
            return ConvertEx.ChangeType<T>(record.GetValue(index));
        }
    }
}
