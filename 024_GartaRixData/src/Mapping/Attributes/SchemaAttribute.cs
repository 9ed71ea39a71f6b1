/*
 * Supplies a class's schema name, defaulting to "dbo"; an explicit null is rejected with
 * ArgumentNullException.
 */
using System;

namespace GartaRix.Data.Mapping.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class SchemaAttribute : Attribute
{
    public SchemaAttribute(string schema = "dbo")
    {
        Schema = schema ?? throw new ArgumentNullException(nameof(schema));
    }

    public string Schema
    {
        get;
    }
}
