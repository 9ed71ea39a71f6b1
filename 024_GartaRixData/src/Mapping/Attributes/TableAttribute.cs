/*
 * Names a class's table and optional schema; in GetTableName a null name falls back to the type
 * name.
 */
using System;

namespace GartaRix.Data.Mapping.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class TableAttribute : Attribute
{
    public TableAttribute(string tableName = null, string schema = null)
    {
        Name = tableName;
        Schema = schema;
    }

    public string Name
    {
        get;
    }
    public string Schema
    {
        get;
    }
}
