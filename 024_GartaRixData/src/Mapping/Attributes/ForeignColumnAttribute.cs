using System;

namespace GartaRix.Data.Mapping.Attributes;

/// <summary>
/// Describes a column read from another table through a join. ThisKey is the local column and
/// OtherKey is the remote one.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
public class ForeignColumnAttribute : Attribute
{
    /// <summary>
    /// Foreign Relation to entity.
    /// </summary>
    /// <param name="otherEntity">other Entity.</param>
    /// <param name="thisKey">Property to looking entity in current table (id).</param>
    /// <param name="join"></param>
    public ForeignColumnAttribute(Type otherEntity, string thisKey, ForeignColumnJoin join = ForeignColumnJoin.Inner) : this(otherEntity, thisKey, ClassDescriptor.GetKeyColumnName(otherEntity), join)
    {
    }

    /// <summary>
    /// Foreign Relation to entity.
    /// </summary>
    /// <param name="otherEntity">other Entity</param>
    /// <param name="thisKey">Property to looking entity in current table (id).</param>
    /// <param name="otherKey">Property to looking entity in other table (Person_Id).</param>
    /// <param name="join"></param>
    public ForeignColumnAttribute(Type otherEntity, string thisKey, string otherKey, ForeignColumnJoin join = ForeignColumnJoin.Inner) : this(ClassDescriptor.GetTableName(otherEntity), thisKey, otherKey, join)
    {

    }
    /// <summary>
    /// Foreign Relation to entity.
    /// </summary>
    /// <param name="otherTable">Name of other table.</param>
    /// <param name="thisKey">Property to looking entity in current table (id).</param>
    /// <param name="otherKey">Property to looking entity in other table (Person_Id).</param>
    /// <param name="join"></param>
    public ForeignColumnAttribute(string otherTable, string thisKey, string otherKey, ForeignColumnJoin join = ForeignColumnJoin.Inner)
    {
        OtherTable = otherTable;
        ThisKey = thisKey;
        OtherKey = otherKey;
        Join = join;
    }

    public string OtherTable
    {
        get;
        private set;
    }
    public string ThisKey
    {
        get;
        private set;
    }
    public string OtherKey
    {
        get;
        private set;
    }

    public ForeignColumnJoin Join
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets alias of other table.
    /// </summary>
    public string Alias
    {
        get;
        set;
    }

    /// <summary>
    /// The column name to read from the other table; when blank, the property's own column name is
    /// used.
    /// </summary>
    public string Name
    {
        get; set;
    }
}
