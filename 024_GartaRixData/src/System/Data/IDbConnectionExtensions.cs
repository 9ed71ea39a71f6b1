/*
 * Small helpers that create a command on a connection, set its text and type, and then either run
 * it or hand it back. None of them opens the connection, so it must already be open before a
 * command executes.
 */
using System;
using System.Data;
using System.Data.Common;

namespace System.Data
{
    public static class IDbConnectionExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int ExecuteNonQuery(this IDbConnection cn, string commandText)
        {
            using (var c = cn.CreateCommand())
            {
                c.CommandText = commandText;
                c.CommandType = CommandType.Text;
                return c.ExecuteNonQuery();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static object ExecuteScalar(this IDbConnection cn, string commandText)
        {
            using (var c = cn.CreateCommand())
            {
                c.CommandText = commandText;
                c.CommandType = CommandType.Text;
                // ExecuteScalar returns the first column of the first row, or null when the result
                // set is empty.
                return c.ExecuteScalar();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static IDataReader ExecuteReader(this IDbConnection cn, string commandText, CommandBehavior behavior = CommandBehavior.Default)
        {
            // Unlike the two methods above, the command is not disposed here, because the returned
            // reader still reads through it; the caller disposes the reader.
            var c = cn.CreateCommand();
            c.CommandText = commandText;
            c.CommandType = CommandType.Text;
            return c.ExecuteReader(behavior);
        }

        /// <summary>
        /// Returns DbCommand rather than IDbCommand, so callers keep access to the async execution
        /// methods.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static DbCommand CreateCommand(this DbConnection connection, string text, CommandType commandType, int? commandTimeout = null)
        {
            return CreateCommandInternal(() => connection.CreateCommand(), text, commandType, commandTimeout);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static IDbCommand CreateCommand(this IDbConnection connection, string text, CommandType commandType = CommandType.Text, int? commandTimeout = null)
        {
            return CreateCommandInternal(() => connection.CreateCommand(), text, commandType, commandTimeout);
        }

        /// <summary>
        /// Shared by both CreateCommand overloads; the factory delegate lets each overload keep its
        /// own command type as the return type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static TCmd CreateCommandInternal<TCmd>(Func<TCmd> cmdFactory, string text, CommandType commandType, int? commandTimeout = null)
            where TCmd : IDbCommand
        {
            var c = cmdFactory.Invoke();
            c.CommandText = text;
            c.CommandType = commandType;
            // Without a value the provider's default timeout is left unchanged; any given value, 0
            // included, is assigned as is.
            if (commandTimeout.HasValue)
                c.CommandTimeout = commandTimeout.Value;
            return c;
        }
    }
}
