/*
 * Checks administrator passwords and fetches reporting tables of daily, summary, performance and
 * monthly prediction totals for a date range. Every method first calls Connect, which lazily
 * builds one table adapter and opens its connection with retries. The report methods then run
 * stored procedures on that same connection and fill a new DataTable. When an account is given,
 * the per-account variant of the procedure is chosen and gets an extra @Account parameter. Errors
 * give false or null, and the report methods log the message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    public class AdminsFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AdminsFactory));

        /// <summary>
        /// Used by Validate and by the report commands, which borrow its connection; Close disposes
        /// both and resets this to null.
        /// </summary>
        private EFaxDataSetTableAdapters.EFaxAdminsTableAdapter _adapter;

        private string _connectionString;
        private int _connectionRetries;
        private int _connectionDelay;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public int ConnectionRetries
        {
            get { return _connectionRetries; }
            set { _connectionRetries = value; }
        }

        public int ConnectionDelay
        {
            get { return _connectionDelay; }
            set { _connectionDelay = value; }
        }

        public AdminsFactory()
        {
            _adapter = null;

            _connectionRetries = 5;
            _connectionDelay = 10;

            _connectionString = Properties.Settings.Default.GartaRixConnectionString;
        }

        public void Dispose()
        {
            Close();
        }

        private void OnStateChange(object sender, StateChangeEventArgs e)
        {
            _log.Info("Connection: [Admins] state-change: " + _adapter.Connection.State);
        }

        /// <summary>
        /// Tries up to _connectionRetries times, closing the adapter and sleeping _connectionDelay
        /// seconds after each failure, the last one included. With the defaults of 5 and 10, a
        /// database that stays down holds the caller for about 50 seconds.
        /// </summary>
        public bool Connect()
        {
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new EFaxDataSetTableAdapters.EFaxAdminsTableAdapter();
                        _adapter.Connection.ConnectionString = _connectionString;
                        _adapter.Connection.Open();
                    }
                    else if (_adapter.Connection.State != ConnectionState.Open)
                    {
                        _adapter.Connection.Open();
                    }
                    break;
                }
                catch (Exception e)
                {
                    _log.Error(string.Format("Admins connection attempt {0} failed: {1}", i + 1, e.Message));

                    Close();
                    Thread.Sleep(_connectionDelay * 1000);
                }
            }

            // Reports success only if an adapter exists and its connection is open. After a run of
            // failures, Close has set the adapter to null, so this gives false.
            return _adapter != null && _adapter.Connection.State == ConnectionState.Open;
        }

        public void Close()
        {
            if (_adapter != null)
            {
                try
                {
                    _adapter.Connection.Dispose();
                    _adapter.Dispose();
                }
                catch
                { }
                _adapter = null;
            }
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the password with SHA-256 and accepts when the stored check
        /// returns nonzero. The hash is built inside the try, so a null password gives false rather
        /// than an exception.
        /// </summary>
        public bool Validate(string admin, string password)
        {
            if (!Connect())
                return false;

            bool valid = false;
            try
            {
                SHA256 sha = SHA256.Create();
                byte[] hash = sha.ComputeHash(Encoding.Unicode.GetBytes(password));
                valid = (int)_adapter.ValidateAdmin(admin, hash) != 0;
            }
            catch
            { }

            return valid;
        }

        /// <summary>
        /// Picks the per-account procedure whenever account is not null, so an empty string still
        /// selects it and is sent as the account. Returns null when the connection or the query
        /// fails.
        /// </summary>
        public DataTable GetDailyTotals(DateTime start, DateTime end, string account = null)
        {
            if (!Connect())
                return null;

            try
            {
                SqlCommand cmd = new SqlCommand(account == null ? "GetDailyTotals" : "GetAccountDailyTotals", _adapter.Connection);
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter sp = cmd.Parameters.Add("@StartDate", SqlDbType.DateTime);
                // Converts to UTC and sends the full date and time as a DateTime value, so the
                // time of day is kept and no culture-dependent text parsing takes place.
                sp.Value = start.ToUniversalTime();

                // ToUniversalTime treats a value of unspecified kind as local. At UTC+2, local
                // midnight becomes 22:00 of the previous day, while a value already marked as UTC
                // is sent unchanged.
                sp = cmd.Parameters.Add("@EndDate", SqlDbType.DateTime);
                sp.Value = end.ToUniversalTime();

                if(account != null)
                { 
                    sp = cmd.Parameters.Add("@Account", SqlDbType.VarChar);
                    sp.Value = account;
                }

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dataTable = new DataTable();
                // Because the connection is already open, Fill uses it as is and leaves it open
                // for the next call.
                adapter.Fill(dataTable);

                return dataTable;
            }
            catch(Exception e)
            {
                _log.Error("GetDailyTotals: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Same procedure choice and parameters as GetDailyTotals, applied to the summary
        /// procedures.
        /// </summary>
        public DataTable GetSummaryTotals(DateTime start, DateTime end, string account = null)
        {
            if (!Connect())
                return null;

            try
            {
                SqlCommand cmd = new SqlCommand(account == null ? "GetSummaryTotals" : "GetAccountSummaryTotals", _adapter.Connection);
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter sp = cmd.Parameters.Add("@StartDate", SqlDbType.DateTime);
                sp.Value = start.ToUniversalTime();

                sp = cmd.Parameters.Add("@EndDate", SqlDbType.DateTime);
                sp.Value = end.ToUniversalTime();

                if (account != null)
                {
                    sp = cmd.Parameters.Add("@Account", SqlDbType.VarChar);
                    sp.Value = account;
                }

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);

                return dataTable;
            }
            catch (Exception e)
            {
                _log.Error("GetSummaryTotals: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Has no per-account variant; only the date range is sent.
        /// </summary>
        public DataTable GetPerformanceTotals(DateTime start, DateTime end)
        {
            if (!Connect())
                return null;

            try
            {
                SqlCommand cmd = new SqlCommand("GetPerformanceTotals", _adapter.Connection);
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter sp = cmd.Parameters.Add("@StartDate", SqlDbType.DateTime);
                sp.Value = start.ToUniversalTime();

                sp = cmd.Parameters.Add("@EndDate", SqlDbType.DateTime);
                sp.Value = end.ToUniversalTime();

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);

                return dataTable;
            }
            catch (Exception e)
            {
                _log.Error("GetPerformanceTotals: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Same pattern again: the month prediction procedure, or its per-account form when account
        /// is not null. Returns null on any failure, with the message logged.
        /// </summary>
        public DataTable GetMonthPrediction(DateTime start, DateTime end, string account = null)
        {
            if (!Connect())
                return null;

            try
            {
                SqlCommand cmd = new SqlCommand(account == null ? "GetMonthPrediction" : "GetAccountMonthPrediction", _adapter.Connection);
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter sp = cmd.Parameters.Add("@StartDate", SqlDbType.DateTime);
                sp.Value = start.ToUniversalTime();

                sp = cmd.Parameters.Add("@EndDate", SqlDbType.DateTime);
                sp.Value = end.ToUniversalTime();

                if (account != null)
                {
                    sp = cmd.Parameters.Add("@Account", SqlDbType.VarChar);
                    sp.Value = account;
                }

                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dataTable = new DataTable();
                adapter.Fill(dataTable);

                return dataTable;
            }
            catch (Exception e)
            {
                _log.Error("GetMonthPrediction: " + e.Message);
            }

            return null;
        }
    }
}
