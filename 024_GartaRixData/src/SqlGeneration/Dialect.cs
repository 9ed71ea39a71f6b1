/*
 * Defines the SQL-text contract each database dialect must supply: query pieces, joins and table
 * schema statements, with standard join keywords as overridable defaults.
 */
using GartaRix.Data.Mapping;
using System.Collections.Generic;
using System.Reflection;

namespace GartaRix.Data.SqlGeneration
{
  public abstract class Dialect
  {
    /// <summary>
    /// Assembles one SELECT from separate clause parts; concrete dialects decide how isCount, skip
    /// and take become counting and paging syntax.
    /// </summary>
    public abstract string GetSelectStatement<T>(IEnumerable<string> select, string from, IEnumerable<string> joins, string where, IEnumerable<string> groupBy, string having, IEnumerable<string> orderBy, bool isCount, int? skip, int? take, string fromTableAlias = null);
    public abstract string GetTableName<T>(string alias = null);
    public abstract string GetJoinStatement(string srcTableName, string srcColumn, string destTableName, string destColumn, string joinType, string srcAlias = null, string destAlias = null);
    public abstract string GetSelectColumn(string column, string alias);
    public abstract string GetOrderByColumn(string column, OrderColumnDirection direction);
    public abstract string GetCreateTableStatement<T>();
    public abstract string GetTableExistsStatement<T>();
    public abstract string GetTableColumnsStatement<T>();
    public abstract string GetAddColumnStatement<T>(PropertyInfo property);
    public abstract string GetRemoveColumnStatement<T>(string columnName);
    /// <summary>
    /// Conditions are optional; the dialect decides what a null default means.
    /// </summary>
    public abstract string GetDeleteTableStatement<T>(string conditions = null);
    /// <summary>
    /// Join keywords default to standard SQL text; a dialect overrides only those whose spelling
    /// differs.
    /// </summary>
    public virtual string GetInnerJoinText()
    {
      return "INNER JOIN";
    }
    public virtual string GetLeftJoinText()
    {
      return "LEFT JOIN";
    }
    public virtual string GetRightJoinText()
    {
      return "RIGHT JOIN";
    }
    public virtual string GetOuterJoinText()
    {
      return "OUTER JOIN";
    }
  }
}
