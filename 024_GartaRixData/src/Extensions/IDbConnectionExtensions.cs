/*
 * Creates a command on the connection with its text and type set, returned unexecuted for
 * parameters and execution.
 */
using System.Data;
using System.Runtime.CompilerServices;

namespace GartaRix.Data.Extensions
{
  public static class IDbConnectionExtensions
  {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IDbCommand CreateCommand(this IDbConnection connection, string text, CommandType commandType, int? commandTimeout = null)
    {
      var command = connection.CreateCommand();
      command.CommandText = text;
      command.CommandType = commandType;
      // Null keeps the provider's default timeout; 0 is still assigned.
      if (commandTimeout != null)
      {
        command.CommandTimeout = commandTimeout.Value;
      }
      return command;
    }
  }
}
