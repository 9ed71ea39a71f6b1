/*
 * Builds PostgreSQL statement text as plain strings: SELECT with optional joins, grouping and
 * LIMIT/OFFSET paging, CREATE TABLE with sequence-backed integer keys, schema lookups in
 * information_schema, and INSERT, UPDATE, DELETE and ALTER TABLE forms. Methods that assemble text
 * piece by piece take a StringBuilder from the creator delegate, copy its text out with ToString,
 * and only then hand it to the disposal delegate. A pooled builder is therefore returned only
 * after its content has been read. Sanitize returns identifiers unchanged, so names reach the SQL
 * exactly as callers pass them. Insert and update values are referenced as @-prefixed parameters
 * named after their columns. Table and schema names in the lookup queries are quoted as literals
 * through EscapeLiteral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GartaRix.Data.SqlGeneration
{
    public class PostgreSqlDialect : Dialect
    {
        #region Properties

        public const string NAME = nameof(PostgreSqlDialect);
        /// <summary>
        /// Shared instance with a 255-character varchar default, a new StringBuilder for each call,
        /// and Clear as disposal.
        /// </summary>
        public static readonly Dialect Default = new PostgreSqlDialect();

        #endregion 

        #region Private Vars

        /// <summary>
        /// Length used for string columns that give none; GetDataTypeWithLength turns it into
        /// varchar(n).
        /// </summary>
        private readonly int _defaultVarCharLength;
        /// <summary>
        /// Supplies the builder for each statement. Each method reads the builder's text before
        /// passing it to _builderDisposal and does not touch it afterwards.
        /// </summary>
        private readonly Func<StringBuilder> _builderCreator;
        private readonly Action<StringBuilder> _builderDisposal;

        #endregion

        #region Constructors

        /// <summary>
        /// Null delegates fall back to allocating a fresh StringBuilder and clearing it when done.
        /// defaultVarCharLength is stored as given, with no range check.
        /// </summary>
        public PostgreSqlDialect(int defaultVarCharLength = 255, Func<StringBuilder> builderCreator = null, Action<StringBuilder> builderDisposal = null)
        {
            _defaultVarCharLength = defaultVarCharLength;
            _builderCreator = builderCreator ?? (() => new StringBuilder());
            _builderDisposal = builderDisposal ?? (builder => builder.Clear());
        }

        #endregion

        #region SELECT Statement

        /// <summary>
        /// Appends clauses in SQL order: SELECT list, FROM, joins and WHERE, then, for non-count
        /// queries only, GROUP BY, HAVING, ORDER BY and paging. Clause texts are inserted verbatim,
        /// so callers supply finished fragments such as those from GetSelectColumn and
        /// GetJoinStatement.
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
            
            // A count query replaces any requested select list with count(*). Further down it also
            // drops grouping, ordering and paging.
            if (isCount)
            {
                select = Yield("count(*)");
            }

            // Only null is rejected, with ArgumentException; a blank from passes and yields "FROM
            // " with nothing after it.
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

            // Each join fragment is appended with no separator. This relies on the leading space
            // that GetJoinStatement puts in front of its output.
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

                // A literal skip or take value wins over a parameter name, and parameter names get
                // an @ prefix for binding. With neither, that part is left out.
                string skipCountStr =
                    skip.HasValue
                    ? skip.Value.ToString()
                    : !string.IsNullOrWhiteSpace(skipParameterName) ? "@" + skipParameterName : null;

                string takeCountStr =
                    take.HasValue
                    ? take.Value.ToString()
                    : !string.IsNullOrWhiteSpace(takeParameterName) ? "@" + takeParameterName : null;

                // Example: take 10 and skip 20 give " LIMIT 10 OFFSET 20"; skip 20 alone gives "
                // OFFSET 20"; takeParameterName "pageSize" alone gives " LIMIT @pageSize".
                if (takeCountStr != null && skipCountStr != null)
                {
                    builder.Append(" LIMIT " + takeCountStr + " OFFSET " + skipCountStr);
                }
                else if (takeCountStr != null)
                {
                    builder.Append(" LIMIT " + takeCountStr);
                }
                else if(skipCountStr != null)
                {
                    builder.Append(" OFFSET " + skipCountStr);
                }
            }

            builder.Append(";");
            // The text is copied out before disposal because the default disposal clears the
            // builder.
            string result = builder.ToString();
            _builderDisposal(builder);
            return result;
        }

        #endregion

        #region Related To Selecting Columns From Tables

        public override string GetTableName(string tableName, string alias = null)
        {
            // Example: "orders" with alias "o" gives "orders o"; a blank alias adds nothing.
            return Sanitize(tableName) + (!string.IsNullOrWhiteSpace(alias) ? " " + alias : string.Empty);
        }

        /// <summary>
        /// Produces a join fragment starting with a space, so GetSelectStatement can append it
        /// directly. Each side of ON is qualified by its alias when one is given, otherwise by its
        /// table name. Example: orders.customer_id joined as INNER JOIN to customers.id with
        /// destAlias "c" gives " INNER JOIN customers c ON orders.customer_id = c.id".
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
        /// Adds "AS alias" only when the column does not already name the alias, exactly or after a
        /// dot, checked against both the raw and the sanitized alias. Because Sanitize returns its
        /// input here, avoidSanitization does not change the output. A null column with a non-blank
        /// alias throws NullReferenceException at the first Equals.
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

            // Example: "t.first" with alias "fn" gives "t.first AS fn", while "t.name" with alias
            // "name" was already returned unchanged above. Dotted columns bypass Sanitize in this
            // branch.
            return (column.Contains(".")
                ? column : avoidSanitization
                ? column : Sanitize(column)) + " AS " + alias;
        }

        /// <summary>
        /// Ascending order writes no ASC keyword and leaves a trailing space, as in "name ";
        /// descending gives "name DESC".
        /// </summary>
        public override string GetOrderByColumn(string column, bool isDescending = false)
        {
            return column + " " + (isDescending ? "DESC" : "");
        }

        #endregion

        #region Sanitization (Cleaning) Strings

        /// <summary>
        /// Identifiers pass through unchanged, so any quoting or casing must already be present in
        /// what callers pass.
        /// </summary>
        public override string Sanitize(string value)
        {
            return value;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal; for example, it's
        /// becomes it''s. Null stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Example: null or "" gives current_schema(); "sales" gives 'sales'.
        /// </summary>
        private static string SchemaCondition(string databaseName)
        {
            return string.IsNullOrEmpty(databaseName) ? "current_schema()" : $"'{EscapeLiteral(databaseName)}'";
        }

        #endregion

        #region Create Table Query

        /// <summary>
        /// Emits one CREATE TABLE IF NOT EXISTS statement followed by any ALTER SEQUENCE
        /// statements. columns is enumerated three times (for the key count, the column loop and
        /// the composite key list), so a lazy sequence is re-evaluated each time. Table, column and
        /// foreign-key names are written without Sanitize.
        /// </summary>
        public override string GetCreateTableStatement(
            string tableName,
            IEnumerable<(string name, Type dataType, bool isKey, bool isKeyAutoIncrement, string nativeDataType, int? length, bool? isNullable)> columnList,
            IEnumerable<(string destinationTableName, string sourceColumn, string destinationColumn)> foreignKeyList)
        {
            // These assignments only rename tuple elements; tuple conversion ignores names, so
            // element positions must match.
            IEnumerable<(string Name, Type Type, bool IsKey, bool IsKeyAutoincrement, string Native, int? Length, bool? IsNullable)> columns = columnList;
            IEnumerable<(string ReferenceTableName, string Column, string ReferenceColumn)> foreignKeys = foreignKeyList;
            StringBuilder builder = _builderCreator();
            builder.Append("CREATE TABLE IF NOT EXISTS " + tableName + " (");
            // When more than one column is a key, no column gets its own PRIMARY KEY; one composite
            // PRIMARY KEY is added instead. Each integer key still gets its sequence default.
            bool multiKey = columns
                .Count(c => c.IsKey) > 1;

            List<string> columnStrings = new List<string>();
            List<string> sequenceStrings = new List<string>();

            foreach (var column in columns)
            {
                string columnDataType = GetColumnDataType(column);
                List<string> columnDetails = new List<string> { column.Name + " " + columnDataType };

                if (column.IsNullable != null)
                {
                    columnDetails.Add(column.IsNullable.Value ? "NULL" : "NOT NULL");
                }

                if (column.IsKey)
                {
                    // Only the exact string "integer" triggers the sequence default.
                    // GetColumnDataType returns it for int, uint and enums; a native type such as
                    // "INTEGER", or a bigint key, gets no default. IsKeyAutoincrement is not
                    // consulted.
                    if (columnDataType == "integer")
                    {
                        if (multiKey)
                        {
                            columnDetails.Add($"NOT NULL DEFAULT nextval('{tableName}_{column.Name}_seq')");
                        }
                        else
                        {
                            // Example: table "items" with a single int key "id" gives "id integer
                            // NOT NULL DEFAULT nextval('items_id_seq') PRIMARY KEY".
                            columnDetails.Add($"NOT NULL DEFAULT nextval('{tableName}_{column.Name}_seq') PRIMARY KEY");
                        }
                        // Kept apart so these statements come after the CREATE TABLE that defines
                        // the column. For the example above this is "ALTER SEQUENCE items_id_seq
                        // OWNED BY items.id;".
                        sequenceStrings.Add($"ALTER SEQUENCE {tableName}_{column.Name}_seq OWNED BY {tableName}.{column.Name};");
                    }
                    else if (!multiKey)
                    {
                        columnDetails.Add("PRIMARY KEY");
                    }
                }

                columnStrings.Add(string.Join(" ", columnDetails));
            }

            if (multiKey)
            {
                // Example: keys "a" and "b" give "PRIMARY KEY(a, b)", listed in column order.
                columnStrings.Add($"PRIMARY KEY({string.Join(", ", columns.Where(c => c.IsKey).Select(c => c.Name))})");
            }

            foreach (var key in foreignKeys)
            {
                columnStrings.Add($"FOREIGN KEY({key.Column}) REFERENCES {key.ReferenceTableName}({key.ReferenceColumn})");
            }

            builder.Append(string.Join(", ", columnStrings));

            builder.Append(");");
            // Sequence statements are appended straight after ");" with no space between
            // statements.
            foreach (var sequenceString in sequenceStrings)
            {
                builder.Append(sequenceString);
            }

            string result = builder.ToString().Trim();
            _builderDisposal(builder);
            return result;
        }

        #endregion

        #region Table Exists Queries

        public override string GetTableExistsStatement(string tableName, string databaseName = null)
        {
            // With no databaseName, the schema filter uses the session's current schema.
            return $"SELECT EXISTS (SELECT 1 FROM information_schema.tables WHERE table_schema = {SchemaCondition(databaseName)} AND table_name = '{EscapeLiteral(tableName)}' LIMIT 1);";
        }
        /// <summary>
        /// Lists the table's column names in the given schema, or in current_schema() when
        /// databaseName is null or empty. Both names go in as escaped literals.
        /// </summary>
        public override string GetTableColumnsStatement(string tableName, string databaseName = null)
        {
            return $"SELECT column_name FROM information_schema.columns WHERE table_schema = {SchemaCondition(databaseName)} AND table_name = '{EscapeLiteral(tableName)}';";
        }

        #endregion

        #region Alter Table Query

        /// <summary>
        /// Reuses GetColumnDataType by packing the arguments into its tuple, so native type, length
        /// and nullable unwrapping behave as in CREATE TABLE. A null isNullable counts as nullable
        /// and writes NULL; false writes nothing, leaving a space before the semicolon. isKey adds
        /// no key clause. Example: people, age, int gives "ALTER TABLE people ADD age integer
        /// NULL;".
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

        public override string GetRemoveColumnStatement(string tableName, string column)
        {
            return $"ALTER TABLE {tableName} DROP COLUMN { Sanitize(column) };";
        }

        #endregion

        #region Delete Query

        /// <summary>
        /// A blank where produces an unconditioned DELETE that removes every row.
        /// </summary>
        public override string GetDeleteTableStatement(string tableName, string where = null)
        {
            if (!string.IsNullOrWhiteSpace(where))
            {
                return $"DELETE FROM {tableName} WHERE {where};";
            }

            return $"DELETE FROM {tableName};";
        }

        #endregion

        #region Insert Query

        public override string GetInsertRecordStatement(string tableName, IEnumerable<string> columns, bool returnIdentity = false)
        {
            StringBuilder builder = _builderCreator();
            builder.Append($"INSERT INTO {tableName} (");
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
            // Appends a second statement. lastval() returns the value most recently produced by
            // nextval in this session, which is the new key when the table's key has a sequence
            // default.
            if (returnIdentity)
            {
                builder.Append($"SELECT lastval() AS INSERTED_ID;");
            }
            string result = builder.ToString();
            _builderDisposal(builder);
            return result;
        }

        #endregion

        #region Update Query

        public override string GetUpdateRecordStatement(string tableName, IEnumerable<string> updateColumns, string where = null)
        {
            StringBuilder builder = _builderCreator();
            builder.Append($"UPDATE {tableName} SET ");
            foreach (var c in updateColumns)
            {
                builder.Append($"{Sanitize(c)} = @{c},");
            }

            // Drops the comma left by the last assignment; with no columns it removes the space
            // after SET instead.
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

        #region Data Types (Private)

        /// <summary>
        /// A non-blank native type is returned as-is and overrides every mapping. Nullable&lt;T&gt;
        /// is unwrapped, so int? maps like int. Unsigned types map to the signed type of the same
        /// width, for example uint to integer. A type matching no branch yields an empty string.
        /// </summary>
        private string GetColumnDataType((string Name, Type Type, bool IsKey, bool IsKeyAutoincrement, string Native, int? Length, bool? IsNullable) column)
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

            string type = "";
            if (colType == typeof(byte) ||
                colType == typeof(sbyte) ||
                colType == typeof(short) ||
                colType == typeof(ushort))
            {
                type = "smallint";
            }
            else if (colType == typeof(int) ||
                colType == typeof(uint))
            {
                type = "integer";
            }
            else if (colType == typeof(long) ||
                colType == typeof(ulong))
            {
                type = "bigint";
            }
            else if (colType == typeof(float))
            {
                type = "real";
            }
            else if (colType == typeof(double))
            {
                type = "double precision";
            }
            else if (colType == typeof(decimal))
            {
                type = "numeric";
            }
            else if (colType == typeof(DateTime))
            {
                type = "timestamp";
            }
            else if (colType == typeof(DateTimeOffset))
            {
                type = "timestamp with time zone";
            }
            else if (colType == typeof(TimeSpan))
            {
                type = "time";
            }
            else if (colType == typeof(char))
            {
                type = "char(1)";
            }
            else if (colType == typeof(string))
            {
                // Example with the default 255: no length gives varchar(255), length 50 gives
                // varchar(50), and length int.MaxValue gives text.
                type = GetDataTypeWithLength("varchar", column.Length, _defaultVarCharLength);
            }
            else if (colType == typeof(Guid))
            {
                type = "uuid";
            }
            else if (colType.IsEnum)
            {
                // Enum CLR types are stored as their integer values.
                type = "integer";
            }
            else if (colType == typeof(bool))
            {
                type = "boolean";
            }
            else if (colType == typeof(byte[]))
            {
                type = "bytea";
            }
            else if (colType == typeof(object))
            {
                type = "json";
            }

            return type;
        }

        /// <summary>
        /// Returns text when no default is given or the length is int.MaxValue. Otherwise it
        /// returns dataType with the explicit length, or with the default when none is given.
        /// </summary>
        private static string GetDataTypeWithLength(string dataType, int? length, int? defaultLength = null)
        {
            if (defaultLength == null || length == int.MaxValue)
            {
                return "text";
            }

            return string.Format("{0}({1})", dataType, length ?? defaultLength);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Wraps one item as a lazy single-element sequence; GetSelectStatement uses it to swap the
        /// select list for count(*).
        /// </summary>
        internal static IEnumerable<T> Yield<T>(T item)
        {
            yield return item;
        }

        #endregion
    }
}
