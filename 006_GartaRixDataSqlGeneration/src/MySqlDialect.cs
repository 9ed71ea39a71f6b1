/*
 * Generates MySQL statement text: identifiers are wrapped in backticks by Sanitize, values are
 * referenced as @-prefixed parameters, and paging uses LIMIT offset,count. Each method that builds
 * text takes a StringBuilder from the injected factory, reads the result with ToString and only
 * then hands the builder to the disposal callback, so callers can pool builders.
 * GetCreateTableStatement and GetAddColumnStatement share GetColumnDataType to map CLR types to
 * MySQL types. Schema lookups go through information_schema with escaped string literals.
 */
namespace GartaRix.Data.SqlGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;

    public class MySqlDialect : Dialect
    {
        public const string NAME = "SqliteDialect";

        /// <summary>
        /// Shared instance with a default VARCHAR length of 255, a new StringBuilder per call and
        /// Clear as the disposal step.
        /// </summary>
        public static readonly Dialect Default
            = new MySqlDialect();

        /// <summary>
        /// Length used for string columns that give no explicit length, producing for example
        /// VARCHAR(255).
        /// </summary>
        private readonly int _defaultVarCharLength;
        /// <summary>
        /// Creator and disposal form a pair: every builder taken from _builderCreator is passed to
        /// _builderDisposal once the result string exists.
        /// </summary>
        private readonly Func<StringBuilder> _builderCreator;
        private readonly Action<StringBuilder> _builderDisposal;

        public MySqlDialect(int defaultVarCharLength = 255, Func<StringBuilder>? builderCreator = default, Action<StringBuilder>? builderDisposal = default)
        {
            _defaultVarCharLength = defaultVarCharLength;
            _builderCreator = builderCreator ?? (() => new StringBuilder());
            _builderDisposal = builderDisposal ?? ((builder) => builder.Clear());
        }

        public override string GetSelectStatement(
            string tableName,
            IEnumerable<string> select,
            string from,
            IEnumerable<string> joins,
            string? where,
            IEnumerable<string> groupBy,
            string? having,
            IEnumerable<string> orderBy,
            bool isCount,
            int? skip,
            int? take,
            string keyColumn,
            string? fromTableAlias = null,
            string? skipParameterName = null,
            string? takeParameterName = null)
        {
            var builder = _builderCreator();

            // A count query still keeps FROM, joins and WHERE, but the !isCount block below drops
            // GROUP BY, HAVING, ORDER BY and LIMIT. For example, isCount with where "a = 1" gives
            // "SELECT count(*) FROM t WHERE a = 1;".
            if (isCount)
            {
                select = Yield("count(*)");
            }

            if (from == null)
                throw new ArgumentException("The From statement is required");

            builder.Append("SELECT ");

            // A null or empty select list falls back to selecting every column.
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
                // Joins are appended with no separator, so each fragment must carry its own
                // leading space, as GetJoinStatement output does.
                foreach (var join in joins)
                    builder.Append(join);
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

                // A literal skip takes precedence over a parameter name, and a parameter name
                // becomes a placeholder, e.g. skipParameterName "s" gives "@s". When neither is
                // given, the value is null and no offset is written.
                var skipValue = skip.HasValue ?
                    skip.Value.ToString() :
                    !string.IsNullOrWhiteSpace(skipParameterName) ? "@" + skipParameterName : null;

                var limitValue = take.HasValue ?
                    take.Value.ToString() :
                    !string.IsNullOrWhiteSpace(takeParameterName) ? "@" + takeParameterName : null;

                // MySQL's two-argument LIMIT puts the offset first, so skip 20 and take 10 give "
                // LIMIT 20,10".
                if (limitValue != null && skipValue != null)
                {
                    builder.Append(" LIMIT " + skipValue + "," + limitValue);
                }
                else if (limitValue != null)
                {
                    builder.Append(" LIMIT " + limitValue);
                }
                else if (skipValue != null)
                {
                    // LIMIT cannot take an offset alone, so int.MaxValue serves as an open-ended
                    // row count; skip 5 gives " LIMIT 5,2147483647".
                    builder.Append($" LIMIT {skipValue},{int.MaxValue}");
                }
            }

            builder.Append(";");

            // The text is read before disposal because the default disposal clears the builder.
            var result = builder.ToString();
			_builderDisposal(builder);
            return result;
        }

        public override string GetTableName(string tableName, string? alias = null)
        {
            // Only the table name is backtick-quoted; the alias is appended as given after a
            // space.
            return this.Sanitize(tableName) + (!string.IsNullOrWhiteSpace(alias) ? " " + alias : string.Empty);
        }

        /// <summary>
        /// Produces a fragment with a leading space. Each side of ON uses its alias when one is
        /// given, otherwise its backtick-quoted table name. For example, src "Orders" with alias
        /// "o", dest "Users" with no alias, columns "UserId" and "Id", and joinType "LEFT JOIN"
        /// give " LEFT JOIN `Users` ON o.`UserId` = `Users`.`Id`".
        /// </summary>
        public override string GetJoinStatement(string srcTableName, string srcColumn, string destTableName, string destColumn, string joinType, string? srcAlias = null, string? destAlias = null)
        {
            var sanitizedDestTableName = Sanitize(destTableName) + (!string.IsNullOrWhiteSpace(destAlias) ? " " + destAlias : string.Empty);

            var destinationTable = string.IsNullOrWhiteSpace(srcAlias) ? Sanitize(srcTableName) : srcAlias;
            var destinationAlias = string.IsNullOrWhiteSpace(destAlias) ? Sanitize(destTableName) : destAlias;
            var joinStatement = " " + joinType + " " + sanitizedDestTableName + " ON " + destinationTable + "." + Sanitize(srcColumn) + " = " + destinationAlias + "." + Sanitize(destColumn);
            return joinStatement;
        }

        /// <summary>
        /// No AS clause is added when the column already equals the alias or ends with "." plus the
        /// alias, in raw or backticked form. Already backticked matches are returned untouched.
        /// Otherwise the alias is appended: "Name" with alias "N" gives "`Name` AS N". A dotted
        /// column stays unquoted in that last case, while every other case quotes only when
        /// avoidSanitization is false.
        /// </summary>
        public override string GetSelectColumn(string column, string? alias, bool avoidSanitization = false)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                return avoidSanitization ? column : Sanitize(column);
            }
            else if (column.Equals(alias))
            {
                return avoidSanitization ? column : Sanitize(column);
            }
            else if (column.Equals(Sanitize(alias)))
            {
                return column;
            }
            else if (column.EndsWith("." + alias))
            {
                return avoidSanitization ? column : Sanitize(column);
            }
            else if (column.EndsWith("." + Sanitize(alias)))
            {
                return column;
            }
            else
            {
                return (column.Contains(".") ? column : avoidSanitization ? column : Sanitize(column)) + " AS " + alias;
            }
        }

        public override string GetOrderByColumn(string column, bool isDescending = false)
        {
            // The column is used as given, without quoting, and ascending order adds no keyword
            // after the space.
            return column + " " + (isDescending ? "DESC" : "");
        }

        /// <summary>
        /// The table, column and foreign key names are inserted as given, without backtick quoting.
        /// The columns sequence is enumerated several times, for the key count, the main loop and
        /// the composite key list.
        /// </summary>
        public override string GetCreateTableStatement(
            string tableName,
            IEnumerable<(string name, Type dataType, bool isKey, bool isKeyAutoIncrement, string? nativeDataType, int? length, bool? isNullable)> columns,
            IEnumerable<(string destinationTableName, string sourceColumn, string destinationColumn)> foreignKeys)
        {
            var builder = _builderCreator();

            builder.Append("CREATE TABLE IF NOT EXISTS " + tableName + " (");
            // AUTO_INCREMENT is added only when exactly one column is a key. Several key columns
            // share one table-level PRIMARY KEY clause.
            var isMultiKeyTable = (columns.Count(c => c.isKey) > 1);

            var columnStrings = new List<string>();
            foreach (var col in columns)
            {
                var dataTypeStr = GetColumnDataType(col);

                var columnStringParts = new List<string>()
                {
                    col.name + " " + dataTypeStr
                };

                // A null isNullable adds no NULL or NOT NULL clause, leaving nullability to the
                // server default.
                if (col.isNullable != null)
                {
                    if (col.isNullable == true)
                        columnStringParts.Add("NULL");
                    else
                        columnStringParts.Add("NOT NULL");
                }

                if (col.isKey && !isMultiKeyTable)
                {
                    // Only keys mapped to INT or INT UNSIGNED can get AUTO_INCREMENT, so a long
                    // key marked auto-increment becomes "Id BIGINT PRIMARY KEY". The match is
                    // exact text, so a nativeDataType of "int" in lower case takes the plain
                    // PRIMARY KEY branch.
                    if (dataTypeStr == "INT" || dataTypeStr == "INT UNSIGNED")
                    {
                        if (!col.isKeyAutoIncrement)
                        {
                            columnStringParts.Add("PRIMARY KEY");
                        }
                        else
                        {
                            columnStringParts.Add("AUTO_INCREMENT PRIMARY KEY");
                        }
                    }
                    else
                    {
                        columnStringParts.Add("PRIMARY KEY");
                    }
                }

                columnStrings.Add(
                    string.Join(" ", columnStringParts)
                    );
            }

            // Keys A and B add a table-level "PRIMARY KEY(A, B)" after the column definitions.
            if (isMultiKeyTable)
            {
                columnStrings.Add("PRIMARY KEY(" + string.Join(", ", columns.Where(c => c.isKey).Select(c => c.name)) + ")");
            }

            foreach (var foreignKey in foreignKeys)
            {
                columnStrings.Add("FOREIGN KEY(" + foreignKey.sourceColumn + ") REFERENCES " + foreignKey.destinationTableName + "(" + foreignKey.destinationColumn + ")");
            }

            builder.Append(string.Join(", ", columnStrings));
            builder.Append(");");

            var result = builder.ToString();
			_builderDisposal(builder);
            return result;
        }

        public override string GetDeleteTableStatement(string tableName, string? conditions = null)
        {
            if (!string.IsNullOrWhiteSpace(conditions))
            {
                // conditions is inserted verbatim, so any values in it must already be parameters
                // or escaped text.
                return "DELETE FROM " + Sanitize(tableName) + " WHERE " + conditions + ";";
            }
            else
            {
                return "DELETE FROM " + Sanitize(tableName) + ";";
            }
        }

        /// <summary>
        /// A non-blank nativeDataType wins over any mapping. A nullable type is first replaced by
        /// its underlying type, so int? maps to INT. Enums recurse with their underlying integral
        /// type and a null nativeDataType, so an enum based on byte maps to TINYINT UNSIGNED.
        /// Strings use column.length or the default VARCHAR length, and any unmatched type yields
        /// an empty string.
        /// </summary>
        private string GetColumnDataType((string name, Type dataType, bool isKey, bool isKeyAutoIncrement, string? nativeDataType, int? length, bool? isNullable) column)
        {
            if (!string.IsNullOrWhiteSpace(column.nativeDataType))
                return column.nativeDataType;

            var dataType = column.dataType;

            if (dataType.IsNullableType())
                dataType = Nullable.GetUnderlyingType(dataType);

            var dataTypeStr = "";
            if (dataType == typeof(byte))
                dataTypeStr = ("TINYINT UNSIGNED");
            else if (dataType == typeof(sbyte))
                dataTypeStr = ("TINYINT");
            else if (dataType == typeof(short))
                dataTypeStr = ("SMALLINT");
            else if (dataType == typeof(ushort))
                dataTypeStr = ("SMALLINT UNSIGNED");
            else if (dataType == typeof(int))
                dataTypeStr = ("INT");
            else if (dataType == typeof(uint))
                dataTypeStr = ("INT UNSIGNED");
            else if (dataType == typeof(long))
                dataTypeStr = ("BIGINT");
            else if (dataType == typeof(ulong))
                dataTypeStr = ("BIGINT UNSIGNED");
            else if (dataType == typeof(float))
                dataTypeStr = ("FLOAT");
            else if (dataType == typeof(double))
                dataTypeStr = ("DOUBLE");
            else if (dataType == typeof(decimal))
                dataTypeStr = ("DECIMAL(38, 18)");
            else if (dataType == typeof(DateTime) || dataType == typeof(DateTimeOffset))
                dataTypeStr = ("DATETIME");
            else if (dataType == typeof(TimeSpan))
                dataTypeStr = ("TIME");
            else if (dataType == typeof(char))
                dataTypeStr = ("CHAR(1)");
            else if (dataType == typeof(string))
                dataTypeStr = (GetDataTypeWithLength("VARCHAR", length: column.length, defaultLength: _defaultVarCharLength));
            else if (dataType == typeof(Guid))
                dataTypeStr = (GetDataTypeWithLength("CHAR", length: 36));
            else if (dataType.IsEnum)
                dataTypeStr = GetColumnDataType((column.name, Enum.GetUnderlyingType(dataType), column.isKey, column.isKeyAutoIncrement, null, column.length, column.isNullable));
            else if (dataType == typeof(bool))
                dataTypeStr = ("BOOLEAN");
            else if (dataType == typeof(byte[]))
                dataTypeStr = ("BLOB");
            else if (dataType == typeof(object))
                dataTypeStr = ("JSON");

            return dataTypeStr;
        }

        public override string GetTableExistsStatement(string tableName, string? databaseName = null)
        {
            // The names are inserted as quoted literals after single quotes and backslashes are
            // doubled. A null databaseName selects the current database.
            return "SELECT EXISTS " +
                $"(SELECT 1 " +
                $"FROM information_schema.tables " +
                $"WHERE table_schema = {SchemaLiteral(databaseName)} " +
                $"AND table_name = '{EscapeLiteral(tableName)}' " +
                $"LIMIT 1);";
        }

        /// <summary>
        /// Returns one row per column name and uses the same schema and name literals as
        /// GetTableExistsStatement.
        /// </summary>
        public override string GetTableColumnsStatement(string tableName, string? databaseName = null)
        {
            return "SELECT column_name " +
                $"FROM information_schema.columns " +
                $"WHERE table_schema = {SchemaLiteral(databaseName)} " +
                $"AND table_name = '{EscapeLiteral(tableName)}';";
        }

        public override string GetAddColumnStatement(string tableName, string columnName, Type dataType, bool isKey, bool isKeyAutoincrement,
            bool? isNullable = true, int? length = null, string? nativeDataType = null)
        {
            // isKey and isKeyAutoincrement only reach the type mapping, so this statement never
            // adds PRIMARY KEY or AUTO_INCREMENT.
            var sqlDataType = GetColumnDataType((columnName, dataType, isKey, isKeyAutoincrement, nativeDataType: nativeDataType, length, isNullable));
            // A null isNullable counts as nullable. False writes no NOT NULL, so ("Age",
            // typeof(int)) with isNullable false gives "ALTER TABLE T ADD Age INT ;".
            var nullStatement = (isNullable ?? true) ?
                "NULL" : string.Empty;
            return "ALTER TABLE " + tableName + " ADD " + columnName + " " + sqlDataType + " " + nullStatement + ";";
        }

        public override string GetRemoveColumnStatement(string tableName, string columnName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Wrapping is skipped when the first and last characters are already backticks, so
        /// applying it twice is harmless: "Users" becomes "`Users`" both times.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string Sanitize(string value) =>
            (value[0] == '`' && value[value.Length - 1] == '`') ? value : '`' + value + '`';

        public override string GetInsertRecordStatement(string tableName, IEnumerable<string> columns, bool returnIdentity = false)
        {
            var builder = _builderCreator();

            builder.Append("INSERT INTO " + Sanitize(tableName) + " (");

            // Materializing once lets both loops index the columns and know the last position
            // without enumerating the source twice.
            var cols = columns.ToArray();

            for (var i = 0; i < cols.Length; i++)
            {
                builder.Append(Sanitize(cols[i]));

                if (i < cols.Length - 1)
                {
                    builder.Append(",");
                }
            }

            builder.Append(") ");
            builder.Append("VALUES (");

            for (var i = 0; i < cols.Length; i++)
            {
                builder.Append("@");
                builder.Append(cols[i]);

                if (i < cols.Length - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append(");");

            // The identity query is appended as a second statement in the same text, so both must
            // run as one batch on the same connection for LAST_INSERT_ID to refer to this insert.
            if (returnIdentity)
            {
                builder.Append("SELECT LAST_INSERT_ID() AS INSERTED_ID;");
            }

            var result = builder.ToString();
			_builderDisposal(builder);
            return result;
        }

        public override string GetUpdateRecordStatement(string tableName, IEnumerable<string> updateColumns, string? where)
        {
            var builder = _builderCreator();

            builder.Append("UPDATE " + Sanitize(tableName) + " SET ");

            // Each column adds a "`c` = @c," entry, and the trailing comma is removed afterwards,
            // so columns a and b give "UPDATE `T` SET `a` = @a,`b` = @b".
            foreach (var col in updateColumns)
            {
                builder.Append(Sanitize(col) + " = @" + col + ",");
            }

            builder.Remove(builder.Length - 1, 1);

            if(!string.IsNullOrWhiteSpace(where))
            {
                builder.Append(" WHERE ");
                builder.Append(where);
            }

            builder.Append(";");

            var result = builder.ToString();
			_builderDisposal(builder);
            return result;
        }

        /// <summary>
        /// An explicit length wins, then the default, and "max" appears only when both are absent.
        /// </summary>
        private static string GetDataTypeWithLength(string dataType, int? length, int? defaultLength = default)
        {
            var lengthStr = length.HasValue ? length.ToString() : defaultLength.HasValue ? defaultLength.ToString() : "max";
            return dataType + $"({lengthStr})";
        }

        /// <summary>
        /// Doubling backslashes keeps MySQL from reading them as escape characters, and doubling
        /// single quotes keeps the value inside the literal, so O'Brien becomes O''Brien.
        /// </summary>
        private static string? EscapeLiteral(string? value) =>
            value?.Replace("\\", "\\\\").Replace("'", "''");

        /// <summary>
        /// A null name maps to DATABASE(), the current schema; any other name becomes an escaped
        /// quoted literal.
        /// </summary>
        private static string SchemaLiteral(string? databaseName) =>
            databaseName == null ? "DATABASE()" : "'" + EscapeLiteral(databaseName) + "'";

        /// <summary>
        /// Wraps a single value as a lazily produced one-element sequence, used for the count(*)
        /// select list.
        /// </summary>
        internal static IEnumerable<T> Yield<T>(T item)
        {
            yield return item;
        }
    }
}
