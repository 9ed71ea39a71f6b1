/*
 * Lets Dapper map result columns onto an entity through a ClassMap instead of by property name. A
 * column is first matched by mapped column name, then by the same name against AllProperties. A
 * match comes back as a MemberMap that points Dapper at the property's backing field. Constructors
 * are taken straight from the mapped target type.
 */
using System;
using System.Linq;
using System.Reflection;
using Dapper;
using GartaRix.Data.Mapping;

namespace GartaRix.Data.Dapper
{
    public class DapperTypeMapper : SqlMapper.ITypeMap
    {
        private readonly ClassMap _classMap;

        public DapperTypeMapper(ClassMap classMap)
        {
            _classMap = classMap ?? throw new ArgumentNullException(nameof(classMap));
        }

        public ConstructorInfo FindConstructor(string[] names, Type[] types)
        {
            // The names are ignored; only a public constructor whose parameter types exactly match
            // the column types is returned, otherwise null.
            return _classMap.Target.GetConstructor(types);
        }

        public ConstructorInfo FindExplicitConstructor()
        {
            // Takes the first public constructor that reflection returns, and throws if the type
            // has none.
            return _classMap.Target.GetConstructors().First();
        }

        public SqlMapper.IMemberMap GetConstructorParameter(ConstructorInfo constructor, string columnName)
        {
            // Only a column whose name matches a mapped column name gets a parameter map; any
            // other column gets null.
            if (!_classMap.AllPropertiesByColumnName.TryGetValue(columnName, out var property))
            {
                return null;
            }

            return new MemberMap(property);
        }

        public SqlMapper.IMemberMap GetMember(string columnName)
        {
            if (_classMap.AllPropertiesByColumnName.TryGetValue(columnName, out var property))
            {
                return new MemberMap(property);
            }

            if (_classMap.AllProperties.TryGetValue(columnName, out property))
            {
                return new MemberMap(property);
            }

            return null;
        }

        /// <summary>
        /// Carries ColumnName, the property's type and its backing field, so Dapper assigns values
        /// through Field.
        /// </summary>
        private class MemberMap : SqlMapper.IMemberMap
        {
            public MemberMap(PropertyMap map)
            {
                ColumnName = map.ColumnName;
                MemberType = map.Property.PropertyType;
                Field = map.BackingField;
            }

            public string ColumnName { get; }

            public Type MemberType { get; }

            public PropertyInfo Property { get; }

            public FieldInfo Field { get; }

            public ParameterInfo Parameter { get; }
        }
    }
}
