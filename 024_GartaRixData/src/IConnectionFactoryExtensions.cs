/*
 * Inserts an instance, or creates or updates the table for a type, building the SQL through the
 * factory's Dialect and taking column data from ClassDescriptor. Each operation has an overload
 * that opens its own connection from the factory and disposes it afterwards, then delegates to an
 * overload that works on a connection the caller owns. Table creation first asks the database
 * whether the table exists and creates it if not. When the table already exists, it can add the
 * columns the table lacks and drop the columns the type no longer maps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Data.Mapping;
using GartaRix.Data.PocoData;
using GartaRix.Data.SqlGeneration;

namespace GartaRix.Data
{
    public static class IConnectionFactoryExtensions
    {
        #region asynchronous

        public static async Task<int> ExecuteInsertAsync<T>(this IConnectionFactory connectionFactory, T instance, DataSource dataSource = null, CancellationToken cancellationToken = default)
        {
            using IDbConnection cn = await connectionFactory.GetConnectionAsync(dataSource, true, cancellationToken);
            // The connection is disposed when this method returns, after the insert has finished.
            return await ExecuteInsertAsync(connectionFactory, cn, instance, cancellationToken);
        }

        public static async Task<int> ExecuteInsertAsync<T>(this IConnectionFactory connectionFactory, IDbConnection cn, T instance, CancellationToken cancellationToken = default)
        {
            var sql = connectionFactory.Dialect.GetInsertRecordStatement<T>(false);
            using var cmd = cn.CreateCommand();
            cmd.CommandText = sql;

            foreach (var item in ClassDescriptor.GetColumnsWithValues(instance, true))
            {
                // Each parameter name is "@" plus the column key, so a column keyed Name is bound
                // as @Name.
                cmd.AddParameter("@" + item.Key, item.Value);
            }

            // Only a DbCommand offers ExecuteNonQueryAsync; any other IDbCommand runs
            // synchronously, and the returned task is already complete.
            if (cmd is DbCommand dbCmd)
                return await dbCmd.ExecuteNonQueryAsync(cancellationToken);
            else
                return cmd.ExecuteNonQuery();
        }

        public static async Task ExecuteCreateTableAsync<T>(this IConnectionFactory connectionFactory, DataSource dataSource, bool updateExistingTable = false, bool removeColumnsOnUpdate = false, CancellationToken cancellationToken = default)
        {
            using IDbConnection cn = await connectionFactory.GetConnectionAsync(dataSource, true, cancellationToken);
            await ExecuteCreateTableAsync<T>(connectionFactory, cn, updateExistingTable, removeColumnsOnUpdate, cancellationToken);
        }

        public static async Task ExecuteCreateTableAsync<T>(this IConnectionFactory connectionFactory, IDbConnection cn, bool updateExistingTable = false, bool removeColumnsOnUpdate = false, CancellationToken cancellationToken = default)
        {
            var result = cn.ExecuteScalar(connectionFactory.Dialect.GetTableExistsStatement<T>()).ToString();
            var tableExists = false;
            // The scalar result of the exists statement is read as text. An integer such as 1
            // means the table exists and 0 means it does not, while True or False is parsed as a
            // bool. Any other text leaves tableExists false, so the create statement runs.
            if (int.TryParse(result, out int count))
            {
                tableExists = count > 0;
            }
            else if (bool.TryParse(result, out bool exists))
            {
                tableExists = exists;
            }

            if (!tableExists)
            {
                var sql = connectionFactory.Dialect.GetCreateTableStatement<T>();
                cn.ExecuteNonQuery(sql);
            }

            //if one [DataMember(Name)] != a DB column name then it will add the column...
            if (tableExists && updateExistingTable)
            {
                var existingColumns = new HashSet<string>();
                // Collects the first column of every row the columns statement returns. The
                // HashSet compares names case-sensitively by ordinal, so Name and name count as
                // different columns.
                using (IDataReader reader = cn.ExecuteReader(connectionFactory.Dialect.GetTableColumnsStatement<T>(), CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        existingColumns.Add(reader[0].ToString());
                    }
                }

                var commandText = new StringBuilder();
                var columns = ClassDescriptor.GetColumns<T>();
                // Value is what gets matched against the database column names, while Key is what
                // GetAddColumnStatement receives.
                var propNames = new HashSet<string>(columns.Select(x => x.Value));
                foreach (var prop in columns)
                {
                    if (!existingColumns.Contains(prop.Value))
                    {
                        // All missing columns are joined into one batch, each statement ended by a
                        // semicolon and a line break.
                        commandText.AppendLine(connectionFactory.Dialect.GetAddColumnStatement<T>(prop.Key) + ";");
                    }
                }
                if (commandText.Length > 0)
                    cn.ExecuteNonQuery(commandText.ToString());

                if (removeColumnsOnUpdate)
                {
                    var removeColumnsCommandText = new StringBuilder();
                    foreach (var existingColumnName in existingColumns)
                    {
                        if (!propNames.Contains(existingColumnName))
                        {
                            try
                            {
                                removeColumnsCommandText.AppendLine(connectionFactory.Dialect.GetRemoveColumnStatement<T>(existingColumnName) + ";");
                            }
                            catch (NotSupportedException)
                            {
                                // One unsupported removal cancels every removal, including
                                // statements already built, so no column is dropped.
                                removeColumnsOnUpdate = false;
                                break;
                            }
                        }
                    }
                    if (removeColumnsOnUpdate && removeColumnsCommandText.Length > 0)
                        cn.ExecuteNonQuery(removeColumnsCommandText.ToString());
                }
            }
        }

        #endregion asynchronous
    }
}
