using GartaRix.Data;
using GartaRix.Data.Mapping;
using GartaRix.Data.DmlQueries;
using GartaRix.Data.Mapping.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fasterflect;
using GartaRix.Reflection;

namespace GartaRix.Data.Mapping
{
    /// <summary>
    /// Describes additional properties for a type persisted to a table.
    /// </summary>
    public static class ClassDescriptor
    {
        /// <summary>
        /// Mapping provider
        /// </summary>
        private static IMappingProvider _mappingProvider = new AttributeMappingProvider(Array.Empty<Assembly>());

        /// <summary>
        /// Changes the underlying mapping provider.
        /// </summary>
        /// <param name="mappingProvider">A <see cref="IMappingProvider"/> instance.</param>
        public static void SetMappingProvider(IMappingProvider mappingProvider)
        {
            // The provider is swapped without locking; every later static call reads whichever
            // instance was stored last, so set it before concurrent use begins.
            _mappingProvider = mappingProvider;
        }

        /// <summary>
        /// Exposes the current provider so callers can reach members not wrapped here.
        /// </summary>
        public static IMappingProvider MappingProvider => _mappingProvider;

        #region Common methods

        /// <summary>
        /// Gets the class mapping description for specified type.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Mapping description for specified type.</returns>
        public static ClassMap GetClassMap(Type type)
        {
            // All lookups below delegate to the current provider, so their results change when
            // SetMappingProvider is called.
            return _mappingProvider.GetClassMap(type);
        }

        /// <summary>
        /// Gets the schema for given type.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>The schema that type belongs to.</returns>
        public static string GetSchema(Type type)
        {
            return _mappingProvider.GetSchema(type);
        }

        /// <summary>
        /// Gets the table name for given type.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Database name that type uses to map.</returns>
        public static string GetTableName(Type type)
        {
            return _mappingProvider.GetTableName(type);
        }

        /// <summary>
        /// Gets the column name for given property.
        /// </summary>
        /// <param name="propertyInfo">Property in class mapping description.</param>
        /// <returns>Database name that type uses to map.</returns>
        public static string GetColumnName(PropertyInfo propertyInfo)
        {
            return _mappingProvider.GetColumnName(propertyInfo);
        }

        /// <summary>
        /// Gets the formula for given property.
        /// </summary>
        /// <param name="propertyInfo">Property in class mapping description.</param>
        /// <returns>Formula of the given property.</returns>
        public static string GetFormula(PropertyInfo propertyInfo)
        {
            return _mappingProvider.GetFormula(propertyInfo);
        }

        /// <summary>
        /// Gets the primary key property.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Primary key property for given type.</returns>
        public static PropertyInfo GetKeyProperty(Type type)
        {
            return _mappingProvider.GetKeyProperty(type);
        }

        /// <summary>
        /// Gets the primary key column name.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Primary key column name, or null if there is no single key property.</returns>
        public static string GetKeyColumnName(Type type)
        {
            // GetKeyProperty may return null, for example when the type has no key or more than
            // one key, and then this method returns null rather than throwing.
            var propInfo = GetKeyProperty(type);
            if (propInfo != null)
                return GetColumnName(propInfo);
            return null;
        }

        /// <summary>
        /// Gets formula properties for given type.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Formula property mappings of the type.</returns>
        public static IEnumerable<PropertyInfo> GetFormulaProperties(Type type)
        {
            return _mappingProvider.GetFormulaProperties(type);
        }

        /// <summary>
        /// Gets foreign properties for given type.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Foreign property mappings of the type.</returns>
        public static IEnumerable<PropertyInfo> GetForeignProperties(Type type)
        {
            return _mappingProvider.GetForeignProperties(type);
        }

        /// <summary>
        /// Gets not mapped properties for transient fields.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Not mapped properties for transient fields.</returns>
        public static IEnumerable<PropertyInfo> GetNotMappedProperties(Type type)
        {
            return _mappingProvider.GetNotMappedProperties(type);
        }

        /// <summary>
        /// Gets read-only mapped properties for given type.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Read-only property mappings of the type.</returns>
        public static IEnumerable<PropertyInfo> GetReadOnlyProperties(Type type)
        {
            return _mappingProvider.GetReadOnlyProperties(type);
        }

