/*
 * Runs two single-statement UPDATEs on the connection owned by a caller-supplied table adapter,
 * outside the adapter's own commands. Each method builds a parameterized SqlCommand and opens the
 * connection only if it is not already open. After executing, it closes the connection again only
 * when it was closed on entry, so a caller that opened the connection keeps it open. Both methods
 * return true when at least one row was affected.
 */
using System;

namespace GartaRix
{
    public class GartaRixDataHandler
    {
        /// <summary>
        /// Stamps ConnectedOn on every row whose Account matches. For example, an unknown account
        /// updates 0 rows and returns false, while two matching rows still return true.
        /// </summary>
        public static bool UpdateConnectedTime(GartaRix.Data.EFaxDataSetTableAdapters.EFaxAccountsTableAdapter adapter, string account, DateTime connectedOn)
        {
            System.Data.SqlClient.SqlCommand sqlCommand1 = new System.Data.SqlClient.SqlCommand();
            sqlCommand1.Connection = adapter.Connection;
            sqlCommand1.CommandText = "UPDATE EFaxAccounts\r\nSET ConnectedOn = @ConnectedOn\r\nWHERE (Account = @Account);";
            sqlCommand1.CommandType = System.Data.CommandType.Text;
            // DateTime2 keeps the full precision of a .NET DateTime.
            sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ConnectedOn", System.Data.SqlDbType.DateTime2, 8, System.Data.ParameterDirection.Input, 0, 0, "ConnectedOn", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            // Account is sent as VarChar with size 16, and SqlClient truncates a longer input
            // value to that size.
            sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Account", System.Data.SqlDbType.VarChar, 16, System.Data.ParameterDirection.Input, 0, 0, "Account", System.Data.DataRowVersion.Original, false, null, "", "", ""));
            sqlCommand1.Parameters[0].Value = connectedOn;
            sqlCommand1.Parameters[1].Value = account;

            System.Data.ConnectionState previousConnectionState = sqlCommand1.Connection.State;
            if ((sqlCommand1.Connection.State & System.Data.ConnectionState.Open) != System.Data.ConnectionState.Open) { sqlCommand1.Connection.Open(); }

            int returnValue;
            try
            {
                returnValue = sqlCommand1.ExecuteNonQuery();
            }
            finally
            {
                // Compared for equality with Closed, so a connection is closed again only if this
                // method opened it from the Closed state.
                if (previousConnectionState == System.Data.ConnectionState.Closed) { sqlCommand1.Connection.Close(); }
            }

            return (returnValue == 0) ? false : true;
        }

        /// <summary>
        /// Claims an outbox job. Because of the InUse = 0 condition, the first caller flips the row
        /// to in use, while a job already in use or absent updates no rows and returns false.
        /// </summary>
        public static bool ServiceJobId(GartaRix.Data.EFaxDataSetTableAdapters.EFaxOutboxTableAdapter adapter, Guid jobId, DateTime servicedOn, Int32 servicedBy)
        {
            System.Data.SqlClient.SqlCommand sqlCommand1 = new System.Data.SqlClient.SqlCommand();
            sqlCommand1.Connection = adapter.Connection;
            sqlCommand1.CommandText = "UPDATE EFaxOutbox\r\nSET InUse = 1, ServicedBy = @ServicedBy, ServicedOn = @ServicedOn\r\nWHERE (JobId = @JobId) AND (InUse = 0)";
            sqlCommand1.CommandType = System.Data.CommandType.Text;
            sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ServicedBy", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, 0, 0, "ServicedBy", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ServicedOn", System.Data.SqlDbType.DateTime2, 8, System.Data.ParameterDirection.Input, 0, 0, "ServicedOn", System.Data.DataRowVersion.Current, false, null, "", "", ""));
            sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@JobId", System.Data.SqlDbType.UniqueIdentifier, 16, System.Data.ParameterDirection.Input, 0, 0, "JobId", System.Data.DataRowVersion.Original, false, null, "", "", ""));
            // Values are assigned by position, matching the order the parameters were added:
            // ServicedBy, ServicedOn, JobId.
            sqlCommand1.Parameters[0].Value = servicedBy;
            sqlCommand1.Parameters[1].Value = servicedOn;
            sqlCommand1.Parameters[2].Value = jobId;

            System.Data.ConnectionState previousConnectionState = sqlCommand1.Connection.State;
            if ((sqlCommand1.Connection.State & System.Data.ConnectionState.Open) != System.Data.ConnectionState.Open) { sqlCommand1.Connection.Open(); }

            int returnValue;
            try
            {
                returnValue = sqlCommand1.ExecuteNonQuery();
            }
            finally
            {
                if (previousConnectionState == System.Data.ConnectionState.Closed) { sqlCommand1.Connection.Close(); }
            }

            // Example: a free job gives returnValue 1 and returns true; the same call again finds
            // InUse = 1, gets 0 and returns false.
            return (returnValue == 0) ? false : true;
        }
    }
}
