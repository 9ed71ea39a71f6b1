using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace GartaRix.Data.SqlGeneration
{
    /// <summary>
    /// SQL Server dialect.
    /// </summary>
    public class SqlServerDialect : Dialect
    {
        /// <summary>
        /// The dialect name.
        /// </summary>
        public const string NAME = "SqlServerDialect";

        private readonly bool _useNoLock;

        private readonly bool _useLegacyPagination;

        /// <summary>
        /// Every statement builder takes its StringBuilder from this factory and gives it back
        /// through _builderDisposal only after ToString has been read. Without that order, a
        /// pooling strategy could hand out a builder that still holds text.
        /// </summary>
        private readonly Func<StringBuilder> _builderCreator;

        private readonly Action<StringBuilder> _builderDisposal;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerDialect"/> class.
        /// </summary>
        /// <param name="useNoLock">Specifies that statements should include a WITH (NOLOCK) after the FROM and JOIN clauses.</param>
        /// <param name="useLegacyPagination">Specifies that the ROW_NUMBER function should be used for pagination instead of OFFSET and FETCH (note: OFFSET and FETCH is the more performant and robust way of paginating).</param>
        public SqlServerDialect(bool useNoLock = true, bool useLegacyPagination = false, Func<StringBuilder> builderCreator = null, Action<StringBuilder> builderDisposal = null)
        {
            _useNoLock = useNoLock;
            _useLegacyPagination = useLegacyPagination;
            _builderCreator = builderCreator ?? (() => new StringBuilder());
            // By default the builder is cleared once the result string has been taken. A custom
            // disposal may return it to a pool instead, because the result never depends on the
            // builder after that point.
            _builderDisposal = builderDisposal ?? (builder => builder.Clear());
        }

        /// <summary>
        /// Gets the SQL statement to select the specified records.
        /// </summary>
        /// <returns>The select statement.</returns>
        /// <param name="select">Comma-separated strings.</param>
        /// <param name="from">The From statement in the format "[table] [alias]"</param>
        /// <param name="joins">Space-separated join statements (note two spaces between joins, and the from statement and first join).</param>
        /// <param name="where">Where clause.</param>
        /// <param name="groupBy">Comma-separated strings.</param>
        /// <param name="having">Having.</param>
        /// <param name="orderBy">Comma-separated strings.</param>
        /// <param name="isCount">Specifies that the statement should be a count statement.</param>
        /// <param name="skip">Specifies the number of records to skip (zero-based).</param>
        /// <param name="take">Specifies the number of records to take.</param>
        /// <param name="keyColumn">Key column (for pagination).</param>
        /// <param name="fromTableAlias">From table alias.</param>
        /// <param name="skipParameterName">If SKIP should be parameterized, provide the variable name yous should use (without the @).</param>
        /// <param name="takeParameterName">If TAKE should be parameterized, provide the variable name yous should use (without the @).</param>
        public override string GetSelectStatement(string tableName, IEnumerable<string> select, string from, IEnumerable<string> joins, string where, IEnumerable<string> groupBy, string having, IEnumerable<string> orderBy, bool isCount, int? skip, int? take, string keyColumn, string fromTableAlias = null, string skipParameterName = null, string takeParameterName = null)
        {
            var statement = _builderCreator();

            if (from is null)
                throw new Exception("The From statement is required");

            // In legacy paging the whole select is wrapped in a derived table. That way RowNum can
            // be filtered in an outer WHERE, since ROW_NUMBER cannot be referenced in the WHERE of
            // the query that defines it.
            if (!isCount && (skip.HasValue || !string.IsNullOrWhiteSpace(skipParameterName)) && _useLegacyPagination)
                statement.Append("SELECT * FROM (");

            statement.Append("SELECT ");

            int orderByCount = orderBy is not null ? orderBy.Count() : 0;
            // A literal skip wins over a parameter name. For example, skip = 20 yields "20", while
            // skip = null with skipParameterName "s" yields "@s". When neither is given, the
            // result is null and no paging is emitted.
            string skipParam = skip.HasValue ? skip.ToString() : !string.IsNullOrWhiteSpace(skipParameterName) ? "@" + skipParameterName : null;
            string takeParam = take.HasValue ? take.ToString() : !string.IsNullOrWhiteSpace(takeParameterName) ? "@" + takeParameterName : null;

            if (isCount)
                statement.Append("COUNT(*)");
            else
            {
                // TOP is used only when there is a take without a skip. Once skip exists, the row
                // limit comes from OFFSET/FETCH or the RowNum range instead.
                if (skipParam is null && takeParam is not null)
                    statement.AppendFormat("TOP {0} ", takeParam);

                if (skipParam is not null && _useLegacyPagination)
                {
                    string orderString = "";
                    if (orderByCount > 0)
                    {
                        orderString = string.Join(", ", orderBy);
                    }
                    else
                    {
                        // With no ORDER BY, the key column is qualified whenever joins exist, so
                        // that ROW_NUMBER is not ambiguous between tables. The alias is preferred
                        // over the table name because SQL Server rejects the base name once a
                        // table is aliased. A null joins is treated as no joins.
                        orderString = joins is not null && joins.Any() ? (!string.IsNullOrWhiteSpace(fromTableAlias) ? fromTableAlias : Sanitize(tableName)) + "." + Sanitize(keyColumn) : Sanitize(keyColumn);
                    }
                    statement.AppendFormat("ROW_NUMBER() OVER (ORDER BY {0}) AS RowNum, ", orderString);
                }

                if (select is null || !select.Any())
                    statement.Append("*");
                else
                    statement.Append(string.Join(", ", select));
            }

            // The from value is appended raw, so the caller must supply an already sanitized
            // "[table] alias".
            statement.Append(" FROM " + from);

            if (_useNoLock)
                statement.Append(" WITH (NOLOCK)");

            // Each join must carry its own leading space. GetJoinStatement returns text starting
            // with " ", which is why the pieces are concatenated without separators.
            if (joins is not null)
            {
                foreach (var join in joins)
                    statement.Append(join);
            }

            if (!string.IsNullOrWhiteSpace(where))
            {
                statement.Append(" WHERE ");
                statement.Append(where);
            }

            // Count statements never get GROUP BY, HAVING, ORDER BY or paging. They always return
            // a single COUNT(*) over the filtered rows.
            if (!isCount)
            {
                if (groupBy is not null && groupBy.Any())
                {
                    statement.Append(" GROUP BY ");
                    statement.Append(string.Join(", ", groupBy));
                }

                if (!string.IsNullOrWhiteSpace(having))
                {
                    statement.Append(" HAVING ");
                    statement.Append(having);
                }

                // When paging, the ORDER BY is emitted later by the paging branch, or it becomes
                // the OVER clause in legacy mode, so it is not written here.
                if (skipParam is null && orderBy is not null && orderByCount > 0)
                {
                    statement.Append(" ORDER BY ");
                    statement.Append(string.Join(", ", orderBy));
                }

                if (skipParam is not null)
                {
                    if (_useLegacyPagination)
                    {
                        statement.Append(" ) paged");


                        // RowNum starts at 1 while skip is zero-based. For example, skip 20 and
                        // take 10 yield BETWEEN 20 + 1 AND 20 + 10, which is rows 21 to 30.
                        if (takeParam is null)
                            statement.AppendFormat(@" WHERE RowNum >= " + skipParam + @" + 1");
                        else
                            statement.AppendFormat(@" WHERE RowNum BETWEEN " + skipParam + @" + 1 AND " + skipParam + @" + " + takeParam);
                    }
                    else
                    {
                        var orderString = default(string);

                        // OFFSET requires an ORDER BY. The key column is used when there is one;
                        // otherwise "(SELECT(0))" satisfies the syntax without imposing any order,
                        // so the page contents are not deterministic.
                        if (orderByCount == 0)
                        {
                            if (keyColumn is not null)
                                orderString = joins is not null && joins.Any() ? (!string.IsNullOrWhiteSpace(fromTableAlias) ? fromTableAlias : Sanitize(tableName)) + "." + Sanitize(keyColumn) : Sanitize(keyColumn);
                            else
                                orderString = "(SELECT(0))";

                        }
                        else
                            orderString = string.Join(", ", orderBy);

                        statement.Append(@" ORDER BY " + orderString + @" OFFSET " + skipParam + " ROWS");
                        if (takeParam is not null)
                            statement.Append(@" FETCH NEXT " + takeParam + @" ROWS ONLY");
                    }
                }
            }

            statement.Append(";");

            var result = statement.ToString();

            _builderDisposal(statement);

            return result;
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <returns>The table name, sanitized and optionally aliased.</returns>
        /// <param name="tableName">The table name.</param>
        /// <param name="alias">The alias name.</param>
        public override string GetTableName(string tableName, string alias = null)
        {
            // This brackets the name directly without Sanitize, so any "]" inside tableName is not
            // doubled.
            return "[" + tableName + "]" + (!string.IsNullOrWhiteSpace(alias) ? " " + alias : string.Empty);
        }

        /// <summary>
        ///  Gets the SQL join statement for the specified columns.
        /// </summary>
        /// <returns>The join statement.</returns>
        /// <param name="srcTableName">Source table name</param>
        /// <param name="srcColumn">Source column to join on.</param>
        /// <param name="destTableName">Destination table name.</param>
        /// <param name="destColumn">Destination column to join on.</param>
        /// <param name="joinType">LEFT JOIN or INNER JOIN.</param>
        /// <param name="srcAlias">Source table alias (if necessary)</param>
        /// <param name="destAlias">Destination table alias (if necessary)</param>
        public override string GetJoinStatement(string srcTableName, string srcColumn, string destTableName, string destColumn, string joinType, string srcAlias = null, string destAlias = null)
        {
            // The ON clause has to refer to the alias whenever one is given, because SQL Server
            // does not accept the base table name for an aliased table.
            var tableName = Sanitize(destTableName) + (!string.IsNullOrWhiteSpace(destAlias) ? " " + destAlias : string.Empty);
            var src = string.IsNullOrWhiteSpace(srcAlias) ? Sanitize(srcTableName) : srcAlias;
            var dst = string.IsNullOrWhiteSpace(destAlias) ? Sanitize(destTableName) : destAlias;

            // The result starts with a space so it can be appended straight after FROM or after a
            // previous join. joinType is inserted as given, for example "LEFT JOIN".
            return " " + joinType + " " + tableName + (_useNoLock ? " WITH (NOLOCK)" : "") + " ON " + src + "." + Sanitize(srcColumn) + @" = " + dst + "." + Sanitize(destColumn);
        }

        /// <summary>
        /// Gets the SQL select column statement.
        /// </summary>
        /// <returns>The select column.</returns>
        /// <param name="column">Column.</param>
        /// <param name="alias">Alias.</param>
        public override string GetSelectColumn(string column, string alias, bool avoidSanitization = false)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                if (!avoidSanitization)
                    return Sanitize(column);

                return column;
            }

            // When the alias matches the column name, or the column's last dotted segment, an "AS"
            // would be redundant, so the column is returned without one.
            if (column.Equals(alias))
            {
                if (!avoidSanitization)
                    return Sanitize(column);

                return column;
            }

            // Here the column already equals the bracketed alias, so it is returned as is and not
            // wrapped again.
            if (column.Equals(Sanitize(alias)))
                return column;

            if (column.EndsWith("." + alias))
            {
                if (!avoidSanitization)
                    return Sanitize(column);

                return column;
            }

            if (column.EndsWith("." + Sanitize(alias)))
                return column;

            // Dotted columns are left unbracketed. Sanitize would wrap the whole "t.col" as a
            // single identifier, "[t.col]", which is wrong.
            return ((column.Contains(".") ? column : avoidSanitization ? column : Sanitize(column)) + " AS " + alias);
        }

        /// <summary>
        /// Gets the SQL order by column statement.
        /// </summary>
        /// <returns>The order by column.</returns>
        /// <param name="column">Column.</param>
        /// <param name="isDescending">True if descending, false if ascending.</param>
        public override string GetOrderByColumn(string column, bool isDescending = false)
        {
            // When descending, the result holds two spaces before DESC. When ascending, it ends
            // with a trailing space, because null concatenates as empty.
            return Sanitize(column) + " " + (isDescending ? " DESC" : null);
        }

        /// <summary>
        /// Gets a SQL statement for create table operations.
        /// </summary>
        /// <param name="tableName">The name of the table to be created.</param>
        /// <param name="columns">Collection of string name, type, isKey, isKeyAutoincrement and string nativeDataType tuples which describe an ORM field.</param>
        /// <param name="foreignKeys">Collection of constant tables names, column names and their corresponding referenced column names for create table statements.</param>
        /// <returns></returns>
        public override string GetCreateTableStatement(string tableName, IEnumerable<(string, Type, bool, bool, string, int?, bool?)> columns, IEnumerable<(string, string, string)> foreignKeys)
        {
            var statement = _builderCreator();

            // When more than one column is marked as a key, they share one table-level PRIMARY
            // KEY clause.
            bool multipleKeys = columns.Count(c => c.Item3) > 1;

            // The create is guarded by an existence check, so running it again does nothing. N'U'
            // restricts the check to user tables.
            statement.Append("IF OBJECT_ID(N'" + EscapeLiteral(tableName) + @"', N'U') IS NULL BEGIN ");
            statement.Append(@"CREATE TABLE " + Sanitize(tableName) + @" (");

            var columnDataList = new List<string>();
            foreach (var col in columns)
            {
                var type = GetColumnDataType(col);
                var columnData = new List<string>() { Sanitize(col.Item1) + @" " + type };
                if (col.Item7.HasValue)
                    columnData.Add(col.Item7.Value ? @"NULL" : @"NOT NULL");
                if (col.Item3 && !multipleKeys)
                {
                    // IDENTITY is added only to a single integer key that is flagged
                    // autoincrement. Other key types get a plain PRIMARY KEY.
                    if (type == "int" || type == "tinyint" || type == "smallint" || type == "bigint")
                    {
                        if (col.Item3 && !col.Item4)
                        {
                            columnData.Add("PRIMARY KEY");
                        }
                        else
                        {
                            columnData.Add("PRIMARY KEY IDENTITY");
                        }
                    }
                    else
                    {
                        columnData.Add("PRIMARY KEY");
                    }
                }

                columnDataList.Add(String.Join(" ", columnData));
            }

            if (multipleKeys)
                columnDataList.Add("PRIMARY KEY (" + String.Join(", ", columns.Where(c => c.Item3).Select(c => Sanitize(c.Item1))) + ")");

            foreach (var key in foreignKeys)
            {
                // The constraint name combines the table name and key.Item2, and the local column
                // comes from key.Item2 unbracketed, while the referenced table and column are sanitized.
                columnDataList.Add("CONSTRAINT " + Sanitize("FK_" + tableName + "_" + key.Item2) + " FOREIGN KEY (" + key.Item2 + ") REFERENCES " + Sanitize(key.Item1) + "(" + Sanitize(key.Item3) + ")");
            }

            statement.Append(String.Join(", ", columnDataList));

            statement.Append(");");
            statement.Append(@" END;");

            var result = statement.ToString();
            _builderDisposal(statement);

            return result;
        }

        /// <summary>
        /// When no length is given and there is no default, the result is "(max)". For example,
        /// varbinary with no length becomes varbinary(max), and varchar with no length becomes
        /// varchar(255).
        /// </summary>
        private static string GetDataTypeWithLength(string dataType, int? length, int? defaultLength = null)
        {
            return dataType + @"(" + (length.HasValue ? length.ToString() : defaultLength.HasValue ? defaultLength.ToString() : "max") + @")";
        }

        private static string GetColumnDataType((string, Type, bool, bool, string, int?, bool?) column)
        {
            var columnName = column.Item1;
            var propertyType = column.Item2;
            var length = column.Item6;
            var nativeDataType = column.Item5;

            // An explicit native type always wins over the mapping from the CLR type, and it also
            // skips the length handling.
            if (!string.IsNullOrWhiteSpace(nativeDataType))
                return nativeDataType;

            // Nullable<T> is unwrapped so that, for example, int? maps the same way as int.
            // Nullability is expressed separately through the NULL / NOT NULL clause.
            if (propertyType.IsNullableType())
                propertyType = Nullable.GetUnderlyingType(propertyType);

            if (propertyType == typeof(Guid))
                return "uniqueidentifier";

            if (propertyType == typeof(byte[]))
                return GetDataTypeWithLength("varbinary", length);

            if (propertyType == typeof(bool))
                return "bit";

            // Unsigned types share the signed SQL type of the same width, so values above the
            // signed maximum will not fit.
            if (propertyType == typeof(long) || propertyType == typeof(ulong))
                return "bigint";

            if (propertyType == typeof(int) || propertyType == typeof(uint))
                return "int";

            if (propertyType == typeof(byte))
                return "tinyint";

            if (propertyType == typeof(short) || propertyType == typeof(ushort))
                return "smallint";

            if (propertyType == typeof(float))
                return "real";

            if (propertyType == typeof(double))
                return "float";

            if (propertyType == typeof(decimal))
                return "decimal(38, 18)";

            if (propertyType == typeof(TimeSpan))
                return "time";

            if (propertyType == typeof(DateTime))
                return "datetime";

            if (propertyType == typeof(DateTimeOffset))
                return "datetimeoffset";

            if (propertyType == typeof(char))
                return "char(1)";

            if (propertyType == typeof(string))
                return GetDataTypeWithLength("varchar", length, 255);

            // Enums are stored as int, whatever their underlying type is.
            if (propertyType.IsEnum)
                return "int";

            // Any CLR type not listed here needs an explicit native data type. Without one, table
            // creation fails.
            throw new Exception("The property " + columnName + " must specify a native data type using the ColumnAttribute");
        }

        /// <summary>
        /// Gets a SQL statement for delete table operations.
        /// </summary>
        /// <param name="tableName">The name of the target table.</param>
        /// <returns></returns>
        public override string GetDeleteTableStatement(string tableName, string conditions = null)
        {
            if (!string.IsNullOrWhiteSpace(conditions)) {
                return "DELETE FROM " + Sanitize(tableName) + " WHERE " + conditions + ";";
            }

            return "DELETE FROM " + Sanitize(tableName) + ";";
        }

        /// <summary>
        /// Gets a SQL statement for table existence operations.
        /// </summary>
        /// <param name="tableName">The name of the target table.</param>
        /// <returns></returns>
        public override string GetTableExistsStatement(string tableName, string databaseName = null)
        {
            // OBJECT_ID returns NULL when the table is missing, and "NULL > 0" is not true, so the
            // ELSE branch yields 0.
            return "IF OBJECT_ID('" + EscapeLiteral(tableName) + "', 'U') > 0 SELECT 1 ELSE SELECT 0;";
        }

        /// <summary>
        /// Gets a SQL statement for table columns operations.
        /// </summary>
        /// <param name="tableName">The name of the target table.</param>
        /// <returns></returns>
        public override string GetTableColumnsStatement(string tableName, string databaseName = null)
        {
            // msrepl_tran_version is excluded from the column list. This matching is by table name
            // only, so tables with the same name in other schemas are included.
            return "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'" + EscapeLiteral(tableName) + @"' AND COLUMN_NAME <> 'msrepl_tran_version';";
        }

        /// <summary>
        /// Gets a SQL statement for add column.
        /// </summary>
        /// <param name="tableName">The name of the target table.</param>
        /// <param name="columnName">The name of the target column.</param>
        /// <param name="dataType">The type of the target column.</param>
        /// <param name="isKey">The target column is the PRIMARY KEY</param>
        /// <param name="isKeyAutoincrement">The target column is the AUTOINCREMENT</param>
        /// <param name="isNullable">Value if specified the (NOT) NULL constraint will be specified.</param>
        /// <param name="length">The maximum length of data that the column may store, or null for no specified length.</param>
        /// <param name="nativeDataType">The native type of target column (e.g. nvarchar).</param>
        /// <returns></returns>
        public override string GetAddColumnStatement(string tableName, string columnName, Type dataType, bool isKey, bool isKeyAutoincrement, bool? isNullable = null, int? length = null, string nativeDataType = null)
        {
            // A column is treated as nullable when isNullable is not given. When the column is
            // non-nullable, no NOT NULL is written, so the server default applies.
            bool nullable = isNullable ?? true;
            return "ALTER TABLE " + Sanitize(tableName) + @" ADD " + Sanitize(columnName) + @" " + GetColumnDataType((columnName, dataType, isKey, isKeyAutoincrement, nativeDataType, length, isNullable)) + @" " + (nullable ? "NULL" : string.Empty) + @";";
        }

        /// <summary>
        /// Gets a SQL statement for remove column.
        /// </summary>
        /// <param name="tableName">The name of the target table.</param>
        /// <param name="columnName">The name of the target column.</param>
        /// <returns></returns>
        public override string GetRemoveColumnStatement(string tableName, string columnName)
        {
            return "ALTER TABLE " + Sanitize(tableName) + @" DROP COLUMN " + Sanitize(columnName) + @";";
        }

        /// <summary>
        /// Helper method used to apply identifier sanitization.
        /// Defaults to bracket delimited - AKA [].
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string Sanitize(string value)
        {
            // Already sanitized
            if (value[0] == '[' && value[value.Length - 1] == ']')
                return value;

            // "]" is doubled so that it stays part of the bracketed identifier. For example, a]b
            // becomes [a]]b].
            return "[" + value.Replace("]", "]]") + "]";
        }

        private static string EscapeLiteral(string value)
        {
            // A single quote is doubled so the name can sit inside an N'...' literal. A null input
            // passes through as null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Gets a SQL statement for insert record operations.
        /// </summary>
        /// <param name="tableName">The name of the target table.</param>
        /// <param name="columns">The column name list.</param>
        /// <param name="returnIdentity">Specifies if the inserted identity value should be returned.</param>
        /// <returns></returns>
        public override string GetInsertRecordStatement(string tableName, IEnumerable<string> columns, bool returnIdentity = false)
        {
            var statement = _builderCreator();

            statement.Append("INSERT INTO " + Sanitize(tableName) + " (");
            var columnsArr = columns.ToArray();
            for (int i = 0; i < columnsArr.Length; i++)
            {
                statement.Append(Sanitize(columnsArr[i]));
                if (i < columnsArr.Length - 1)
                    statement.Append(",");
            }
            statement.Append(") VALUES (");
            for (int i = 0; i < columnsArr.Length; i++)
            {
                statement.Append("@");
                // Parameter names use the raw column name, while the column list uses the
                // sanitized one. Callers must bind parameters under the unbracketed names.
                statement.Append(columnsArr[i]);
                if (i < columnsArr.Length - 1)
                    statement.Append(",");
            }
            statement.Append(");");
            if (returnIdentity)
                statement.Append("SELECT SCOPE_IDENTITY() AS INSERTED_ID;");

            var result = statement.ToString();
            _builderDisposal(statement);

            return result;
        }

        /// <summary>
        /// Gets a SQL statement for update record operations.
        /// </summary>
        /// <param name="tableName">The name of the target table.</param>
        /// <param name="updateColumns">The column name list of update fields.</param>
        /// <param name="where">Where clause.</param>
        /// <returns></returns>
        public override string GetUpdateRecordStatement(string tableName, IEnumerable<string> updateColumns, string where)
        {
            var statement = _builderCreator();

            statement.Append("UPDATE " + Sanitize(tableName) + " SET ");
            foreach (var column in updateColumns)
            {
                statement.Append(Sanitize(column) + " = @" + column + ",");
            }
            // This removes the trailing comma left after the last SET column. If updateColumns is
            // empty, it removes the space after SET instead, and the statement is invalid.
            statement.Remove(statement.Length - 1, 1);

            // Without a where clause, every row in the table is updated.
            if (!string.IsNullOrWhiteSpace(where))
            {
                statement.Append(" WHERE ");
                statement.Append(where);
            }

            statement.Append(";");

            var result = statement.ToString();
            _builderDisposal(statement);

            return result;
        }

        public static readonly SqlServerDialect Instance = new SqlServerDialect();

        /// <summary>
        /// This instance keeps NOLOCK on and switches to ROW_NUMBER paging.
        /// </summary>
        public static readonly SqlServerDialect InstanceWithLegacyPagination = new SqlServerDialect(true, true, null, null);
    }
}
