/*
 * Defines the contract that each database flavor implements to turn table, column, join, filter
 * and paging inputs into SQL statement text. Every statement builder is abstract and returns plain
 * strings, so each subclass chooses its own quoting, paging syntax and type mapping. Only the four
 * join keywords have shared defaults, which a subclass may override.
 */
namespace GartaRix.Data.SqlGeneration
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public abstract class Dialect
    {
        /// <summary>
        /// Builds one SELECT statement from pre-rendered fragments; when isCount is set, an
        /// implementation may replace the select list and drop the grouping, ordering and paging
        /// parts.
        /// </summary>
        public abstract string GetSelectStatement(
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
            string? takeParameterName = null);

        public abstract string GetTableName(string tableName, string? alias = null);
        /// <summary>
        /// joinType is text such as the value returned by GetInnerJoinText or GetLeftJoinText, and
        /// the result is a fragment meant to be appended after the FROM clause.
        /// </summary>
        public abstract string GetJoinStatement(
            string srcTableName,
            string srcColumn,
            string destTableName,
            string destColumn,
            string joinType,
            string? srcAlias = null,
            string? destAlias = null);

        /// <summary>
        /// avoidSanitization lets a caller pass expressions that must not be quoted as identifiers.
        /// </summary>
        public abstract string GetSelectColumn(string column, string? alias, bool avoidSanitization = false);

        public abstract string GetOrderByColumn(string column, bool isDescending = false);

        public abstract string Sanitize(string value);

        /// <summary>
        /// Each column tuple carries either a CLR type to map or a nativeDataType that takes its
        /// place, plus key, auto-increment, length and nullability hints.
        /// </summary>
        public abstract string GetCreateTableStatement(
            string tableName,
            IEnumerable<(string name, Type dataType, bool isKey, bool isKeyAutoIncrement, string? nativeDataType, int? length, bool? isNullable)> columns,
            IEnumerable<(string destinationTableName, string sourceColumn, string destinationColumn)> foreignKeys);

        public abstract string GetTableExistsStatement(string tableName, string? databaseName = null);

        public abstract string GetTableColumnsStatement(string tableName, string? databaseName = null);

        public abstract string GetAddColumnStatement(
            string tableName,
            string columnName,
            Type dataType,
            bool isKey,
            bool isKeyAutoincrement,
            bool? isNullable = true,
            int? length = null,
            string? nativeDataType = null);

        public abstract string GetRemoveColumnStatement(string tableName, string column);

        public abstract string GetDeleteTableStatement(string tableName, string? where = null);

        public abstract string GetInsertRecordStatement(string tableName, IEnumerable<string> columns, bool returnIdentity = false);

        public abstract string GetUpdateRecordStatement(
            string tableName,
            IEnumerable<string> updateColumns,
            string? where = null);

        /// <summary>
        /// The defaults are the standard SQL keywords, and MySqlDialect keeps them unchanged.
        /// </summary>
        public virtual string GetInnerJoinText() => "INNER JOIN";
        public virtual string GetLeftJoinText() => "LEFT JOIN";
        public virtual string GetRightJoinText() => "RIGHT JOIN";
        public virtual string GetOuterJoinText() => "OUTER JOIN";
    }
}