        /// <summary>
        /// Returns true if the type has multiple primary key columns.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>True/false depending the key count.</returns>
        public static bool HasMultipleKeys(Type type)
        {
            return _mappingProvider.HasMultipleKeys(type);
        }

        /// <summary>
        /// Checks the key status.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info</param>
        /// <returns>Returns true if property is marked as primary key.</returns>
        public static bool IsKey(PropertyInfo propertyInfo)
        {
            return _mappingProvider.IsKey(propertyInfo);
        }

        /// <summary>
        /// Checks if primary key is assigned manually.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info</param>
        /// <returns>Returns true if key is assigned manually.</returns>
        public static bool IsKeyAssigned(PropertyInfo propertyInfo)
        {
            return _mappingProvider.IsKeyAssigned(propertyInfo);
        }

        /// <summary>
        /// Checks if primary key is assigned by trigger.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info</param>
        /// <returns>Returns true if key is assigned by trigger.</returns>
        public static bool IsKeyAssignedByTrigger(PropertyInfo propertyInfo)
        {
            return _mappingProvider.IsKeyAssignedByTrigger(propertyInfo);
        }

        /// <summary>
        /// Checks the mapping status of a property.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info</param>
        /// <returns>Returns true if property is marked as not mapped.</returns>
        public static bool IsNotMapped(PropertyInfo propertyInfo)
        {
            return _mappingProvider.IsNotMapped(propertyInfo);
        }

        /// <summary>
        /// Checks if the property is mapped as a foreign column.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info</param>
        /// <returns>Returns true if property is marked as foreign field.</returns>
        public static bool IsForeignColumn(PropertyInfo propertyInfo)
        {
            return _mappingProvider.IsForeignColumn(propertyInfo);
        }

        /// <summary>
        /// Gets the foreign column mapping for given property.
        /// </summary>
        /// <param name="propertyInfo">Property in class mapping description.</param>
        /// <returns>Foreign map for given property.</returns>
        public static ForeignMap GetForeignColumn(PropertyInfo propertyInfo)
        {
            return _mappingProvider.GetForeignColumn(propertyInfo);
        }

        /// <summary>
        /// Checks if the property is mapped as a formula column.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info</param>
        /// <returns>Returns true if property is marked as formula column.</returns>
        public static bool IsFormulaColumn(PropertyInfo propertyInfo)
        {
            return _mappingProvider.IsFormulaColumn(propertyInfo);
        }

        /// <summary>
        /// Gets the native data type for given property.
        /// </summary>
        /// <param name="propertyInfo">Property in class mapping description.</param>
        /// <returns>Native database type for given property.</returns>
        public static string NativeDataType(PropertyInfo propertyInfo)
        {
            return _mappingProvider.NativeDataType(propertyInfo);
        }

        #endregion Common methods

        /// <summary>
        /// Provides a value to primary key property.
        /// </summary>
        /// <param name="instance">An entity instance.</param>
        /// <returns>Object value of primary key property value.</returns>
        public static object GetKeyValue(object instance)
        {
            // Only this method and GetColumnsWithValues work on instances; a null instance is
            // rejected here before GetType is called.
            if (instance == null) throw new ArgumentNullException("instance");
            PropertyInfo propInfo = GetKeyProperty(instance.GetType());
            // With no single key property the instance itself stands in for its key, so the
            // returned value may be the whole entity.
            if (propInfo == null) return instance;
            // The value is read by property name through Fasterflect, so a key property hidden by
            // a same-named member resolves by name, not by the PropertyInfo.
            return instance.GetPropertyValue(propInfo.Name);
        }

        /// <summary>
        /// Gets the all mapped columns for given type.
        /// </summary>
        /// <param name="type">Client entity type.</param>
        /// <returns>Dictionary of properties and column names.</returns>
        public static IDictionary<PropertyInfo, string> GetColumns(Type type)
        {
            return _mappingProvider.GetColumns(type);
        }

