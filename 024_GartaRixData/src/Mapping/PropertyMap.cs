using System.Linq;
using System.Linq.Expressions;
using Fasterflect;

namespace GartaRix.Data.Mapping
{
    /// <summary>
    /// Describes property to column mapping on table.
    /// </summary>
    public class PropertyMap
    {
        /// <summary>
        /// Constructor to ready a property mapping description from available properties.
        /// </summary>
        public PropertyMap(System.Reflection.PropertyInfo property,
            string columnName,
            bool isKey,
            bool isKeyAssigned,
            bool isKeyAssignedByTrigger,
            bool isNotMapped,
            bool isReadOnly,
            ForeignMap foreignMap,
            string formula,
            int? order,
            OrderColumnDirection? orderDirection,
            bool isNullable,
            int? length,
            string nativeDataType,
            bool isJson,
            string backingField
            )
        {
            Property = property;
            // Without an explicit backing field name, the compiler's auto-property field name is
            // looked up; for a property Price that is "<Price>k__BackingField". For a property
            // with no such field, BackingField is null.
            BackingField = property.DeclaringType.GetField(string.IsNullOrWhiteSpace(backingField) ? ("<" + property.Name + ">k__BackingField") : backingField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            ColumnName = columnName;
            IsKey = isKey;
            IsKeyAssigned = isKeyAssigned;
            IsKeyAssignedByTrigger = isKeyAssignedByTrigger;
            IsNotMapped = isNotMapped;
            // Foreign and formula status are derived from the arguments rather than passed as
            // flags; a blank or whitespace formula counts as none.
            IsForeign = foreignMap != null;
            IsFormula = !string.IsNullOrWhiteSpace(formula);
            Formula = formula;
            // A property with no setter or not writable is always treated as read-only, whatever
            // the isReadOnly argument says.
            IsReadOnly = isReadOnly || Property.SetMethod == null || !Property.CanWrite;

            // A getter delegate is always built, while the setter is built only for writable
            // properties, so Setter is null whenever IsReadOnly is true.
            Getter = Property.DelegateForGetPropertyValue();
            if(!IsReadOnly)
            {
                Setter = Property.DelegateForSetPropertyValue();
            }

            Order = order;
            OrderDirection = orderDirection;
            IsNullable = isNullable;
            ForeignMap = foreignMap;
            Length = length;
            NativeDataType = nativeDataType;
            IsJson = isJson;
        }

        /// <summary>
        /// Property info of mapped property.
        /// </summary>
        public System.Reflection.PropertyInfo Property { get; }
        /// <summary>
        /// Non-public instance field looked up on the declaring type; null when no such field
        /// exists.
        /// </summary>
        public System.Reflection.FieldInfo BackingField { get; }
        /// <summary>
        /// Name of column that property has been mapped.
        /// </summary>
        public string ColumnName { get; }
        /// <summary>
        /// Property is a key column or not.
        /// </summary>
        public bool IsKey { get; }
        /// <summary>
        /// Key is assigned manually or not.
        /// </summary>
        public bool IsKeyAssigned { get; }
        /// <summary>
        /// Key is assigned by trigger or not.
        /// </summary>
        public bool IsKeyAssignedByTrigger { get; }
        /// <summary>
        /// This property is not a mapped field.
        /// </summary>
        public bool IsNotMapped { get; }
        /// <summary>
        /// This property is read-only.
        /// </summary>
        public bool IsReadOnly { get; }
        /// <summary>
        /// This property is mapped as a foreign table column.
        /// </summary>
        public bool IsForeign { get; }
        /// <summary>
        /// This property is mapped as a formula column.
        /// </summary>
        public bool IsFormula { get; }
        /// <summary>
        /// The formula text as given; IsFormula is false when this is null or whitespace.
        /// </summary>
        public string Formula { get; }
        /// <summary>
        /// Order of the column for result sets. 
        /// </summary>
        public int? Order { get; }
        /// <summary>
        /// The direction of order for the column in result sets.
        /// </summary>
        public OrderColumnDirection? OrderDirection { get; }
        /// <summary>
        /// Define the column as nullable or not.
        /// </summary>
        public bool IsNullable { get; }
        /// <summary>
        /// Getter method for property.
        /// </summary>
        public MemberGetter Getter { get; }
        /// <summary>
        /// Setter method for property.
        /// </summary>
        public MemberSetter Setter { get; }
        /// <summary>
        /// Null unless the property maps to a foreign column, matching IsForeign.
        /// </summary>
        public ForeignMap ForeignMap { get; }
        /// <summary>
        /// Length of column.
        /// </summary>
        public int? Length { get; }
        /// <summary>
        /// Native data type of column.
        /// </summary>
        public string NativeDataType { get; }
        /// <summary>
        /// Property is a JSON column or not.
        /// </summary>
        public bool IsJson { get; }
    }
}
