/*
 * Attaches a named parameter, built by the command's own factory, and returns the command so
 * several calls can be chained.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;

namespace GartaRix.Data.Extensions
{
  public static class IDbCommandExtensions
  {
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static IDbCommand AddParameter(this IDbCommand command, string name, object value)
    {
      var param = command.CreateParameter();
      param.ParameterName = name;
      // Null maps to DBNull.Value.
      param.Value = value ?? DBNull.Value;
      command.Parameters.Add(param);
      return command;
    }
  }
}
