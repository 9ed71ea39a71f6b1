/*
 * Sets up Dapper and DapperExtensions for the whole process for one SQL dialect, using SQL Server
 * when none is given. Init must run before any query executes. It installs the SQLite conversion
 * handlers, plugs the mapping-based class mapper into both the sync and async extension APIs, and
 * registers a column type map and JSON handlers for each class map the mapping provider returns.
 */
using DapperExtensions;
using DapperExtensions.Sql;
using GartaRix.Data.Dapper.DataTypes;
using GartaRix.Data.Mapping;
using GartaRix.Data.Queries;
using GartaRix.Serialization;

namespace GartaRix.Data.Dapper
{
	public static class DapperEngine
	{
		public static void Init(IJsonSerializer jsonSerializer, ISqlDialect sqlDialect = null)
		{
			sqlDialect = sqlDialect ?? Dialects.SqlServer;

			// These type handlers are registered only for the SQLite dialect; other dialects rely
			// on Dapper's built-in conversions.
			if (sqlDialect is SqliteDialect)
			{
				global::Dapper.SqlMapper.AddTypeHandler(new SqliteGuidTypeHandler());
				global::Dapper.SqlMapper.AddTypeHandler(new SqliteByteTypeHandler());
				global::Dapper.SqlMapper.AddTypeHandler(new SqliteInt16TypeHandler());
				global::Dapper.SqlMapper.AddTypeHandler(new SqliteInt32TypeHandler());
				global::Dapper.SqlMapper.AddTypeHandler(new SqliteDateTimeOffsetTypeHandler());
				global::Dapper.SqlMapper.AddTypeHandler(new SqliteTimeSpanTypeHandler());
			}

			DapperExtensions.DapperExtensions.Configure(typeof(DapperExtensionsClassMapper<>), null, sqlDialect);
			DapperExtensions.DapperAsyncExtensions.Configure(typeof(DapperExtensionsClassMapper<>), null, sqlDialect);

			//register the type handler for JSON properties
			foreach (ClassMap classMap in ClassDescriptor.MappingProvider.GetAllClassMaps())
			{
				// The type map lets Dapper match result columns to properties through the class
				// map rather than by property name alone.
				global::Dapper.SqlMapper.SetTypeMap(classMap.Target, new DapperTypeMapper(classMap));
				foreach (var jsonProperty in classMap.JsonProperties)
				{
					// Handlers are keyed by the property's CLR type, so properties of the same
					// type share one registration, and registering the same type again replaces
					// the earlier handler.
					global::Dapper.SqlMapper.AddTypeHandler(jsonProperty.Value.Property.PropertyType, new JsonTypeHandler(jsonSerializer));
				}
			}
		}
	}
}
