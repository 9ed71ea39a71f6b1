using System;

namespace GartaRix.Data.Mapping.Attributes;

/// <summary>
/// Mark in a property to be treated as a order column in the database .
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
public class OrderColumnAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OrderColumnAttribute"/> class.
    /// </summary>
    /// <param name="direction">Direction of orderby column.</param>
    /// <param name="order">order of column way sorted.</param>
    public OrderColumnAttribute(OrderColumnDirection direction = OrderColumnDirection.Ascending, int order = 1)
    {
        // When this attribute is applied, Order defaults to 1 and Direction to ascending. A
        // property without it gets a null order.
        Direction = direction;
        Order = order;
    }

    /// <summary>
    /// Gets or sets system level that order by use.
    /// </summary>
    public OrderColumnDirection Direction
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets order of column way sorted.
    /// </summary>
    public int Order
    {
        get;
        set;
    }

    /// <summary>
    /// This property is not read by the attribute provider.
    /// </summary>
    public string Name
    {
        get; set;
    }
}
