/*
 * Builds ClassMap descriptions of entity classes by reading mapping attributes through reflection.
 * GetAllClassMaps finds candidate classes with IsAssignableClass, either in the assemblies given
 * to the constructor or in every loaded assembly when that array is null, and passes each one to
 * GetClassMap. GetClassMap builds a map once per type and keeps it in a concurrent cache, asking
 * per-property helpers such as GetColumnName, IsKey and GetForeignColumn for each field of every
 * PropertyMap. Those helpers, and type-level ones such as GetTableName, read attributes afresh on
 * every call and keep no state of their own.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GartaRix.Data.Mapping.Attributes;

/// <summary>
/// Attribute mapping provider.
/// </summary>
public class AttributeMappingProvider : IMappingProvider
{
    /// <summary>
    /// May be null, which makes discovery fall back to the assemblies loaded in the current
    /// AppDomain.
    /// </summary>
    private readonly Assembly[] _mappingAssemblies;
    /// <summary>
    /// Types recorded by the last complete discovery pass; empty until one finishes, and replaced
    /// whole rather than added to.
    /// </summary>
    private ISet<Type> _discoveredTypes = new HashSet<Type>();
    /// <summary>
    /// One ClassMap per type, shared by all callers; filled lazily by GetClassMap and never
    /// cleared.
    /// </summary>
    private ConcurrentDictionary<Type, ClassMap> _classMapsCache = new ConcurrentDictionary<Type, ClassMap>();

    /// <summary>
    /// Initializes a new instance of the <see cref="AttributeMappingProvider"/> class.
    /// </summary>
    /// <param name="mappingAssemblies"></param>
    public AttributeMappingProvider(params Assembly[] mappingAssemblies)
    {
        // The array is stored as given, so changes a caller makes to that same array later affect
        // later scans.
        _mappingAssemblies = mappingAssemblies;
    }

    /// <summary>
    /// Gets all class maps that are discovered.
    /// </summary>
    /// <returns>List of mapped classes.</returns>

    public IEnumerable<ClassMap> GetAllClassMaps()
    {
        // After the first full enumeration, only the types recorded then are returned. A partial
        // enumeration records nothing, so a later call scans again.
        if (_discoveredTypes.Count > 0)
        {
            // Types come back in HashSet order, which need not match the order of the scan that
            // recorded them.
            foreach (var type in _discoveredTypes)
            {
                yield return GetClassMap(type);
            }
        }
        else
        {
            // Get all loaded assemblies 
            var entityTypes = (_mappingAssemblies ?? AppDomain.CurrentDomain.GetAssemblies())
                .SelectMany(x => x.GetTypes())
                .Where(t => IsAssignableClass(t));

            var discovered = new HashSet<Type>();

            // The query is lazy, so GetTypes on each assembly runs only as the caller pulls
            // results.
            foreach (
                var entityType in entityTypes)
            {
                // Each enumeration fills its own set, which is stored only once it is complete.
                discovered.Add(entityType);

                yield return GetClassMap(entityType);
            }

            _discoveredTypes = discovered;
        }
    }

    /// <summary>
    /// Gets a map from a type specefied. If the map is not created it will get always created and stored when the mapOf is called.
    /// </summary>
    /// <param name="type">Type of class.</param>
    /// <returns>ClassMap of the specified type.</returns>
    public ClassMap GetClassMap(Type type)
    {
        // GetOrAdd may run the factory more than once when threads race on the same type, but only
        // one result is stored and returned to all of them.
        return _classMapsCache.GetOrAdd(type, t =>
        {
            // Only the keys from GetColumns are used; each PropertyMap's column name comes from
            // GetColumnName, so the parenthesized formulas and table-qualified foreign names built
            // by GetColumns are not carried over. Nullable falls back to false when no Column
            // attribute sets it.
            return new ClassMap(t,
                GetTableName(t),
                GetSchema(t),
                GetColumns(t).Select(c =>
                    new PropertyMap(c.Key,
                        GetColumnName(c.Key),
                        IsKey(c.Key),
                        IsKeyAssigned(c.Key),
                        IsKeyAssignedByTrigger(c.Key),
                        IsNotMapped(c.Key),
                        c.Key.SetMethod == null || !c.Key.CanWrite,
                        GetForeignColumn(c.Key),
                        GetFormula(c.Key),
                        Order(c.Key),
                        OrderDirection(c.Key),
                        IsNullable(c.Key).GetValueOrDefault(),
                        Length(c.Key),
                        NativeDataType(c.Key),
                        IsJson(c.Key),
                        GetBackingField(c.Key)
                        ))
                    .ToArray());
        });
    }

    /// <summary>
    /// Gets the column name of a member/property.
    /// </summary>
    /// <param name="memberInfo">Member/Property to get column name.</param>
    /// <returns>Column name of property.</returns>
    public string GetColumnName(PropertyInfo memberInfo)
    {
        // Checked first, so a NotMapped property yields null even if it also has a Column
        // attribute.
        if (memberInfo.GetCustomAttributes(typeof(NotMappedAttribute), true).Any())
        {
            return null;
        }

        var ColumnAttribute = memberInfo.GetCustomAttribute<ColumnAttribute>();
        if (ColumnAttribute != null)
        {
            // A Column attribute set only for length or nullability leaves Name null, so the
            // property name is used; e.g. [Column(50)] on FirstName gives "FirstName", while
            // [Column("first_name")] gives "first_name".
            if (!string.IsNullOrWhiteSpace(ColumnAttribute.Name))
            {
                return ColumnAttribute.Name;
            }

            return memberInfo.Name;
        }

        return memberInfo.Name;
    }

    public IDictionary<PropertyInfo, string> GetColumns(Type type)
    {
        // GetProperties yields public properties only; those with no set accessor or with
        // NotMapped are left out.
        var properties = type.GetProperties().Where(p => p.SetMethod != null && p.GetCustomAttribute<NotMappedAttribute>() == null);

        var tableName = GetTableName(type);

        return properties.Select(p =>
        {
            var formula = p.GetCustomAttribute<FormulaColumnAttribute>();
            if (formula != null)
            {
                // Example: on a class with [Table("Person", "dbo")], formula "{Table}.First +
                // {Table}.Last" becomes "(dbo.Person.First + dbo.Person.Last)". A formula takes
                // precedence over a foreign column attribute on the same property.
                return new KeyValuePair<PropertyInfo, string>(p, $"({formula.Formula.Formula.Replace("{Table}", tableName)})");
            }

            var columnName = GetColumnName(p);

            var foreignColumn = p.GetCustomAttribute<ForeignColumnAttribute>();
            if (foreignColumn != null)
            {
                // Qualifies the column with the alias when set, else the other table, and uses the
                // attribute's Name when set, else this property's own column name; e.g. OtherTable
                // "Person", Alias "p", no Name, property City gives "p.City".
                return new KeyValuePair<PropertyInfo, string>(p, $"{(!string.IsNullOrWhiteSpace(foreignColumn.Alias) ? foreignColumn.Alias : foreignColumn.OtherTable)}.{(!string.IsNullOrWhiteSpace(foreignColumn.Name) ? foreignColumn.Name : columnName)}");
            }
          
            return new KeyValuePair<PropertyInfo, string>(p, columnName);
        }).ToDictionary(x => x.Key, x => x.Value);
    }

    public ForeignMap GetForeignColumn(PropertyInfo propertyInfo)
    {
        var attribute = propertyInfo.GetCustomAttributes(typeof(ForeignColumnAttribute), true).FirstOrDefault() as ForeignColumnAttribute;
        if (attribute != null)
        {
            return new ForeignMap(attribute.Join, null, attribute.OtherTable, attribute.ThisKey, attribute.OtherKey, attribute.Alias, attribute.Name);
        }

        return null;
    }

    public string GetFormula(PropertyInfo propertyInfo)
    {
        var attribute = propertyInfo.GetCustomAttribute<FormulaColumnAttribute>();
        if (attribute != null)
        {
            return attribute.Formula.Formula;
        }

        return null;
    }

    public IEnumerable<PropertyInfo> GetForeignProperties(Type type)
    {
        return type.GetProperties().Where(p => IsForeignColumn(p));
    }

    public IEnumerable<PropertyInfo> GetFormulaProperties(Type type)
    {
        return type.GetProperties().Where(p => IsFormulaColumn(p));
    }

    public PropertyInfo GetKeyProperty(Type type)
    {
        var props = type.GetProperties();

        // Returns the first key property found; with composite keys the rest are not returned
        // here, and HasMultipleKeys reports that case.
        return props.FirstOrDefault(p => IsKey(p));
    }

    public IEnumerable<PropertyInfo> GetNotMappedProperties(Type type)
    {
        return type.GetProperties().Where(x => IsNotMapped(x));
    }

    public IEnumerable<PropertyInfo> GetReadOnlyProperties(Type type)
    {
        // GetSetMethod() returns only a public setter, so a property with a private setter counts
        // as read-only here while GetColumns still includes it.
        return type.GetProperties().Where(x => !x.CanWrite || x.GetSetMethod() == null);
    }

    public string GetSchema(Type type)
    {
        var schemaAttribute = type.GetCustomAttribute<SchemaAttribute>();
        // Read from SchemaAttribute only; a schema given in TableAttribute goes into
        // GetTableName's result instead.
        return schemaAttribute?.Schema;
    }

    public string GetTableName(Type type)
    {
        var TableAttribute = type.GetCustomAttribute<TableAttribute>();
        if (TableAttribute == null)
        {
            return type.Name;
        }

        // E.g. [Table(schema: "sales")] on Order gives "sales.Order", and [Table("Orders")] gives
        // "Orders".
        var tableName = string.IsNullOrWhiteSpace(TableAttribute.Name) ? type.Name : TableAttribute.Name;

        if (!string.IsNullOrWhiteSpace(TableAttribute.Schema))
        {
            return TableAttribute.Schema + "." + tableName;
        }

        return tableName;
    }

    public bool HasMultipleKeys(Type type)
    {
        return type.GetProperties().Where(p => IsKey(p)).Count() > 1;
    }

    public bool IsForeignColumn(PropertyInfo propertyInfo)
    {
        return GetForeignColumn(propertyInfo) != null;
    }

    public bool IsFormulaColumn(PropertyInfo propertyInfo)
    {
        var attribute = propertyInfo.GetCustomAttributes(typeof(FormulaColumnAttribute), true).FirstOrDefault() as FormulaColumnAttribute;
        if (attribute == null)
        {
            return false;
        }

        return true;
    }

    public bool IsKey(PropertyInfo propertyInfo)
    {
        var attribute = propertyInfo.GetCustomAttributes(typeof(KeyAttribute), true).FirstOrDefault() as KeyAttribute;
        if (attribute == null)
        {
            return false;
        }

        return true;
    }

    public bool IsKeyAssigned(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<KeyAssignedAttribute>() != null;
    }

    public bool IsKeyAssignedByTrigger(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<KeyAssignedAttribute>()?.AssignedByTrigger ?? false;
    }

    public bool IsNotMapped(PropertyInfo propertyInfo)
    {
        var attribute = propertyInfo.GetCustomAttributes(typeof(NotMappedAttribute), true)
            .FirstOrDefault() as NotMappedAttribute;
        if (attribute == null)
        {
            return false;
        }

        return true;
    }

    public bool? IsNullable(PropertyInfo propertyInfo)
    {
        // Null when there is no Column attribute or it left Nullable unset, so callers can tell
        // unspecified from false.
        return propertyInfo.GetCustomAttribute<ColumnAttribute>()?.Nullable;
    }

    public int? Length(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<ColumnAttribute>()?.Length;
    }

    public string NativeDataType(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<ColumnAttribute>()?.NativeDataType;
    }

    public int? Order(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<OrderColumnAttribute>()?.Order;
    }

    public OrderColumnDirection? OrderDirection(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<OrderColumnAttribute>()?.Direction;
    }

    public bool IsJson(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<JsonAttribute>() != null;
    }

    public string GetBackingField(PropertyInfo propertyInfo)
    {
        return propertyInfo.GetCustomAttribute<BackingFieldAttribute>()?.Name;
    }

    internal static bool IsAssignableClass(Type type)
    {
        if (!type.IsClass)
        {
            return false;
        }

        if (type.GetCustomAttribute<TableAttribute>() != null)
        {
            return true;
        }

        // Otherwise the class qualifies if any public property carries one of these six attribute
        // types; the comparison is by exact type, so subclasses of them, and attributes such as
        // Json or OrderColumn alone, do not count.
        return type.GetProperties()
            .SelectMany(property => property.GetCustomAttributes(), (property, attr) => attr.GetType())
            .Any(attrType => attrType == typeof(KeyAttribute) 
                || attrType == typeof(ColumnAttribute) 
                || attrType == typeof(KeyAssignedAttribute) 
                || attrType == typeof(FormulaColumnAttribute)
                || attrType == typeof(NotMappedAttribute)
                || attrType == typeof(ForeignColumnAttribute));
    }
}
