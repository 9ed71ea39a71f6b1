/*
 * Marker attribute that excludes a property from column discovery and naming.
 */
using System;

namespace GartaRix.Data.Mapping.Attributes;

[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
public class NotMappedAttribute : Attribute
{
    public NotMappedAttribute()
    {
    }
}
