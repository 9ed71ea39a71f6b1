/*
 * Serves mapping queries from ClassMaps built once, in the constructor, by IClassMapper
 * implementations: either every concrete mapper type found in the given assemblies, each created
 * through its parameterless constructor, or the mapper instances passed in. When two mappers
 * target the same type, the first one seen wins and the later one is never built. After all maps
 * are stored, UpdateForeignMaps fills missing foreign table and key names from the target class's
 * map. Each query then finds the ClassMap for a type, or for a property's DeclaringType, and looks
 * up a PropertyMap by property name in one of that map's dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GartaRix.Data.Mapping.Fluent;

public class FluentMappingProvider : IMappingProvider
{
    /// <summary>
    /// Written only by the constructors; every later call only reads it.
    /// </summary>
    private readonly IDictionary<Type, ClassMap> _classMaps = new Dictionary<Type, ClassMap>();
    public FluentMappingProvider(params Assembly[] classMapAssemblies)
    {
        foreach (var assembly in classMapAssemblies)
        {
            // Every concrete type assignable to IClassMapper is picked up; interfaces and abstract
            // types are skipped.
            var classMaps = assembly.GetTypes().Where(x => typeof(IClassMapper).IsAssignableFrom(x) && !x.IsInterface && !x.IsAbstract);

            foreach (var classMap in classMaps)
            {
                // Activator needs a public parameterless constructor on each mapper type; a type
                // without one makes this constructor throw.
                var mapper = Activator.CreateInstance(classMap) as IClassMapper;
                // Checked before Build, so a duplicate mapper is instantiated but never built.
                if (!_classMaps.ContainsKey(mapper.MappedType))
                {
                    var map = mapper.Build();
                    _classMaps.Add(mapper.MappedType, map);
                }
            }
        }

        // Must run after every map is added, since it reads the maps on the other side of each
        // foreign column.
        UpdateForeignMaps();
    }

    public FluentMappingProvider(params IClassMapper[] classMappers)
    {
        foreach (var classMapper in classMappers)
        {
            if (!_classMaps.ContainsKey(classMapper.MappedType))
            {
                var map = classMapper.Build();
                _classMaps.Add(classMapper.MappedType, map);
            }
        }

        UpdateForeignMaps();
    }

    public IEnumerable<ClassMap> GetAllClassMaps()
    {
        return _classMaps.Values;
    }

    public string GetColumnName(PropertyInfo propertyInfo)
    {
        // DeclaringType is used, so a property inherited from a base class resolves against the
        // base class's map and throws if that class was not mapped.
        return GetPropertyMap(propertyInfo, GetClassMap(propertyInfo.DeclaringType).AllProperties)?.ColumnName;
    }

    public IDictionary<PropertyInfo, string> GetColumns(Type type)
    {
        return GetClassMap(type).AllProperties.Values.ToDictionary(x => x.Property, x => x.ColumnName);
    }

    public ForeignMap GetForeignColumn(PropertyInfo propertyInfo)
    {
        return GetPropertyMap(propertyInfo, GetClassMap(propertyInfo.DeclaringType).ForeignProperties)?.ForeignMap;
    }

    public IEnumerable<PropertyInfo> GetForeignProperties(Type type)
    {
        return GetClassMap(type).ForeignProperties.Select(x => x.Value.Property);
    }

    public string GetFormula(PropertyInfo propertyInfo)
    {
        return GetPropertyMap(propertyInfo, GetClassMap(propertyInfo.DeclaringType).AllProperties)?.Formula;
    }

    public IEnumerable<PropertyInfo> GetFormulaProperties(Type type)
    {
        return GetClassMap(type).FormulaProperties.Select(x => x.Value.Property);
    }

    public PropertyInfo GetKeyProperty(Type type)
    {
        return GetClassMap(type).KeyProperty?.Property;
    }

    public IEnumerable<PropertyInfo> GetNotMappedProperties(Type type)
    {
        return GetClassMap(type).NotMappedProperties.Select(x => x.Value.Property);
    }

    public IEnumerable<PropertyInfo> GetReadOnlyProperties(Type type)
    {
        return GetClassMap(type).ReadOnlyProperties.Select(x => x.Value.Property);
    }

    public string GetSchema(Type type)
    {
        var classMap = GetClassMap(type);

        return classMap.Schema;
    }

    public string GetTableName(Type type)
    {
        var classMap = GetClassMap(type);

        return classMap.Table;
    }

    public bool HasMultipleKeys(Type type)
    {
        var classMap = GetClassMap(type);

        return classMap.KeyProperties.Count > 1;
    }

    public bool IsForeignColumn(PropertyInfo memberInfo)
    {
        return GetClassMap(memberInfo.DeclaringType).ForeignProperties.ContainsKey(memberInfo.Name);
    }

    public bool IsFormulaColumn(PropertyInfo memberInfo)
    {
        return GetClassMap(memberInfo.DeclaringType).FormulaProperties.ContainsKey(memberInfo.Name);
    }

    public bool IsKey(PropertyInfo memberInfo)
    {
        return GetClassMap(memberInfo.DeclaringType).KeyProperties.ContainsKey(memberInfo.Name);
    }

    public bool IsKeyAssigned(PropertyInfo memberInfo)
    {
        // Looked up among key properties only, so any property not registered as a key reports
        // false.
        var propertyMap = GetPropertyMap(memberInfo, GetClassMap(memberInfo.DeclaringType).KeyProperties);
        return propertyMap?.IsKeyAssigned ?? false;
    }

    public bool IsKeyAssignedByTrigger(PropertyInfo memberInfo)
    {                       
        var propertyMap = GetPropertyMap(memberInfo, GetClassMap(memberInfo.DeclaringType).KeyProperties);
        return propertyMap?.IsKeyAssignedByTrigger ?? false;
    }

    public bool IsNotMapped(PropertyInfo memberInfo)
    {
        var propertyMap = GetPropertyMap(memberInfo, GetClassMap(memberInfo.DeclaringType).NotMappedProperties);
        return propertyMap?.IsNotMapped ?? false;
    }

    public bool? IsNullable(PropertyInfo memberInfo)
    {
        // An unmapped property gives false rather than null.
        return GetPropertyMap(memberInfo, GetClassMap(memberInfo.DeclaringType).AllProperties)?.IsNullable ?? false;
    }

    public int? Length(PropertyInfo memberInfo)
    {
        return GetPropertyMap(memberInfo, GetClassMap(memberInfo.DeclaringType).AllProperties)?.Length;
    }

    public string NativeDataType(PropertyInfo memberInfo)
    {
        return GetPropertyMap(memberInfo, GetClassMap(memberInfo.DeclaringType).AllProperties)?.NativeDataType;
    }

    public int? Order(PropertyInfo propertyInfo)
    {
        return GetPropertyMap(propertyInfo, GetClassMap(propertyInfo.DeclaringType).AllProperties)?.Order;
    }

    public bool IsJson(PropertyInfo propertyInfo)
    {
        return GetPropertyMap(propertyInfo, GetClassMap(propertyInfo.DeclaringType).JsonProperties) != null;
    }

    public OrderColumnDirection? OrderDirection(PropertyInfo propertyInfo)
    {
        return GetPropertyMap(propertyInfo, GetClassMap(propertyInfo.DeclaringType).AllProperties)?.OrderDirection;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ClassMap GetClassMap(Type classType)
    {
        // An unmapped type throws a plain Exception naming the class instead of returning null.
        if (!_classMaps.TryGetValue(classType, out var result))
        {
            throw new Exception($"Class {classType.Name} is not mapped");
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private PropertyMap GetPropertyMap(PropertyInfo propertyToSearch, IDictionary<string, PropertyMap> propertyMaps)
    {
        // Matching is by name only; a missing entry returns null, which the callers turn into null
        // or false.
        if (!propertyMaps.TryGetValue(propertyToSearch.Name, out PropertyMap result))
        {
              return null;
        }

        return result;

    }

    private void UpdateForeignMaps()
    {
        foreach (var calssMap in _classMaps.Values)
        {
            // Try to update any nulls from the class map    
            foreach (var foreignColumn in calssMap.ForeignProperties.Values)
            {
                // Only foreign maps missing their other table or other key are touched; complete
                // ones are left as configured.
                if (string.IsNullOrWhiteSpace(foreignColumn.ForeignMap.OtherTable) || string.IsNullOrWhiteSpace(foreignColumn.ForeignMap.OtherKey))
                {
                    // Indexing throws KeyNotFoundException when the foreign target type has no
                    // class map.
                    var propertyClas = _classMaps[foreignColumn.ForeignMap.OtherType];
                    if (string.IsNullOrWhiteSpace(foreignColumn.ForeignMap.OtherTable))
                    {
                        foreignColumn.ForeignMap.OtherTable = propertyClas.Table;
                    }

                    if (string.IsNullOrWhiteSpace(foreignColumn.ForeignMap.OtherKey))
                    {
                        // Values are written into the ForeignMap held by the class map, so later
                        // GetForeignColumn calls see them; e.g. a foreign column to Customer with
                        // no table set takes Customer's Table, and with no other key takes its key
                        // column name, such as Id.
                        foreignColumn.ForeignMap.OtherKey = propertyClas.KeyProperty.ColumnName;
                    }
                }
            }
        }
    }
}
