using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace GartaRix.Data.SqlGeneration
{
    public class SqliteDialect : Dialect
    {
        #region Properties

        public const string NAME = nameof(SqliteDialect);
        /// <summary>
        /// Shared instance using a new StringBuilder for each call and Clear as disposal.
        /// </summary>
        public static readonly Dialect Default = new SqliteDialect();

        #endregion

        #region Private Vars

        /// <summary>
        /// Supplies each method's builder; each method reads the text before passing the builder to
        /// _builderDisposal and does not use it afterwards.
        /// </summary>
        private readonly Func<StringBuilder> _builderCreator;
        private readonly Action<StringBuilder> _builderDisposal;

        #endregion

        #region Constructors

        /// <summary>
        /// Null delegates fall back to allocating a fresh StringBuilder and clearing it after use.
        /// </summary>
        public SqliteDialect(Func<StringBuilder> builderCreator = null, Action<StringBuilder> builderDisposal = null)
        {
            _builderCreator = builderCreator ?? (() => new StringBuilder());
            _builderDisposal = builderDisposal ?? (builder => builder.Clear());
        }

        #endregion

        #region SELECT Statement

        /// <summary>
        /// Appends SELECT, FROM, joins and WHERE, then, for non-count queries, GROUP BY, HAVING,
        /// ORDER BY and paging. Fragments are inserted verbatim, and only a null from is rejected.
        /// </summary>
        public override string GetSelectStatement(
            string tableName,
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
            string keyColumn,
            string fromTableAlias = null,
            string skipParameterName = null,
            string takeParameterName = null)
        {
            StringBuilder builder = _builderCreator();

            // A count query replaces the select list with count(*) and skips grouping, ordering
            // and paging below.
            if (isCount)
            {
                select = Yield("count(*)");
            }

            if (from == null)
            {
                throw new ArgumentException("The From statement is required");
            }

            builder.Append("SELECT ");

            if (select == null || !select.Any())
            {
                builder.Append("*");
            }
            else
            {
                builder.Append(string.Join(", ", select));
            }

            builder.Append(" FROM " + from);

            if (joins != null)
            {
                foreach (string t in joins)
                {
                    builder.Append(t);
                }
            }

            if (!string.IsNullOrWhiteSpace(where))
            {
                builder.Append(" WHERE ");
                builder.Append(where);
            }

            if (!isCount)
            {
                if (groupBy != null && groupBy.Any())
                {
                    builder.Append(" GROUP BY ");
                    builder.Append(string.Join(", ", groupBy));
                }

                if (!string.IsNullOrWhiteSpace(having))
                {
                    builder.Append(" HAVING ");
                    builder.Append(having);
                }

                if (orderBy != null && orderBy.Count() > 0)
                {
                    builder.Append(" ORDER BY ");
                    builder.Append(string.Join(", ", orderBy));
                }

                // A literal value wins over a parameter name; parameter names get an @ prefix, and
                // with neither the clause is omitted.
                string skipCountStr =
                    skip.HasValue
                    ? skip.Value.ToString()
                    : !string.IsNullOrWhiteSpace(skipParameterName) ? "@" + skipParameterName : null;

                string takeCountStr =
                    take.HasValue
                    ? take.Value.ToString()
                    : !string.IsNullOrWhiteSpace(takeParameterName) ? "@" + takeParameterName : null;

                if (takeCountStr != null)
                {
                    builder.Append(" LIMIT " + takeCountStr);
                }

                // SQLite accepts OFFSET only after a LIMIT, so skip without take writes LIMIT -1,
                // meaning no row limit. Example: skip 20 alone gives " LIMIT -1 OFFSET 20"; take
                // 10 with skip 20 gives " LIMIT 10 OFFSET 20".
                if (skipCountStr != null)
                {
                    if (takeCountStr == null)
                    {
                        builder.Append(" LIMIT -1");
                    }
                    builder.Append(" OFFSET " + skipCountStr);
                }
            }

            builder.Append(";");

            string result = builder.ToString();
            _builderDisposal(builder);
            return result;
        }

        #endregion

        #region Related To Selecting Columns From Tables

        /// <summary>
        /// Quotes the name directly rather than through Sanitize, so there is no check for quotes
        /// already present; the alias is appended unquoted. Example: orders with alias o gives
        /// "orders" o.
        /// </summary>
        public override string GetTableName(string tableName, string alias = null)
        {
            return "\"" + tableName + "\"" + (!string.IsNullOrWhiteSpace(alias) ? " " + alias : string.Empty);
        }

        /// <summary>
        /// Builds a join fragment with a leading space for GetSelectStatement to append. Table and
        /// column names are quoted via Sanitize, aliases are not, and each side of ON uses its
        /// alias when given. Example: orders.customer_id to customers.id as LEFT JOIN gives  LEFT
        /// JOIN "customers" ON "orders"."customer_id" = "customers"."id".
        /// </summary>
        public override string GetJoinStatement(
            string srcTableName, 
            string srcColumn, 
            string destTableName, 
            string destColumn, 
            string joinType, 
            string srcAlias = null, 
            string destAlias = null)
        {
            string destTableCons = Sanitize(destTableName) + (!string.IsNullOrWhiteSpace(destAlias) ? " " + destAlias : string.Empty);
            string srcColumnCons = string.IsNullOrWhiteSpace(srcAlias) ? Sanitize(srcTableName) : srcAlias;
            string destColumnCons = string.IsNullOrWhiteSpace(destAlias) ? Sanitize(destTableName) : destAlias;

            return $" {joinType} {destTableCons} ON {srcColumnCons}.{Sanitize(srcColumn)} = {destColumnCons}.{Sanitize(destColumn)}";
        }

        /// <summary>
        /// Returns the column alone when it already names the alias, exactly or after a dot,
        /// matched against both the raw and the quoted alias. Otherwise it appends AS with the
        /// alias unquoted. Example: first with alias fn gives "first" AS fn, but a dotted t.first
        /// stays unquoted as t.first AS fn. An empty column throws inside Sanitize.
        /// </summary>
        public override string GetSelectColumn(
            string column,
            string alias,
            bool avoidSanitization = false)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                return avoidSanitization ? column : Sanitize(column);
            }

            if (column.Equals(alias))
            {
                return avoidSanitization ? column : Sanitize(column);
            }

            if (column.Equals(Sanitize(alias)))
            {
                return column;
            }

            if (column.EndsWith("." + alias))
            {
                return avoidSanitization ? column : Sanitize(column);
            }

            if (column.EndsWith("." + Sanitize(alias)))
            {
                return column;
            }

            return (column.Contains(".")
                ? column : avoidSanitization
                ? column : Sanitize(column)) + " AS " + alias;
        }

        /// <summary>
        /// Ascending order writes no ASC keyword and leaves a trailing space; descending appends
        /// DESC.
        /// </summary>
        public override string GetOrderByColumn(string column, bool isDescending = false)
        {
            return column + " " + (isDescending ? "DESC" : "");
        }

        #endregion

        #region Create Table Query

        /// <summary>
        /// With more than one key column, the key is declared once as a table constraint over
        /// those columns. In that case AUTOINCREMENT is left out.
        /// </summary>
        public override string GetCreateTableStatement(
            string tableName,
            IEnumerable<(string name, Type dataType, bool isKey, bool isKeyAutoIncrement, string nativeDataType, int? length, bool? isNullable)> columnList,
            IEnumerable<(string destinationTableName, string sourceColumn, string destinationColumn)> foreignKeyList)
        {
            IEnumerable<(string Name, Type Type, bool IsKey, bool IsKeyAutoincrement, string Native, int? Length, bool? IsNullable)> columns = columnList;
            IEnumerable<(string ReferenceTableName, string Column, string ReferenceColumn)> foreignKeys = foreignKeyList;
            StringBuilder builder = _builderCreator();
            // Table and column names go in unquoted here, unlike in the insert and update
            // builders.
            builder.Append("CREATE TABLE IF NOT EXISTS " + tableName + " (");
            bool multiKey = columns
                .Count(c => c.IsKey) > 1;

            List<string> columnStrings = new List<string>();
            foreach (var column in columns)
            {
                string columnDataType = GetColumnDataType(column);
                List<string> columnDetails = new List<string> { column.Name + " " + columnDataType };

                if (column.IsNullable != null)
                {
                    columnDetails.Add(column.IsNullable.Value ? "NULL" : "NOT NULL");
                }

                // A single INTEGER key becomes an inline PRIMARY KEY, with AUTOINCREMENT only when
                // its flag is set; other single keys get plain PRIMARY KEY. bool also maps to
                // INTEGER, so a bool key takes the INTEGER path. Example: int key id with the flag
                // gives "id INTEGER PRIMARY KEY AUTOINCREMENT".
                if (column.IsKey && !multiKey)
                {
                    if (columnDataType == "INTEGER")
                    {
                        if (!column.IsKeyAutoincrement)
                        {
                            columnDetails.Add("PRIMARY KEY");
                        }
                        else
                        {
                            columnDetails.Add("PRIMARY KEY AUTOINCREMENT");
                        }
                    }
                    else
                    {
                        columnDetails.Add("PRIMARY KEY");
                    }
                }

                columnStrings.Add(string.Join(" ", columnDetails));
            }

            if (multiKey)
            {
                // Example: keys a and b give PRIMARY KEY(a, b), in column order.
                columnStrings.Add("PRIMARY KEY(" + string.Join(", ", columns.Where(c => c.IsKey).Select(c => c.Name)) + ")");
            }

            foreach (var key in foreignKeys)
            {
                columnStrings.Add($"FOREIGN KEY({key.Column}) REFERENCES {key.ReferenceTableName}({key.ReferenceColumn})");
            }

            // Foreign keys follow the columns and any composite key in one comma-separated list
            // inside the parentheses.
            builder.Append(string.Join(", ", columnStrings));
            builder.Append(");");
            string result = builder.ToString();
            _builderDisposal(builder);
            return result;
        }

        #endregion

        #region Delete Query

        /// <summary>
        /// Blank conditions delete every row; the table name is quoted through Sanitize.
        /// </summary>
        public override string GetDeleteTableStatement(string tableName, string conditions = null)
        {
            if (!string.IsNullOrWhiteSpace(conditions))
            {
                return $"DELETE FROM {Sanitize(tableName)} WHERE {conditions};";
            }

            return $"DELETE FROM {Sanitize(tableName)};";
        }

        #endregion

        #region Data Types (Private)

        /// <summary>
        /// A non-blank native type is returned as-is, and Nullable&lt;T&gt; is unwrapped. Each
        /// listed type maps to one of INTEGER, REAL, BLOB or TEXT. Types not listed, including
        /// sbyte and enums, fall through to TEXT, and length is ignored.
        /// </summary>
        private static string GetColumnDataType((string Name, Type Type, bool IsKey, bool IsKeyAutoincrement, string Native, int? Length, bool? IsNullable) column)
        {
            if (!string.IsNullOrWhiteSpace(column.Native))
            {
                return column.Native;
            }

            Type colType = column.Type;
            if (TypeExtensions.IsNullableType(colType))
            {
                colType = Nullable.GetUnderlyingType(colType);
            }

            if (colType == typeof(int) ||
                colType == typeof(long) ||
                colType == typeof(byte) ||
                colType == typeof(ulong) ||
                colType == typeof(uint) ||
                colType == typeof(short) ||
                colType == typeof(ushort) ||
                colType == typeof(bool))
            {
                return "INTEGER";
            }

            if (colType == typeof(float) ||
                colType == typeof(double) ||
                colType == typeof(decimal))
            {
                return "REAL";
            }

            if (colType == typeof(byte[]) ||
                colType == typeof(Guid))
            {
                return "BLOB";
            }

            if (colType == typeof(char) ||
                colType == typeof(string) ||
                colType == typeof(DateTime) ||
                colType == typeof(DateTimeOffset) ||
                colType == typeof(TimeSpan))
            {
                return "TEXT";
            }

            return "TEXT";
        }

        #endregion

        #region Table Exists Queries

        public override string GetTableExistsStatement(string tableName, string databaseName = null)
        {
            // Returns a row count rather than a boolean, so callers test for non-zero. The name
            // goes in as an escaped literal, and databaseName is not used.
            return $"SELECT count(*) FROM sqlite_master WHERE type='table' AND name='{EscapeLiteral(tableName)}';";
        }
        public override string GetTableColumnsStatement(string tableName, string databaseName = null)
        {
            return $"SELECT Name FROM PRAGMA_TABLE_INFO('{EscapeLiteral(tableName)}');";
        }

        #endregion

        #region Alter Table Query

        /// <summary>
        /// Packs the arguments into GetColumnDataType's tuple, so mapping matches CREATE TABLE. A
        /// null isNullable writes NULL; false writes nothing. Example: people, age, int gives
        /// "ALTER TABLE people ADD age INTEGER NULL;".
        /// </summary>
        public override string GetAddColumnStatement(
            string tableName,
            string columnName,
            Type dataType,
            bool isKey,
            bool isKeyAutoincrement,
            bool? isNullable = null,
            int? length = null,
            string nativeDataType = null)
        {
            string dataTypeString = GetColumnDataType((columnName, dataType, isKey, isKeyAutoincrement, nativeDataType, length, isNullable));
            bool isNullableVal = isNullable ?? true;

            return $"ALTER TABLE {tableName} ADD {columnName} {dataTypeString} {(isNullableVal ? "NULL" : string.Empty)};";
        }

        /// <summary>
        /// Always throws; no statement is generated for dropping a column.
        /// </summary>
        public override string GetRemoveColumnStatement(string tableName, string columnName)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Sanitization (Cleaning) Strings

        /// <summary>
        /// AggressiveInlining asks the JIT to inline this method at its call sites.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string Sanitize(string value)
        {
            // Example: name becomes "name", while "name" is returned unchanged. A dotted t.name
            // becomes "t.name", one identifier. An empty string throws IndexOutOfRangeException at
            // value[0], and null throws NullReferenceException.
            return value[0] == '"' && value[value.Length - 1] == '"'
                ? value : $"\"{value}\"";
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal; null stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        #endregion

        #region Insert Query

        public override string GetInsertRecordStatement(string tableName, IEnumerable<string> columns, bool returnIdentity = false)
        {
            StringBuilder builder = _builderCreator();
            builder.Append($"INSERT INTO {Sanitize(tableName)} (");
            var arr = columns.ToArray();
            for (int i = 0; i < arr.Length; ++i)
            {
                builder.Append(Sanitize(arr[i]));
                if (i < arr.Length - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append(") VALUES (");
            for (int i = 0; i < arr.Length; ++i)
            {
                builder.Append("@");
                builder.Append(arr[i]);
                if (i < arr.Length - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append(");");
            if (returnIdentity)
            {
                // last_insert_rowid() returns the rowid of the connection's most recent successful
                // insert, which equals an INTEGER PRIMARY KEY value.
                builder.Append($"SELECT last_insert_rowid() AS INSERTED_ID;");
            }
            string result = builder.ToString();
            _builderDisposal(builder);
            return result;
        }

        #endregion

        #region Update Query

        public override string GetUpdateRecordStatement(string tableName, IEnumerable<string> updateColumns, string where)
        {
            StringBuilder builder = _builderCreator();
            builder.Append($"UPDATE {Sanitize(tableName)} SET ");
            foreach (var c in updateColumns)
            {
                builder.Append($"{Sanitize(c)} = @{c},");
            }

            // Drops the trailing comma; with no columns it removes the space after SET instead.
            builder.Remove(builder.Length - 1, 1);

            if (!string.IsNullOrWhiteSpace(where))
            {
                builder.Append(" WHERE ");
                builder.Append(where);
            }

            builder.Append(";");
            string result = builder.ToString();
            _builderDisposal(builder);
            return result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Wraps one item as a lazy single-element sequence; used to swap the select list for
        /// count(*).
        /// </summary>
        internal static IEnumerable<T> Yield<T>(T item)
        {
            yield return item;
        }

        #endregion
    }
}
