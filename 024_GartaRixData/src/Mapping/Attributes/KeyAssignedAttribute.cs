/*
 * Flags a property for IsKeyAssigned checks; its optional flag, false by default, feeds
 * IsKeyAssignedByTrigger.
 */
using System;

namespace GartaRix.Data.Mapping.Attributes;

[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
public class KeyAssignedAttribute : Attribute
{

    public KeyAssignedAttribute(bool assignedByTrigger = false)
    {
        AssignedByTrigger = assignedByTrigger;
    }

    public bool AssignedByTrigger { get; }
}