        /// <summary>
        /// Gets the all mapped columns and current values for given instance.
        /// </summary>
        /// <param name="instance">An entity instance.</param>
        /// <param name="includeKey">True if key column required to include.</param>
        /// <returns>Dictionary of columns and current values.</returns>
        public static IDictionary<string, object> GetColumnsWithValues(object instance, bool includeKey = false)
        {
            // A null instance throws NullReferenceException here, unlike GetKeyValue, which throws
            // ArgumentNullException.
            Type type = instance.GetType();
            Dictionary<string, object> columnsWithValues = new Dictionary<string, object>();
            // Only public instance properties are considered, and the scan uses the runtime type,
            // so properties added by a subclass are included.
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo property in properties)
            {
                // Omit the property from results if it's a KEY with [key assigned] mark!
                string columnName = GetColumnName(property);
                // A property is kept only if it has a column name, is writable with a public
                // setter, and is neither foreign, formula nor not-mapped; a key is kept only when
                // includeKey is true or the key is assigned manually, since otherwise the database
                // supplies it.
                if (columnName != null && (!IsKey(property) || includeKey || IsKeyAssigned(property)) && !IsForeignColumn(property) && !IsFormulaColumn(property) && !IsNotMapped(property) && property.CanWrite && property.GetSetMethod() != null)
                {
                    // Null values are kept and added under their column name, so a saved row can
                    // clear a column.
                    object val = property.GetValue(instance);

                    // Enums are stored as their underlying integer, e.g. an int-backed enum value
                    // with numeric value 2 becomes the boxed int 2, so the database driver never
                    // sees an enum type.
                    if (val != null && val.GetType().IsEnum)
                    {
                        val = Convert.ChangeType(val, Enum.GetUnderlyingType(val.GetType()));
                    }
                    else if (val is SqlFormula formula)
                    {
                        // A SqlFormula value is replaced by its formula text, so the column
                        // receives that string rather than the wrapper object.
                        val = formula.Formula;
                    }

                    // Add throws ArgumentException if two properties map to the same column name.
                    columnsWithValues.Add(columnName, val);
                }
            }
            return columnsWithValues;
        }

        /// <summary>
        /// Returns if property is nullable.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info.</param>
        /// <returns>True/false depending if nullable or not.</returns>
        public static bool? IsNullable(PropertyInfo propertyInfo)
        {
            return _mappingProvider.IsNullable(propertyInfo);
        }

        /// <summary>
        /// Returns the length of the column represented by the property.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info.</param>
        /// <returns>The length of the column.</returns>
        public static int? Length(PropertyInfo propertyInfo)
        {
            return _mappingProvider.Length(propertyInfo);
        }

        /// <summary>
        /// Returns the order of the column represented by the property.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info.</param>
        /// <returns>The order of the column for result sets.</returns>
        public static int? Order(PropertyInfo propertyInfo)
        {
            return _mappingProvider.Order(propertyInfo);
        }

        /// <summary>
        /// Returns the order direction of the column represented by the property.
        /// </summary>
        /// <param name="propertyInfo">Mapped property info.</param>
        /// <returns>The direction of order for the column in result sets.</returns>
        public static OrderColumnDirection? OrderDirection(PropertyInfo propertyInfo)
        {
            return _mappingProvider.OrderDirection(propertyInfo);
        }

        #region Generic-bound methods

        /// <summary>
        /// Gets the class mapping description for specified type.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <returns>Mapping description for specified type.</returns>
        public static ClassMap GetClassMap<T>()
        {
            return GetClassMap(typeof(T));
        }

        /// <summary>
        /// Gets the schema for given type.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <returns>The schema that type belongs to.</returns>
        
        public static string GetSchema<T>()
        {
            return GetSchema(typeof(T));
        }

        /// <summary>
        /// Gets the table name for given type.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <returns>Database name that type uses to map.</returns>
        
        public static string GetTableName<T>()
        {
            return GetTableName(typeof(T));
        }

        /// <summary>
        /// Gets the column name for given property as member expression.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <param name="memberExpression">A <see cref="System.Linq.Expressions.MemberExpression"/> object that refers a property in class mapping description.</param>
        /// <returns>Column name that property uses to map.</returns>
        
