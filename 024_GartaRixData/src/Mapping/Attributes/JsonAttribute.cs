using System;

namespace GartaRix.Data.Mapping.Attributes;

/// <summary>
/// Marks property to appear as NO SQL Data in the database
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class JsonAttribute : Attribute
{
    /// <summary>
    /// Marks a property as stored as JSON; IsJson only tests whether this attribute is present.
    /// </summary>
    public JsonAttribute()
    {
    }
}
