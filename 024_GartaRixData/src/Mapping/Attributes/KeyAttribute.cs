using System;

namespace GartaRix.Data.Mapping.Attributes;

/// <summary>
/// Marks property to be treated as a primary key in the database.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
public class KeyAttribute : Attribute
{
    /// <summary>
    /// More than one key property makes the type a multiple-key map.
    /// </summary>
    public KeyAttribute()
    {
    }
}
