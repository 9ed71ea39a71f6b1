// Stand-in for the DapperExtensions package (not served): Configure and the Insert, Update and
// Delete extensions (sync and async) that GartaRix.Data.Dapper calls. The class map comes from
// the mapper type given to Configure, the statement text from the project's dialect behind the
// ISqlDialect, and Dapper runs the statements.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;
using DapperExtensions.Mapper;
using DapperExtensions.Sql;

namespace DapperExtensions
{
    public static class DapperExtensions
    {
        /// <summary>
        /// mappingAssemblies is ignored in this stub, so every entity gets a map built from
        /// defaultMapper. DapperExtensions also searches those assemblies for a class mapper
        /// written for the entity and uses that mapper instead.
        /// </summary>
        public static void Configure(Type defaultMapper, IList<Assembly> mappingAssemblies, ISqlDialect sqlDialect)
        {
            Statements.Configure(defaultMapper, sqlDialect);
        }

        /// <summary>
        /// Inserts the entity; an identity key is read back into it. Returns the key value.
        /// </summary>
        public static object Insert<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var insert = Statements.Insert(entity);
            if (insert.Identity == null)
            {
                connection.Execute(insert.Sql, insert.Parameters, transaction);
                return insert.Key;
            }

            return Statements.SetIdentity(entity, insert.Identity, connection.ExecuteScalar(insert.Sql, insert.Parameters, transaction));
        }

        public static bool Update<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var update = Statements.Update(entity);
            return connection.Execute(update.Sql, update.Parameters, transaction) > 0;
        }

        public static bool Delete<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var delete = Statements.Delete(entity);
            return connection.Execute(delete.Sql, delete.Parameters, transaction) > 0;
        }
    }

    public static class DapperAsyncExtensions
    {
        public static void Configure(Type defaultMapper, IList<Assembly> mappingAssemblies, ISqlDialect sqlDialect)
        {
            Statements.Configure(defaultMapper, sqlDialect);
        }

        public static async Task<object> InsertAsync<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var insert = Statements.Insert(entity);
            if (insert.Identity == null)
            {
                await connection.ExecuteAsync(insert.Sql, insert.Parameters, transaction);
                return insert.Key;
            }

            return Statements.SetIdentity(entity, insert.Identity, await connection.ExecuteScalarAsync(insert.Sql, insert.Parameters, transaction));
        }

        public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var update = Statements.Update(entity);
            return await connection.ExecuteAsync(update.Sql, update.Parameters, transaction) > 0;
        }

        public static async Task<bool> DeleteAsync<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null) where T : class
        {
            var delete = Statements.Delete(entity);
            return await connection.ExecuteAsync(delete.Sql, delete.Parameters, transaction) > 0;
        }
    }

    internal sealed class Statement
    {
        public string Sql;
        public DynamicParameters Parameters;
        public PropertyMap Identity;
        public object Key;
    }

    internal static class Statements
    {
        private static Type _defaultMapper;
        private static ISqlDialect _sqlDialect;
        private static readonly ConcurrentDictionary<Type, IClassMapper> _maps = new ConcurrentDictionary<Type, IClassMapper>();

        public static void Configure(Type defaultMapper, ISqlDialect sqlDialect)
        {
            _defaultMapper = defaultMapper;
            _sqlDialect = sqlDialect ?? new SqlServerDialect();
            _maps.Clear();
        }

        private static IClassMapper GetMap(Type type) =>
            _maps.GetOrAdd(type, t => (IClassMapper)Activator.CreateInstance(_defaultMapper.MakeGenericType(t)));

        public static Statement Insert(object entity)
        {
            var map = GetMap(entity.GetType());
            foreach (var guidKey in map.Properties.Where(p => p.KeyType == KeyType.Guid))
            {
                var value = guidKey.PropertyInfo.GetValue(entity);
                if (value == null || (Guid)value == Guid.Empty)
                {
                    guidKey.PropertyInfo.SetValue(entity, Guid.NewGuid());
                }
            }

            var identity = map.Properties.FirstOrDefault(p => p.KeyType == KeyType.Identity);
            var columns = map.Properties.Where(p => !p.Ignored && p.KeyType != KeyType.Identity).ToArray();
            // Only the first key property's value is returned, even when the map has more than one
            // key. DapperExtensions returns a single key as its value but returns all the keys of
            // a composite key together.
            var key = map.Properties.FirstOrDefault(p => p.KeyType != KeyType.NotAKey);
            return new Statement
            {
                Sql = _sqlDialect.Dialect.GetInsertRecordStatement(map.TableName, columns.Select(c => c.ColumnName), identity != null),
                Parameters = GetParameters(entity, columns),
                Identity = identity,
                Key = key?.PropertyInfo.GetValue(entity)
            };
        }

        public static object SetIdentity(object entity, PropertyMap identity, object value)
        {
            var type = Nullable.GetUnderlyingType(identity.PropertyInfo.PropertyType) ?? identity.PropertyInfo.PropertyType;
            var id = Convert.ChangeType(value, type);
            identity.PropertyInfo.SetValue(entity, id);
            return id;
        }

        public static Statement Update(object entity)
        {
            var map = GetMap(entity.GetType());
            var keys = map.Properties.Where(p => p.KeyType != KeyType.NotAKey).ToArray();
            var columns = map.Properties.Where(p => !p.Ignored && p.KeyType == KeyType.NotAKey).ToArray();
            return new Statement
            {
                Sql = _sqlDialect.Dialect.GetUpdateRecordStatement(map.TableName, columns.Select(c => c.ColumnName), KeyCondition(keys)),
                Parameters = GetParameters(entity, columns.Concat(keys))
            };
        }

        public static Statement Delete(object entity)
        {
            var map = GetMap(entity.GetType());
            var keys = map.Properties.Where(p => p.KeyType != KeyType.NotAKey).ToArray();
            return new Statement
            {
                Sql = _sqlDialect.Dialect.GetDeleteTableStatement(map.TableName, KeyCondition(keys)),
                Parameters = GetParameters(entity, keys)
            };
        }

        private static string KeyCondition(IEnumerable<PropertyMap> keys) =>
            string.Join(" AND ", keys.Select(k => $"{_sqlDialect.Dialect.Sanitize(k.ColumnName)} = @{k.ColumnName}"));

        /// <summary>
        /// One parameter per column, named as the column; enums are passed as their number.
        /// </summary>
        private static DynamicParameters GetParameters(object entity, IEnumerable<PropertyMap> columns)
        {
            var parameters = new DynamicParameters();
            foreach (var column in columns)
            {
                var value = column.PropertyInfo.GetValue(entity);
                if (value is Enum)
                {
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                }

                parameters.Add(column.ColumnName, value);
            }

            return parameters;
        }
    }
}
