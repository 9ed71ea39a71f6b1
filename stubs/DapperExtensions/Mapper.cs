// Stand-in for DapperExtensions.Mapper (the DapperExtensions package is not served): the class
// map a mapper type given to Configure fills in, read by Insert, Update and Delete.
using System.Collections.Generic;
using System.Reflection;

namespace DapperExtensions.Mapper
{
    public enum KeyType
    {
        /// <summary>Not a key.</summary>
        NotAKey,
        /// <summary>Numbered by the database; read back after insert.</summary>
        Identity,
        /// <summary>A Guid made before insert when empty.</summary>
        Guid,
        /// <summary>Given by the caller.</summary>
        Assigned
    }

    public class PropertyMap
    {
        public PropertyMap(PropertyInfo propertyInfo, string columnName, KeyType keyType, bool ignored)
        {
            PropertyInfo = propertyInfo;
            ColumnName = columnName;
            KeyType = keyType;
            Ignored = ignored;
        }

        public PropertyInfo PropertyInfo { get; }
        public string ColumnName { get; }
        public KeyType KeyType { get; }

        /// <summary>
        /// Not written by Insert or Update.
        /// </summary>
        public bool Ignored { get; }
    }

    public interface IClassMapper
    {
        string TableName { get; }
        IList<PropertyMap> Properties { get; }
    }

    /// <summary>
    /// Base of a mapper for T; a subclass sets the table name and adds the property maps.
    /// </summary>
    public class ClassMapper<T> : IClassMapper where T : class
    {
        public string TableName { get; protected set; }
        public IList<PropertyMap> Properties { get; } = new List<PropertyMap>();
    }
}
