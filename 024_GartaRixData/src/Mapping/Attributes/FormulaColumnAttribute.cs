/*
 * Marks a property as a computed column, wrapping its SQL expression text in a SqlFormula at
 * construction.
 */
using System;

using GartaRix.Data.DmlQueries;

namespace GartaRix.Data.Mapping.Attributes;

[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
public class FormulaColumnAttribute : Attribute
{
    public FormulaColumnAttribute(string formula)
    {
        Formula = new SqlFormula(formula);
    }

    public SqlFormula Formula
    {
        get;
    }
}
