using System;
using System.Linq;

namespace GartaRix.Data.Mapping
{
    /// <summary>
    /// Describes foreign property metadata information on class mapping.
    /// </summary>
    public class ForeignMap
    {
        /// <summary>
        /// Constructor to ready a foreign mapping description from available properties.
        /// </summary>
        public ForeignMap(ForeignColumnJoin join, Type otherType, string otherTable, string thisKey, string otherKey, string alias, string columnName)
        {
            // Only OtherTable and OtherKey can be changed after construction, and only from inside
            // this assembly.
            OtherType = otherType;
            Join = join;
            OtherTable = otherTable;
            ThisKey = thisKey;
            OtherKey = otherKey;
            Alias = alias;
            // The columnName argument is stored as Name.
            Name = columnName;
        }

        /// <summary>
        /// Type of foreign mapped class.
        /// </summary>
        public Type OtherType { get; }
        /// <summary>
        /// Name of foreign table that type has been mapped.
        /// </summary>
        public string OtherTable { get; internal set; }
        /// <summary>
        /// This key column name.
        /// </summary>
        public string ThisKey { get; }
        /// <summary>
        /// Other key column name.
        /// </summary>
        public string OtherKey { get; internal set; }
        /// <summary>
        /// Join method on database.
        /// </summary>
        public ForeignColumnJoin Join { get; }
        /// <summary>
        /// Column Alias name.
        /// </summary>
        public string Alias { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        public string Name { get; }
    }
}
