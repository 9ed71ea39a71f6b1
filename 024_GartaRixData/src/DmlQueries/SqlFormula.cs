/*
 * Wraps raw SQL text that DeleteQuery writes inline rather than as a parameter.
 */
namespace GartaRix.Data.DmlQueries;

public class SqlFormula
{
    public SqlFormula(string formula)
    {
        Formula = formula;
    }

    public string Formula { get; private set; }

    public override string ToString()
    {
        return Formula;
    }
}
