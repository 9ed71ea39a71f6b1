/*
 * Two static helpers that share no state and need no call order. One turns a finished process run
 * into a text block of its standard error, standard output, exit code and exit time. The other
 * reads one named entry under the configuration keys "Database:{databaseName}:..." and builds a
 * DbConnectionData from it.
 */
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using RunProcessAsTask;
using System.Security.Cryptography;
using System.Text;

namespace GartaRix.Integration.Service
{
    public class TerminalHelper
    {
        /// <summary>
        /// Dump process result information in a string.
        /// </summary>
        /// <param name="result">Process output information.</param>
        public static string Dump(ProcessResults? result)
        {
            StringBuilder sb = new();

            // A null result yields an empty string rather than null, so callers can log the output
            // directly.
            if (result != null)
            {
                // The parameter is a nullable struct, so the fields are reached through Value, and
                // each appears on its own line.
                sb.AppendLine($"Standard Errors: {result.Value.StandardError}");
                sb.AppendLine($"Standard Output: {result.Value.StandardOutput}");
                sb.AppendLine($"Exit Code: {result.Value.ExitCode}");
                sb.AppendLine($"Exit Time: {result.Value.ExitTime}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Generate database connection data from the application's standard database configuration section.
        /// </summary>
        /// <returns>Connection data information cached in memory.</returns>
        public static DbConnectionData? LoadSqlConnectionData(IConfiguration configuration, string databaseName)
        {
            DbConnectionData? result = null;

            string? currentDataProviderName = configuration[$"Database:{databaseName}:DataProviderName"];

            // A missing or blank provider name leaves the result null.
            if (!string.IsNullOrWhiteSpace(currentDataProviderName))
            {
                // Lowercasing makes the match case-insensitive, so "SQLite" also takes the SQLite
                // branch, while the stored provider name keeps its original casing.
                switch (currentDataProviderName.ToLower())
                {
                    // Interpolating the data source key turns a missing value into an empty
                    // string, not null.
                    case "sqlite":
                        result = new DbConnectionData()
                        {
                            DataSourceName = $"{configuration[$"Database:{databaseName}:DataSourceName"]}",
                            DataProviderName = currentDataProviderName
                        };
                        break;

                    // Any other provider reads the server-style keys; missing keys stay null, and
                    // a port like "5432" becomes 5432 while "abc" or an absent port becomes null.
                    default:
                        result = new DbConnectionData()
                        {
                            Host = configuration[$"Database:{databaseName}:Host"],
                            Port = int.TryParse(configuration[$"Database:{databaseName}:Port"], out int p) ? p : (int?)null,
                            Database = configuration[$"Database:{databaseName}:Database"],
                            Username = configuration[$"Database:{databaseName}:Username"],
                            Password = configuration[$"Database:{databaseName}:Password"],
                            DataProviderName = currentDataProviderName,
                            ServiceName = configuration[$"Database:{databaseName}:ServiceName"],
                            OracleDataSourceName = configuration[$"Database:{databaseName}:OracleDataSourceName"]
                        };
                        break;
                }
            }

            return result;
        }
    }
}
