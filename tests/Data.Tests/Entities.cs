/*
 * Mapped entities and the query types the data tests share. Attributes drive the mapping: Table
 * names the table, Key marks the key, KeyAssigned makes the caller supply it, and Column renames
 * or sizes a column. Json stores a value serialized, ForeignColumn reads a column through a
 * related table, and FormulaColumn computes one. Each query class supplies only a WHERE, an ORDER
 * BY, or field and condition objects plus parameters, and its base class builds the rest of the
 * statement.
 */
using GartaRix.Data.DmlQueries;
using GartaRix.Data.Mapping.Attributes;
using GartaRix.Data.Queries;

namespace Data.Tests;

/// <summary>
/// None is the default 0, and the queries bind Kind as its int, so the stored values are 0, 1 or 2.
/// </summary>
public enum ItemKind { None, Letter, Parcel }

[Table("Categories")]
public class Category
{
    [Key] public int Id { get; set; }
    public string Name { get; set; }
}

[Table("Items")]
public class Item
{
    [Key] public int Id { get; set; }
    [Column(64)] public string Name { get; set; }
    /// <summary>
    /// Stored as column Qty, so raw SQL in the queries below and in the formula must say Qty, not
    /// Quantity.
    /// </summary>
    [Column("Qty")] public int Quantity { get; set; }
    public ItemKind Kind { get; set; }
    public DateTime CreatedOn { get; set; }
    public Guid? Ref { get; set; }
    public bool? Enabled { get; set; }
    public int CategoryId { get; set; }
    [Json] public Dictionary<string, string> Tags { get; set; }
    /// <summary>
    /// Filled from the Name column of the Categories row that CategoryId points to; the repository
    /// tests expect it set after a select.
    /// </summary>
    [ForeignColumn(typeof(Category), "CategoryId", Name = "Name")] public string CategoryName { get; set; }
    /// <summary>
    /// {Table} stands for the table reference, so the value is twice Qty: a Qty of 2 reads back as
    /// 4.
    /// </summary>
    [FormulaColumn("{Table}.Qty * 2")] public int DoubleQty { get; set; }
}

/// <summary>Items of one kind, largest quantity first (017's query style).</summary>
public class ItemsByKindQuery : SelectQuery<Item>
{
    public ItemKind Kind { get; set; }
    /// <summary>
    /// ColumnNamePrefix is put in front of the raw column names here, while the count query below
    /// writes them bare.
    /// </summary>
    protected override string Where => $"{ColumnNamePrefix}Kind = @Kind";
    protected override string[] OrderBy => new[] { $"{ColumnNamePrefix}Qty desc" };
    /// <summary>
    /// Kind is bound as its int value, matching how the enum is stored.
    /// </summary>
    public override object CommandParameters => new { Kind = (int)Kind };
}

public class ItemsByKindCountQuery : CountQuery<Item>
{
    public ItemKind Kind { get; set; }
    protected override string Where => "Kind = @Kind";
    public override object CommandParameters => new { Kind = (int)Kind };
}

public class ItemRenameQuery : UpdateQuery<Item>
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Only Name goes into the update's fields and only Id into its conditions, so the rest of the
    /// row is left as it is.
    /// </summary>
    protected override object Fields => new { Name };
    protected override object Conditions => new { Id };
}

/// <summary>The first version of the Notes table; Note adds a column.</summary>
[Table("Notes")]
public class NoteV1
{
    [Key] public int Id { get; set; }
    public string Text { get; set; }
}

[Table("Notes")]
public class Note
{
    [Key] public int Id { get; set; }
    public string Text { get; set; }
    /// <summary>
    /// Sets the table's default order, Author descending, which queries without an OrderBy of their
    /// own use.
    /// </summary>
    [OrderColumn(GartaRix.Data.Mapping.OrderColumnDirection.Descending)] public string Author { get; set; }
}

public class NotesByAuthorQuery : SelectQuery<Note>
{
    public string Author { get; set; }
    protected override string Where => "Author = @Author";
    public override object CommandParameters => new { Author };
}

/// <summary>A table keyed by two assigned columns.</summary>
[Table("RouteDigits")]
public class RouteDigit
{
    /// <summary>
    /// Both keys together make one composite key, and both values come from the caller rather than
    /// from the database.
    /// </summary>
    [Key, KeyAssigned] public int RouteId { get; set; }
    [Key, KeyAssigned] public string Digits { get; set; }
}
