/*
 * Declares the sort direction and join kind used by mappings, and IMappingProvider, the lookup
 * surface that ClassDescriptor queries. Through it ClassDescriptor gets each type's schema, table
 * and class map, and each property's column name, key flags, formula, foreign-column link, native
 * type, nullability, length and order. Every question is asked per Type or per PropertyInfo, so a
 * provider can answer from attributes or from fluent ClassMaps alike.
 */
using System.Reflection;

namespace GartaRix.Data.Mapping;

public enum OrderColumnDirection
{
    Ascending,
    Descending
}

public enum ForeignColumnJoin
{
    Inner,
    Outer,
    Left,
    Right
}

/// <summary>
/// Source of the class-to-table mapping read by <see cref="ClassDescriptor"/>.
/// </summary>
public interface IMappingProvider
{
    IEnumerable<ClassMap> GetAllClassMaps();
    ClassMap GetClassMap(Type type);
    string GetSchema(Type type);
    string GetTableName(Type type);
    string GetColumnName(PropertyInfo propertyInfo);
    string GetFormula(PropertyInfo propertyInfo);
    PropertyInfo GetKeyProperty(Type type);
    IEnumerable<PropertyInfo> GetFormulaProperties(Type type);
    IEnumerable<PropertyInfo> GetForeignProperties(Type type);
    IEnumerable<PropertyInfo> GetNotMappedProperties(Type type);
    IEnumerable<PropertyInfo> GetReadOnlyProperties(Type type);
    bool HasMultipleKeys(Type type);
    bool IsKey(PropertyInfo propertyInfo);
    bool IsKeyAssigned(PropertyInfo propertyInfo);
    bool IsKeyAssignedByTrigger(PropertyInfo propertyInfo);
    bool IsNotMapped(PropertyInfo propertyInfo);
    bool IsForeignColumn(PropertyInfo propertyInfo);
    ForeignMap GetForeignColumn(PropertyInfo propertyInfo);
    bool IsFormulaColumn(PropertyInfo propertyInfo);
    string NativeDataType(PropertyInfo propertyInfo);
    /// <summary>
    /// Maps each property to its column name. ClassDescriptor.GetColumns&lt;T&gt;() yields pairs of
    /// this shape, and ObjectDataReader reads them, using Key for the value and Value for the name.
    /// </summary>
    IDictionary<PropertyInfo, string> GetColumns(Type type);
    bool? IsNullable(PropertyInfo propertyInfo);
    int? Length(PropertyInfo propertyInfo);
    int? Order(PropertyInfo propertyInfo);
    OrderColumnDirection? OrderDirection(PropertyInfo propertyInfo);
}
