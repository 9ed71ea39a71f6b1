/*
 * Builds SQLite SQL text for a mapper: SELECT queries assembled from pre-rendered clause
 * fragments, plus CREATE TABLE, DELETE, ALTER TABLE ADD COLUMN and schema-inspection statements
 * built from a mapped class's metadata. The fragment helpers return strings meant to be passed
 * back into GetSelectStatement: table names with aliases, join clauses, aliased select columns and
 * ordered columns. Table DDL reads key, nullability, foreign and mapping flags through the
 * ClassDescriptor helpers and maps CLR property types to SQLite storage classes. The dialect keeps
 * no state, so one shared instance serves all callers.
 */
using GartaRix.Data.Mapping;
using GartaRix.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using static GartaRix.Data.Mapping.ClassDescriptor;

namespace GartaRix.Data.SqlGeneration
{
    public class SqliteDialect : Dialect
    {
        /// <summary>
        /// The constructor is private, so Instance is the only object of this dialect.
        /// </summary>
        private SqliteDialect() { }
        public static readonly Dialect Instance = new SqliteDialect();

        /// <summary>
        /// Clauses are appended in SQL order and each fragment is used as given, so callers must
        /// already have qualified and aliased names. With isCount set, the select list becomes
        /// count(*) and every clause after WHERE, LIMIT included, is left out.
        /// </summary>
        public override string GetSelectStatement<T>(IEnumerable<string> select, string from, IEnumerable<string> joins, string where,
            IEnumerable<string> groupBy, string having, IEnumerable<string> orderBy, bool isCount, int? skip, int? take, string fromTableAlias = null)
        {
            StringBuilder sb = new StringBuilder();
            if (isCount)
            {
                select = "count(*)".ToSingleEnumerable();
            }
            if (from == null)
            {
                throw new ArgumentException("The From statement is required");
            }
            sb.Append("SELECT ");
            int orderByCount = orderBy.Count();
            if (select == null || !select.Any())
            {
                sb.Append("*");
            }
            else
            {
                sb.Append(string.Join(", ", select));
            }
            sb.Append(" FROM " + from);
            // Join fragments are concatenated with no separator, so each must carry its own
            // leading space, as GetJoinStatement's output does.
            foreach (var join in joins)
            {
                sb.Append(join);
            }
            if (!string.IsNullOrWhiteSpace(where))
            {
                sb.Append(" WHERE ");
                sb.Append(where);
            }
            if (!isCount) // Ignore Group, Having & OrderBy when just doing Count
            {
                if (groupBy != null && groupBy.Any())
                {
                    sb.Append(" GROUP BY ");
                    sb.Append(string.Join(", ", groupBy));
                }
                if (!string.IsNullOrWhiteSpace(having))
                {
                    sb.Append(" HAVING ");
                    sb.Append(having);
                }
                // ORDER BY is written only when no skip is given; a query with skip gets LIMIT
                // without ordering.
                if (!skip.HasValue && orderBy != null && orderByCount > 0)
                {
                    sb.Append(" ORDER BY ");
                    sb.Append(string.Join(", ", orderBy));
                }
                if (skip.HasValue || take.HasValue)
                {
                    // Uses SQLite's LIMIT offset,count form: skip 10 and take 20 give " LIMIT
                    // 10,20", while take 20 alone gives " LIMIT 20".
                    sb.Append($" LIMIT {skip}{(skip.HasValue ? "," : "")}{take}");
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// A non-blank alias follows the table name after a space, so alias "o" on a table named
        /// Orders gives "Orders o".
        /// </summary>
        public override string GetTableName<T>(string alias = null)
        {
            return ClassDescriptor.GetTableName<T>() + (!string.IsNullOrWhiteSpace(alias) ? " " + alias : string.Empty);
        }
        /// <summary>
        /// The joined table is written with its alias, and the ON condition qualifies each column
        /// by its alias when one is given, else by its table name. Example: joinType "LEFT JOIN",
        /// Orders.CustomerId to Customers.Id with destination alias "c" gives " LEFT JOIN Customers
        /// c ON Orders.CustomerId = c.Id".
        /// </summary>
        public override string GetJoinStatement(string srcTableName, string srcColumn, string destTableName,
            string destColumn, string joinType, string srcAlias = null, string destAlias = null)
        {
            string destColumnName = destTableName + (!string.IsNullOrWhiteSpace(destAlias) ? " " + destAlias : string.Empty);
            string srcTableOrAlias = (string.IsNullOrWhiteSpace(srcAlias) ? srcTableName : srcAlias);
            string destTableOrAlias = (string.IsNullOrWhiteSpace(destAlias) ? destTableName : destAlias);
            return " " + joinType + " " + destColumnName + " ON " + srcTableOrAlias + "." + srcColumn + " = " + destTableOrAlias + "." + destColumn;
        }
        public override string GetSelectColumn(string column, string alias)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                return column;
            }
            // If column name equals alias, then there is no need to give an alias
            if (column.Equals(alias))
            {
                return column;
            }
            // If column is prefixed with the same alias, then there is no need to give an alias
            // For example if alias is '_' and colum is 'd._id' there is no need to specify alias
            if (column.EndsWith("." + alias))
            {
                return column;
            }
            // Otherwise the alias is attached, e.g. column "name" with alias "n" gives "name AS
            // n".
            return column + " AS " + alias;
        }
        public override string GetOrderByColumn(string column, OrderColumnDirection direction)
        {
            // Ascending adds nothing because it is SQL's default order; any other direction adds
            // DESC.
            return column + (direction == OrderColumnDirection.Ascending ? "" : " DESC");
        }
        /// <summary>
        /// Emits one definition per plain mapped column, then a table-level primary key when there
        /// are several keys, then one FOREIGN KEY constraint per foreign property, all joined by
        /// commas. IF NOT EXISTS makes the statement a no-op when the table already exists.
        /// </summary>
        public override string GetCreateTableStatement<T>()
        {
            string tableName = GetTableName<T>();
            StringBuilder sb = new StringBuilder();
            bool hasMultipleKeys = HasMultipleKeys<T>();
            sb.Append("CREATE TABLE IF NOT EXISTS " + tableName + " (");
            List<string> columnDefinitions = new List<string>();
            foreach (var prop in GetColumns<T>())
            {
                PropertyInfo property = prop.Key;
                string columnName = prop.Value;

                // Foreign, formula and unmapped properties get no column definition here.
                if (!IsForeignColumn(property) && !IsFormulaColumn(property) && !IsNotMapped(property))
                {
                    string dataType = GetColumnDataType(property.PropertyType);
                    List<string> columnDefinition = new List<string> { columnName + " " + dataType };
                    // Nullability is three-valued: null adds neither NULL nor NOT NULL, so
                    // SQLite's default applies.
                    bool? isNullable = IsNullable(property);
                    if (isNullable.HasValue)
                    {
                        columnDefinition.Add(isNullable.Value ? "NULL" : "NOT NULL");
                    }
                    // A single key property gets PRIMARY KEY on its own column definition;
                    // several key properties share one table-level PRIMARY KEY below.
                    if (IsKey(property) && !hasMultipleKeys)
                    {
                        // Auto increment is only definable on ROWID which is INTEGER and there can be only one rowid
                        if (dataType == "INTEGER")
                        {
                            // A key whose values the caller assigns stays a plain INTEGER PRIMARY
                            // KEY; otherwise AUTOINCREMENT lets SQLite generate the values.
                            if (IsKeyAssigned(property))
                            {
                                columnDefinition.Add("PRIMARY KEY");
                            }
                            else
                            {
                                columnDefinition.Add("PRIMARY KEY AUTOINCREMENT");
                            }
                        }
                        else
                        {
                            columnDefinition.Add("PRIMARY KEY");
                        }
                    }
                    columnDefinitions.Add(string.Join(" ", columnDefinition));
                }
            }

            if (hasMultipleKeys)
            {
                // Lists the column name of every key property, in the order GetColumns returns
                // them.
                columnDefinitions.Add("PRIMARY KEY(" + string.Join(", ", GetColumns<T>().Where(c => IsKey(c.Key)).Select(c => c.Value)) + ")");
            }

            var foreignProperties = GetForeignProperties<T>();
            foreach (PropertyInfo foreignProperty in foreignProperties)
            {
                ForeignMap fm = GetForeignColumn(foreignProperty);
                columnDefinitions.Add("FOREIGN KEY(" + fm.ThisKey + ") REFERENCES " + fm.OtherTable + "(" + fm.OtherKey + ")");
            }

            sb.Append(string.Join(", ", columnDefinitions));
            sb.Append(");");
            return sb.ToString();
        }
        public override string GetDeleteTableStatement<T>(string conditions = null)
        {
            if (!string.IsNullOrWhiteSpace(conditions))
            {
                return "DELETE FROM " + ClassDescriptor.GetTableName<T>() + " WHERE " + conditions;
            }
            return "DELETE FROM " + ClassDescriptor.GetTableName<T>();
        }
        /// <summary>
        /// Nullable types are unwrapped first, so int? and int both map to INTEGER. Booleans are
        /// stored as INTEGER, decimals as REAL and Guids as BLOB; any type not listed falls through
        /// to TEXT.
        /// </summary>
        private static string GetColumnDataType(Type propertyType)
        {
            if (propertyType.IsNullableType())
            {
                propertyType = Nullable.GetUnderlyingType(propertyType);
            }
            if (propertyType == typeof(Int32) || propertyType == typeof(Int64) || propertyType == typeof(Byte) ||
                propertyType == typeof(UInt64) || propertyType == typeof(UInt32) || propertyType == typeof(Int16) ||
                propertyType == typeof(UInt16) || propertyType == typeof(Boolean))
            {
                return "INTEGER";
            }
            else if (propertyType == typeof(Single) || propertyType == typeof(Double) || propertyType == typeof(Decimal))
            {
                return "REAL";
            }
            else if (propertyType == typeof(Byte[]) || propertyType == typeof(Guid))
            {
                return "BLOB";
            }
            else if (propertyType == typeof(Char) || propertyType == typeof(String) || propertyType == typeof(DateTime) ||
                propertyType == typeof(DateTimeOffset) || propertyType == typeof(TimeSpan))
            {
                return "TEXT";
            }

            return "TEXT";
        }
        public override string GetTableExistsStatement<T>()
        {
            // The table name is placed inside a string literal; the count is 1 when a table of
            // that name exists and 0 otherwise.
            return "SELECT count(*) FROM sqlite_master WHERE type='table' AND name='" + GetTableName<T>() + "'";
        }
        public override string GetTableColumnsStatement<T>()
        {
            return "SELECT Name FROM PRAGMA_TABLE_INFO('" + GetTableName<T>() + "');";
        }
        public override string GetAddColumnStatement<T>(PropertyInfo property)
        {
            string columnName = GetColumnName(property);
            string dataType = GetColumnDataType(property.PropertyType);
            // Without a ColumnAttribute the new column counts as nullable; a non-nullable one gets
            // no nullability clause.
            bool nullable = property.GetCustomAttribute<Mapping.Attributes.ColumnAttribute>()?.Nullable ?? true;
            return "ALTER TABLE " + GetTableName<T>() + " ADD " + columnName + " " + dataType + " " + (nullable ? "NULL" : string.Empty) + ";";
        }
        public override string GetRemoveColumnStatement<T>(string columnName)
        {
            // This dialect generates no statement for dropping a column; every call throws.
            throw new NotSupportedException();
        }
    }
}
