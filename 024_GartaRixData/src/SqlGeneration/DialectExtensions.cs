/*
 * Adapts a Dialect's table-name based statement builders to entity types. Each generic method
 * reads the table name, columns, keys or foreign keys for T from ClassDescriptor and hands them to
 * the dialect's matching non-generic method. Column filtering decides which properties take part
 * in CREATE TABLE and INSERT. Insert statements are the only ones cached, in a static dictionary
 * shared by all dialects and entity types.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using System.Data;
using System.Runtime.CompilerServices;
using System.Reflection;

using GartaRix.Data.Mapping;
using GartaRix.Data.Queries;

namespace GartaRix.Data.SqlGeneration
{
	public static class DialectExtensions
	{
		/// <summary>
		/// Join kinds outside the four listed map to null rather than throwing, so the caller gets
		/// no join text.
		/// </summary>
		public static string GetJoinText(this Dialect dialect, ForeignColumnJoin join)
		{
			return join switch
			{
				ForeignColumnJoin.Inner => dialect.GetInnerJoinText(),
				ForeignColumnJoin.Outer => dialect.GetOuterJoinText(),
				ForeignColumnJoin.Left => dialect.GetLeftJoinText(),
				ForeignColumnJoin.Right => dialect.GetRightJoinText(),
				_ => null
			};
		}

		public static string GetSelectStatement<T>(
			this Dialect dialect,
			IEnumerable<string> select,
			string @from,
			IEnumerable<string> joins,
			string @where,
			IEnumerable<string> groupBy,
			string @having,
			IEnumerable<string> orderBy,
			bool isCount,
			int? skip,
			int? take,
			string fromTableAlias = null
		)
		{
			// Adds the entity's table name and key column name to the caller's clauses.
			return dialect.GetSelectStatement(
				ClassDescriptor.GetTableName<T>(),
				select, from, joins, where, groupBy, having, orderBy, isCount, skip, take,
				ClassDescriptor.GetKeyColumnName<T>(),
				fromTableAlias
			);
		}

		public static string GetTableName<T>(this Dialect dialect, string alias = null)
		{
			return dialect.GetTableName(
				ClassDescriptor.GetTableName<T>(),
				alias
			);
		}

		public static string GetCreateTableStatement<T>(this Dialect dialect)
		{
			// Foreign, formula and not-mapped properties get no column of their own. A key counts
			// as auto-increment whenever it is not marked as assigned, and each column's type,
			// length, native type and nullability come from its property.
			var columns =
				ClassDescriptor.GetColumns<T>()
				.Where(c => !ClassDescriptor.IsForeignColumn(c.Key) && !ClassDescriptor.IsFormulaColumn(c.Key) && !ClassDescriptor.IsNotMapped(c.Key))
				.Select(c =>
					(
						columnName: c.Value,
						dataType: c.Key.PropertyType,
						isKey: ClassDescriptor.IsKey(c.Key),
						isAutoIncrement: !ClassDescriptor.IsKeyAssigned(c.Key),
						nativeDataType: ClassDescriptor.NativeDataType(c.Key),
						length: ClassDescriptor.Length(c.Key),
						isNullable: ClassDescriptor.IsNullable(c.Key)
					)
				);
			
			// Each foreign property contributes one foreign key, naming this side's column, the
			// referenced table and that table's key.
			var foreignKeys = 
				ClassDescriptor.GetForeignProperties<T>()
				.Select(f => new {
					f = f,
					map = ClassDescriptor.GetForeignColumn(f)
				})
				.Select(c => (
					referencedTable: c.map.OtherTable,
					foreignKeyName: c.map.ThisKey,
					referencedKeyName: c.map.OtherKey
				));
			
			// columns and foreignKeys are deferred LINQ queries, evaluated only when the dialect
			// enumerates them.
			return dialect.GetCreateTableStatement(ClassDescriptor.GetTableName<T>(), columns, foreignKeys);
		}

		public static string GetDeleteTableStatement<T>(this Dialect dialect, string conditions = null)
		{
			return dialect.GetDeleteTableStatement(ClassDescriptor.GetTableName<T>(), conditions);
		}

		public static string GetTableExistsStatement<T>(this Dialect dialect, string databaseName = null)
		{
			return dialect.GetTableExistsStatement(ClassDescriptor.GetTableName<T>(), databaseName);
		}

		public static string GetTableColumnsStatement<T>(this Dialect dialect, string databaseName = null)
		{
			return dialect.GetTableColumnsStatement(ClassDescriptor.GetTableName<T>(), databaseName);
		}

		public static string GetAddColumnStatement<T>(this Dialect dialect, PropertyInfo property)
		{
			// Derives the column's settings with the same ClassDescriptor calls that
			// GetCreateTableStatement uses, including auto-increment for keys not marked as
			// assigned.
			return dialect.GetAddColumnStatement(
				ClassDescriptor.GetTableName<T>(),
				ClassDescriptor.GetColumnName(property),
				property.PropertyType,
				ClassDescriptor.IsKey(property),
				!ClassDescriptor.IsKeyAssigned(property),
				ClassDescriptor.IsNullable(property),
				ClassDescriptor.Length(property),
				ClassDescriptor.NativeDataType(property)
			);
		}

		public static string GetRemoveColumnStatement<T>(this Dialect dialect, string columnName)
		{
			return dialect.GetRemoveColumnStatement(ClassDescriptor.GetTableName<T>(), columnName);
		}

		public static string GetInsertRecordStatement<T>(this Dialect dialect, bool returnIdentity = false)
		{
			// Statements are cached per dialect type, entity type and identity flag, keyed by a hash
			// of that name; two names hashing alike would share one cached statement. Each dialect
			// type gets the statement built by that dialect.
			return _cachedQueries.GetOrAdd(GetQueryId("INSERT_" + dialect.GetType().FullName + "_" + typeof(T).FullName + (returnIdentity ? "_IDENTITY" : "")), (int queryId) =>
			{
				// Keys not marked as assigned are left out, matching the auto-increment columns of
				// CREATE TABLE. Foreign, formula and not-mapped columns are skipped as they are
				// there.
				var columnNames = ClassDescriptor.GetColumns<T>()
				.Select(column => new { column, isKey = ClassDescriptor.IsKey(column.Key) })
				.Where(c =>
					(!c.isKey || (c.isKey && ClassDescriptor.IsKeyAssigned(c.column.Key))) &&
					 !ClassDescriptor.IsForeignColumn(c.column.Key) && !ClassDescriptor.IsFormulaColumn(c.column.Key) && !ClassDescriptor.IsNotMapped(c.column.Key)
				)
				.Select(c => c.column.Value)
				.ToArray();
				
				// If two first calls run at once, the factory can run twice, but
				// ConcurrentDictionary keeps a single stored statement.
				return dialect.GetInsertRecordStatement(ClassDescriptor.GetTableName<T>(), columnNames, returnIdentity);
			});
		}

		/// <summary>
		/// Entries are never removed, so the dictionary holds one statement for each combination of
		/// dialect type, entity type and identity flag that has been used.
		/// </summary>
		private static readonly ConcurrentDictionary<int, string> _cachedQueries = new ConcurrentDictionary<int, string>();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int GetQueryId(string name)
		{
			// Only the name's hash reaches the cache; the name string itself is not kept.
			return HashHelper.Combine<string>(name);
		}
	}
}