        public static string GetColumnName<T>(System.Linq.Expressions.Expression<Func<T, object>> memberExpression)
        {
            // A member expression that does not resolve to a property yields null, which is then
            // passed on to the provider.
            return GetColumnName(MemberInfoUtils.GetMemberInfo<T, object>(memberExpression) as PropertyInfo);
        }

        /// <summary>
        /// Gets the primary key column name.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <returns>Primary key column name.</returns>
        
        public static string GetKeyColumnName<T>()
        {
            return GetKeyColumnName(typeof(T));
        }

        /// <summary>
        /// Returns true if the type has multiple primary key columns.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <returns>True/false depending the key count.</returns>
        
        public static bool HasMultipleKeys<T>()
        {
            return HasMultipleKeys(typeof(T));
        }

        /// <summary>
        /// Checks the key status.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <param name="memberExpression">Member expression on the type.</param>
        /// <returns>Returns true if property is marked as primary key.</returns>
        
        public static bool IsKey<T>(System.Linq.Expressions.Expression<Func<T, object>> memberExpression)
        {
            return IsKey(MemberInfoUtils.GetMemberInfo<T, object>(memberExpression) as PropertyInfo);
        }

        /// <summary>
        /// Checks if primary key is assigned manually.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <param name="memberExpression">Member expression on the type.</param>
        /// <returns>Returns true if key is assigned manually.</returns>
        
        public static bool IsKeyAssigned<T>(System.Linq.Expressions.Expression<Func<T, object>> memberExpression)
        {
            return IsKeyAssigned(MemberInfoUtils.GetMemberInfo<T, object>(memberExpression) as PropertyInfo);
        }

        /// <summary>
        /// Checks the mapping status of a property.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <param name="memberExpression">Member expression on the type.</param>
        /// <returns>Returns true if property is marked as not mapped.</returns>
        
        public static bool IsNotMapped<T>(System.Linq.Expressions.Expression<Func<T, object>> memberExpression)
        {
            return IsNotMapped(MemberInfoUtils.GetMemberInfo<T, object>(memberExpression) as PropertyInfo);
        }

        /// <summary>
        /// Checks if the property is mapped as a foreign column.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <param name="memberExpression">Member expression on the type.</param>
        /// <returns>Returns true if property is marked as foreign column.</returns>
        
        public static bool IsForeignColumn<T>(System.Linq.Expressions.Expression<Func<T, object>> memberExpression)
        {
            return IsForeignColumn(MemberInfoUtils.GetMemberInfo<T, object>(memberExpression) as PropertyInfo);
        }

        /// <summary>
        /// Checks if the property is mapped as a formula column.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <param name="memberExpression">Member expression on the type.</param>
        /// <returns>Returns true if property is marked as formula column.</returns>
        
        public static bool IsFormulaColumn<T>(System.Linq.Expressions.Expression<Func<T, object>> memberExpression)
        {
            return IsFormulaColumn(MemberInfoUtils.GetMemberInfo<T, object>(memberExpression) as PropertyInfo);
        }

        /// <summary>
        /// Gets the all mapped columns for given type.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <returns>Dictionary of properties and column names.</returns>
        
        public static IDictionary<PropertyInfo, string> GetColumns<T>()
        {
            return GetColumns(typeof(T));
        }

        /// <summary>
        /// Gets foreign properties for given type.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <returns>Foreign property mappings of the type.</returns>
        
        public static IEnumerable<PropertyInfo> GetForeignProperties<T>()
        {
            return GetForeignProperties(typeof(T));
        }

        /// <summary>
        /// Returns if property is nullable.
        /// </summary>
        /// <typeparam name="T">Client entity type.</typeparam>
        /// <param name="memberExpression">Member expression on the type.</param>
        /// <returns>True/false depending if nullable or not.</returns>
        
        public static bool? IsNullable<T>(System.Linq.Expressions.Expression<Func<T, object>> memberExpression)
        {
            return IsNullable(MemberInfoUtils.GetMemberInfo<T, object>(memberExpression) as PropertyInfo);
        }

        #endregion Generic-bound methods
    }
}
