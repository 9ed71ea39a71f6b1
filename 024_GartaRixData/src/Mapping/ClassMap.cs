using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace GartaRix.Data.Mapping
{
    /// <summary>
    /// Describes class to table mapping on database.
    /// </summary>
    public class ClassMap
    {
        /// <summary>
        /// Type of mapped class.
        /// </summary>
        public Type Target { get; }
        /// <summary>
        /// Name of table that type has been mapped.
        /// </summary>
        public string Table { get; }
        /// <summary>
        /// Schema that type has been mapped.
        /// </summary>
        public string Schema { get; }

        /// <summary>
        /// Dictionary of all mapped properties.
        /// </summary>
        public IDictionary<string, PropertyMap> AllProperties { get; } = new Dictionary<string, PropertyMap>();
        /// <summary>
        /// Keyed by column name, so the constructor throws if two properties share a column name,
        /// even when one of them is not mapped.
        /// </summary>
        public IDictionary<string, PropertyMap> AllPropertiesByColumnName { get; } = new Dictionary<string, PropertyMap>();

        /// <summary>
        /// Dictionary of key properties.
        /// </summary>
        public IDictionary<string, PropertyMap> KeyProperties { get; } = new Dictionary<string, PropertyMap>();

        /// <summary>
        /// Property of 'one and only key property'.
        /// Please use <see cref="KeyProperties"/> if you allow multiple keys in your design.
        /// </summary>
        public PropertyMap KeyProperty { get; }

        /// <summary>
        /// Dictionary of not mapped properties.
        /// </summary>
        public IDictionary<string, PropertyMap> NotMappedProperties { get; } = new Dictionary<string, PropertyMap>();

        /// <summary>
        /// Dictionary of foreign key properties.
        /// </summary>
        public IDictionary<string, PropertyMap> ForeignProperties { get; } = new Dictionary<string, PropertyMap>();

        /// <summary>
        /// Dictionary of formula properties.
        /// </summary>
        public IDictionary<string, PropertyMap> FormulaProperties { get; } = new Dictionary<string, PropertyMap>();

        /// <summary>
        /// Dictionary of read-only properties.
        /// </summary>
        public IDictionary<string, PropertyMap> ReadOnlyProperties { get; } = new Dictionary<string, PropertyMap>();

        /// <summary>
        /// Dictionary of JSON properties.
        /// </summary>
        public IDictionary<string, PropertyMap> JsonProperties { get; } = new Dictionary<string, PropertyMap>();

        /// <summary>
        /// Constructor to ready a class mapping description from available properties.
        /// </summary>
        /// <param name="target">Mapped type.</param>
        /// <param name="table">Name of database table that type has been mapped.</param>
        /// <param name="schema">Name of schema that type has been mapped.</param>
        /// <param name="properties">Mapped properties of current type.</param>
        public ClassMap(Type target, string table, string schema, IEnumerable<PropertyMap> properties)
        {
            Target = target;
            Table = table;
            Schema = schema;
            foreach (PropertyMap property in properties)
            {
                // Add throws on a duplicate property name, so the sequence passed in must hold
                // each property once.
                AllProperties.Add(property.Property.Name, property);
                AllPropertiesByColumnName.Add(property.ColumnName, property);
                // A property may appear in several of the category dictionaries below at once,
                // such as a key that is also read-only.
                if (property.IsKey)
                {
                    KeyProperties.Add(property.Property.Name, property);
                }
                if (property.IsNotMapped)
                {
                    NotMappedProperties.Add(property.Property.Name, property);
                }
                if (property.IsReadOnly)
                {
                    ReadOnlyProperties.Add(property.Property.Name, property);
                }
                if (property.IsFormula)
                {
                    FormulaProperties.Add(property.Property.Name, property);
                }
                if(property.IsForeign)
                {
                    ForeignProperties.Add(property.Property.Name, property);
                }
                if (property.IsJson)
                {
                    JsonProperties.Add(property.Property.Name, property);
                }
            }
            // Automatically assign KeyProperty if we only have ONE key.
            if (KeyProperties.Count == 1)
            {
                // With zero or several keys KeyProperty stays null; callers needing composite keys
                // must use KeyProperties.
                KeyProperty = KeyProperties.First().Value;
            }
        }
    }
}
