/*
 * Builds SQL Server statement text for mapped entity types: SELECTs with optional counting and
 * paging, join fragments, column and ordering fragments, guarded CREATE TABLE scripts, and
 * column-add, column-drop, column-list and delete statements. Table names, column names, keys,
 * nullability and foreign-key metadata come from ClassDescriptor, keyed by the generic type or a
 * PropertyInfo, and this class only concatenates strings. GetColumnDataType maps CLR property
 * types to SQL types for both the create-table and add-column paths. The one instance is exposed
 * through Instance and holds no state, so its methods can be called in any order.
 */
using GartaRix.Data.Mapping;
using GartaRix.Data.Mapping.Attributes;
using GartaRix.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GartaRix.Data.SqlGeneration
{
    public class SqlServerDialect : Dialect
    {
        /// <summary>
        /// The only instance, since the constructor below is private; the class has no instance
        /// fields.
        /// </summary>
        public static readonly Dialect Instance = new SqlServerDialect();

        private SqlServerDialect()
        {

        }

        /// <summary>
        /// Appends clauses in SQL order. Without skip, take becomes TOP n and orderBy a trailing
        /// ORDER BY. With skip, the query is wrapped in an outer SELECT over a ROW_NUMBER column
        /// and filtered on it. Example: skip 0, take 10, no orderBy, no joins, key Id gives "SELECT
        /// * FROM (SELECT ROW_NUMBER() OVER (ORDER BY Id) AS RowNum, * FROM T WITH (NOLOCK) ) paged
        /// WHERE RowNum BETWEEN 1 AND 10".
        /// </summary>
        public override string GetSelectStatement<T>(
            IEnumerable<string> select,
            string from,
            IEnumerable<string> joins,
            string where,
            IEnumerable<string> groupBy,
            string having,
            IEnumerable<string> orderBy,
            bool isCount,
            int? skip,
            int? take,
            string fromTableAlias = null)
        {
            var str = new StringBuilder();

            // Replacing select before any text is written makes the select list a single count(*)
            // whatever columns were passed.
            if (isCount)
                select = "count(*)".ToSingleEnumerable();

            if (from == null)
                throw new Exception("The From statement is required");

            // The wrapper opened here is closed by " ) paged" further down, under the same
            // not-count and skip-set condition, so the parentheses always pair up.
            if (!isCount && skip != null)
                str.Append("SELECT * FROM (");

            str.Append("SELECT ");

            // TOP is written only when neither counting nor paging; when skip is set, take instead
            // becomes the upper RowNum bound.
            if (!isCount && skip == null)
                if (take != null)
                    str.AppendFormat("TOP {0} ", take.Value);

            var orderCount = orderBy == null ? 0 : orderBy.Count();

            if (!isCount && skip != null)
            {
                var orderStatement = "";
                // ROW_NUMBER needs an ORDER BY, so without orderBy the key column is used,
                // qualified when joins exist so it cannot clash with a joined table's column.
                // Example: joins present, alias "o", key Id gives "o.Id"; no alias gives the
                // mapped table name plus ".Id".
                if (orderCount > 0)
                    orderStatement = string.Join(",", orderBy);
                else
                    orderStatement = joins.Any() ? (string.IsNullOrWhiteSpace(fromTableAlias) ? ClassDescriptor.GetTableName<T>() : fromTableAlias) + "." + ClassDescriptor.GetKeyColumnName<T>() : ClassDescriptor.GetKeyColumnName<T>();

                // RowNum is written before the select list so the outer query can filter on it by
                // name.
                str.AppendFormat("ROW_NUMBER() OVER (ORDER BY {0}) AS RowNum, ", orderStatement);
            }

            if (select == null || !select.Any())
                str.Append("*");
            else
                str.Append(string.Join(", ", select));

            // The NOLOCK hint reads without shared locks and can return rows from uncommitted
            // transactions.
            str.Append(" FROM " + from + " WITH (NOLOCK)");

            // Join fragments are appended unchanged; GetJoinStatement output starts with a space,
            // so consecutive joins stay separated.
            foreach (var join in joins)
                str.Append(join);

            if (!string.IsNullOrWhiteSpace(where))
            {
                str.Append(" WHERE ");
                str.Append(where);
            }

            // Count queries get no GROUP BY, HAVING, ORDER BY or paging filter.
            if (!isCount)
            {
                if (groupBy != null && groupBy.Any())
                {
                    str.Append(" GROUP BY ");
                    str.Append(string.Join(", ", groupBy));
                }

                if (!string.IsNullOrWhiteSpace(having))
                {
                    str.Append(" HAVING ");
                    str.Append(having);
                }


                // In the paged form the ordering already lives in the ROW_NUMBER window, and SQL
                // Server rejects ORDER BY inside a derived table that has no TOP.
                if (skip == null)
                {
                    if (orderBy != null && orderCount > 0)
                    {
                        str.Append(" ORDER BY ");
                        str.Append(string.Join(", ", orderBy));
                    }
                }

                if (skip != null)
                {
                    str.Append(" ) paged");
                    // Rows are numbered from 1, so skip is zero-based: skip 20, take 10 gives
                    // RowNum BETWEEN 21 AND 30. If take is null, only the lower bound is
                    // applied.
                    str.AppendFormat(take != null ? " WHERE RowNum BETWEEN {0} AND {1}" : " WHERE RowNum >= {0}", skip + 1, skip + take);
                }
            }

            return str.ToString();
        }

        public override string GetTableName<T>(string alias = null)
        {
            // Example: alias "o" on a type mapped to Orders gives "Orders o"; a blank alias gives
            // the bare table name.
            return ClassDescriptor.GetTableName<T>() + (!string.IsNullOrWhiteSpace(alias) ? " " + alias : string.Empty);
        }

        /// <summary>
        /// The destination table is written with its alias, and each side of ON is named by its
        /// alias when given, else its table name. Example:
        /// ("Orders","CustomerId","Customers","Id","LEFT JOIN",null,"c") gives " LEFT JOIN
        /// Customers c WITH (NOLOCK) ON Orders.CustomerId = c.Id".
        /// </summary>
        public override string GetJoinStatement(string srcTableName, string srcColumn, string destTableName, string destColumn,
            string joinType, string srcAlias = null, string destAlias = null)
        {
            var destTableNameWithAlias = destTableName + (!string.IsNullOrWhiteSpace(destAlias) ? " " + destAlias : string.Empty);
            var finalSrcTableName = string.IsNullOrWhiteSpace(srcAlias) ? srcTableName : srcAlias;
            var finalDestTableName = string.IsNullOrWhiteSpace(destAlias) ? destTableName : destAlias;
            return " " + joinType + " " + destTableNameWithAlias + " WITH (NOLOCK) ON " + finalSrcTableName + "." + srcColumn + " = " + finalDestTableName + "." + destColumn;
        }

        /// <summary>
        /// AS is added only when the alias adds something. Example: ("o.Total","Total") stays
        /// "o.Total", while ("o.Total","Sum") becomes "o.Total AS Sum".
        /// </summary>
        public override string GetSelectColumn(string column, string alias)
        {
            if (string.IsNullOrWhiteSpace(alias))
                return column;

            if (column.Equals(alias))
                return column;

            if (column.EndsWith("." + alias))
                return column;

            return column + " AS " + alias;
        }

        public override string GetOrderByColumn(string column, OrderColumnDirection direction)
        {
            // Ascending emits no keyword and relies on SQL's default ascending order.
            return column + (direction == OrderColumnDirection.Asc ? "" : " DESC");
        }

        public override string GetCreateTableStatement<T>()
        {
            var tableName = ClassDescriptor.GetTableName<T>();
            var statement = new StringBuilder();
            var keyHasMultipleColumns = ClassDescriptor.HasMultipleKeys<T>();

            // The OBJECT_ID check on a user table ('U') makes the script do nothing when the table
            // already exists, so it can be run repeatedly.
            statement.Append("IF OBJECT_ID(N'" + tableName + "', N'U') IS NULL BEGIN ");
            statement.Append("CREATE TABLE " + tableName + " (");


            var columnDefinitions = new List<string>();
            foreach (var column in ClassDescriptor.GetColumns<T>())
            {
                // Foreign, formula and not-mapped properties produce no column.
                if (ClassDescriptor.IsForeignColumn(column.Key))
                    continue;

                if (ClassDescriptor.IsFormulaColumn(column.Key))
                    continue;

                if (ClassDescriptor.IsNotMapped(column.Key))
                    continue;

                var columnDefinition = new List<string>();
                var toNativeType = GetColumnDataType(column.Key);
                // Brackets let column names that are reserved words or contain spaces be used.
                columnDefinition.Add("[" + column.Value + "] " + toNativeType);

                var isNullable = ClassDescriptor.IsNullable(column.Key);
                // A null result writes neither NULL nor NOT NULL, leaving the server default.
                if (isNullable != null)
                    columnDefinition.Add(isNullable.Value ? "NULL" : "NOT NULL");

                if (ClassDescriptor.IsKey(column.Key) && !keyHasMultipleColumns)
                {
                    // IDENTITY is added only for a single-column integer key that is not marked as
                    // assigned. Non-integer keys get a plain PRIMARY KEY; composite keys get one
                    // table-level PRIMARY KEY below.
                    if (toNativeType == "int" || toNativeType == "tinyint" || toNativeType == "smallint" || toNativeType == "bigint")
                    {
                        if (ClassDescriptor.IsKeyAssigned(column.Key))
                            columnDefinition.Add("PRIMARY KEY");
                        else
                            columnDefinition.Add("PRIMARY KEY IDENTITY");
                    }
                    else
                    {
                        columnDefinition.Add("PRIMARY KEY");
                    }
                }
                columnDefinitions.Add(string.Join(" ", columnDefinition));
            }

            // A composite key becomes one table-level constraint over all key columns, in the
            // order GetColumns returns them.
            if (keyHasMultipleColumns)
                columnDefinitions.Add("PRIMARY KEY (" + string.Join(", ", ClassDescriptor.GetColumns<T>().Where(c => ClassDescriptor.IsKey(c.Key)).Select(c => "[" + c.Value + "]")) + ")");

            foreach (var foreignProperty in ClassDescriptor.GetForeignProperties<T>())
            {
                var foreignMap = ClassDescriptor.GetForeignColumn(foreignProperty);
                // The constraint name is built from the table name and the local key column,
                // e.g. [FK_Orders_CustomerId]; bracketed, as a schema-qualified table name has a dot.
                columnDefinitions.Add("CONSTRAINT [FK_" + tableName + "_" + foreignMap.ThisKey + "] FOREIGN KEY (" + foreignMap.ThisKey + ") REFERENCES " + foreignMap.OtherTable + "(" + foreignMap.OtherKey + ")");
            }

            // The closing parenthesis ends CREATE TABLE and END closes the BEGIN opened by the
            // existence check.
            statement.Append(string.Join(", ", columnDefinitions));
            statement.Append(");");
            statement.Append(" END;");

            return statement.ToString();
        }

        private static string GetDataTypeWithLength(string dataType, int? length, int? defaultLength = null)
        {
            // Precedence is explicit length, then default, then max. Example: a string with no
            // length gives varchar(255); a byte array with no length gives varbinary(max).
            return dataType + "(" + (length != null ? length.ToString() : defaultLength != null ? defaultLength.ToString() : "max") + ")";
        }

        private static string GetColumnDataType(PropertyInfo property)
        {
            var name = property.Name;
            var type = property.PropertyType;
            var attribute = property.GetCustomAttribute<ColumnAttribute>();
            var length = attribute?.Length;
            var nativeDataType = attribute?.NativeDataType;

            // An explicit native type overrides every mapping below and ignores the attribute's
            // length.
            if (!string.IsNullOrWhiteSpace(nativeDataType))
                return nativeDataType;

            // Nullable value types map to the same SQL type as their underlying type.
            if (type.IsNullableType())
                type = Nullable.GetUnderlyingType(type);

            if (type == typeof(Guid))
                return "uniqueidentifier";
            if (type == typeof(byte[]))
                return GetDataTypeWithLength("varbinary", length);
            if (type == typeof(bool))
                return "bit";
            // Unsigned types map to the signed SQL type of the same width.
            if (type == typeof(long) || type == typeof(ulong))
                return "bigint";
            if (type == typeof(int) || type == typeof(uint))
                return "int";
            if (type == typeof(byte))
                return "tinyint";
            if (type == typeof(short) || type == typeof(ushort))
                return "smallint";
            if (type == typeof(float))
                return "real";
            if (type == typeof(double))
                return "float";
            // Precision and scale are fixed at 38 and 18 for every decimal property.
            if (type == typeof(decimal))
                return "decimal(38, 18)";
            if (type == typeof(TimeSpan))
                return "time";
            if (type == typeof(DateTime))
                return "datetime";
            if (type == typeof(DateTimeOffset))
                return "datetimeoffset";
            if (type == typeof(char))
                return "char(1)";
            if (type == typeof(string))
                return GetDataTypeWithLength("varchar", length, 255);
            // Enums are stored as int, whatever their underlying type.
            if (type.IsEnum)
                return "int";

            // Any other type, such as a class or a list, needs NativeDataType set on its
            // ColumnAttribute.
            throw new Exception("The property " + name + " must specify a native data type using the ColumnAttribute");
        }

        public override string GetDeleteTableStatement<T>(string conditions = null)
        {
            // Conditions are appended verbatim after WHERE; null or blank conditions produce an
            // unfiltered DELETE that removes every row.
            if (!string.IsNullOrWhiteSpace(conditions))
                return "DELETE FROM " + ClassDescriptor.GetTableName<T>() + " WHERE " + conditions;

            return "DELETE FROM " + ClassDescriptor.GetTableName<T>();
        }

        public override string GetTableExistsStatement<T>()
        {
            // OBJECT_ID yields NULL for a missing table, and NULL > 0 is not true, so the ELSE
            // branch returns 0.
            return "IF OBJECT_ID('" + ClassDescriptor.GetTableName<T>() + "', 'U') > 0 SELECT 1 ELSE SELECT 0;";
        }

        public override string GetTableColumnsStatement<T>()
        {
            // Columns are matched by table name only, and the msrepl_tran_version column is
            // excluded from the list.
            return "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'" + ClassDescriptor.GetTableName<T>() + "' AND COLUMN_NAME <> 'msrepl_tran_version'";
        }

        public override string GetAddColumnStatement<T>(PropertyInfo property)
        {
            var columnName = ClassDescriptor.GetColumnName(property);
            // Nullability defaults to true when there is no attribute or its Nullable is unset;
            // when false, neither NULL nor NOT NULL is written.
            var isNullable = property.GetCustomAttribute<ColumnAttribute>()?.Nullable ?? true;

            return "ALTER TABLE " + ClassDescriptor.GetTableName<T>() + " ADD " + columnName + " " + GetColumnDataType(property) + " " + (isNullable ? "NULL" : string.Empty) + ";";
        }

        public override string GetRemoveColumnStatement<T>(string columnName)
        {
            // The column name is appended as given, with no brackets added.
            return "ALTER TABLE " + ClassDescriptor.GetTableName<T>() + " DROP COLUMN " + columnName + ";";
        }
    }
}
