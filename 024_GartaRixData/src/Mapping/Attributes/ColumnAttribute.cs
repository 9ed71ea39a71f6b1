using System;

namespace GartaRix.Data.Mapping.Attributes;

/// <summary>
/// Mark in a property to be treated as a column in the database.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
public class ColumnAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnAttribute"/> class.
    /// </summary>
    /// <param name="name">Name of column.</param>
    public ColumnAttribute(string name) : this(name, null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnAttribute"/> class.
    /// </summary>
    /// <param name="nullable">Determines whether column should be able to hange null values.</param>
    public ColumnAttribute(bool nullable) : this(null, nullable, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnAttribute"/> class.
    /// </summary>
    /// <param name="length">Length of data in column.</param>

    public ColumnAttribute(int length) : this(null, null, length)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnAttribute"/> class.
    /// </summary>
    /// <param name="name">Name of column.</param>
    /// <param name="nullable">Determines whether column should be able to hange null values.</param>
    public ColumnAttribute(string name, bool nullable) : this(name, nullable, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnAttribute"/> class.
    /// </summary>
    /// <param name="name">Name of column.</param>
    /// <param name="length">Length of data in column.</param>

    public ColumnAttribute(string name, int length) : this(name, null, length)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnAttribute"/> class.
    /// </summary>
    /// <param name="nullable">Determines whether column should be able to hange null values.</param>
    /// <param name="length">Length of data in column.</param>
    public ColumnAttribute(bool nullable, int length) : this(null, nullable, length)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ColumnAttribute"/> class.
    /// </summary>
    /// <param name="name">Name of column.</param>
    /// <param name="nullable">Determines whether column should be able to hange null values.</param>
    /// <param name="length">Length of data in column.</param>
    public ColumnAttribute(string name, bool? nullable, int? length)
    {
        // A null Name, Nullable or Length means "not set"; the provider then falls back to the
        // property name, non-nullable or no length.
        Name = name;
        Nullable = nullable;
        Length = length;
    }

    /// <summary>
    /// Gets or sets name of column.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets whether column is nullable.
    /// </summary>
    public bool? Nullable { get; set; }

    /// <summary>
    /// Gets or sets length of string or decimal in column.
    /// </summary>
    public int? Length { get; set; }

    /// <summary>
    /// Gets or sets No SQL Data Type
    /// </summary>
    public string NativeDataType { get; set; }
}
