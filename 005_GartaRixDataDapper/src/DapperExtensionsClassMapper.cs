using System;
using System.Reflection;
using DapperExtensions.Mapper;
using GartaRix.Data.Mapping;

namespace GartaRix.Data.Dapper
{
    /// <summary>
    /// The DapperExtensions class map of T, taken from the project's mapping (ClassDescriptor):
    /// table, column names and keys. Foreign, formula and not-mapped columns and properties
    /// without a public setter are not written.
    /// </summary>
    public class DapperExtensionsClassMapper<T> : ClassMapper<T> where T : class
    {
        public DapperExtensionsClassMapper()
        {
            TableName = ClassDescriptor.GetTableName<T>();
            foreach (var column in ClassDescriptor.GetColumns<T>())
            {
                var property = column.Key;
                var ignored = ClassDescriptor.IsForeignColumn(property) || ClassDescriptor.IsFormulaColumn(property)
                    || ClassDescriptor.IsNotMapped(property) || property.GetSetMethod() == null;
                Properties.Add(new DapperExtensions.Mapper.PropertyMap(property, ClassDescriptor.GetColumnName(property), GetKeyType(property), ignored));
            }
        }

        /// <summary>
        /// A key not assigned by the caller is numbered by the database when it is an integer,
        /// made before insert when it is a Guid, and otherwise given by the caller.
        /// </summary>
        private static KeyType GetKeyType(PropertyInfo property)
        {
            if (!ClassDescriptor.IsKey(property))
            {
                return KeyType.NotAKey;
            }

            if (ClassDescriptor.IsKeyAssigned(property))
            {
                return KeyType.Assigned;
            }

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(Guid))
            {
                return KeyType.Guid;
            }

            return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
                ? KeyType.Identity
                : KeyType.Assigned;
        }
    }
}
