/*
 * Builds INSERT text from the column names of CommandParameters. It asks the dialect to return the
 * new identity when ReturnIdentity is set, and gives an empty string when there are no parameters.
 */
using GartaRix.Extensions;

namespace GartaRix.Data.DmlQueries;

public abstract class InsertQuery<T> : DmlSqlQuery<T> where T : class, new()
{
    public bool ReturnIdentity { get; set; }

    public override string CommandText
    {
        get
        {
            if (CommandParameters == null)
            {
                return string.Empty;
            }

            var parameters = CommandParameters.ToDictionary();
            return Dialect.GetInsertRecordStatement(Table, parameters.Keys, ReturnIdentity);
        }
    }
    }
