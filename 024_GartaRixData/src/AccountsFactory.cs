/*
 * Reads and updates account records: lookup by account name or id, password checks, feature, port
 * and allowed-address settings, and generation of the next free account number. Each database
 * method first calls Connect, which lazily creates one table adapter, opens its connection with
 * retries and keeps it in _adapter until Close or Dispose. Most failures are swallowed and turned
 * into null, false or 0, so callers can't tell a missing record from a database error. Passwords
 * are hashed with SHA-256 over their UTF-16 bytes before they are sent.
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
    public class AccountsFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AccountsFactory));

        private EFaxDataSetTableAdapters.EFaxAccountsTableAdapter _adapter;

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

        public AccountsFactory()
        {
            _adapter = null;

            _connectionRetries = 5;
            _connectionDelay = 10;

            // Applied only when Connect creates the adapter, so set ConnectionString before the
            // first call or call Close after changing it.
            _connectionString = Properties.Settings.Default.GartaRixConnectionString;
        }

        public void Dispose()
        {
            Close();
        }

        private void OnStateChange(object sender, StateChangeEventArgs e)
        {
            _log.Info("Connection: [Accounts] state-change: " + _adapter.Connection.State);
        }

        public bool Connect()
        {
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new EFaxDataSetTableAdapters.EFaxAccountsTableAdapter();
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
                    _log.Error(string.Format("Accounts connection attempt {0} failed: {1}", i + 1, e.Message));

                    Close();
                    Thread.Sleep(_connectionDelay * 1000);
                }
            }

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
        /// Returns the first row of the account query. It returns null when the connection fails,
        /// when no row matches or when the query throws; only the last case is logged.
        /// </summary>
        public EFaxDataSet.EFaxAccountsRow GetAccount(string account)
        {
            if (!Connect())
                return null;

            EFaxDataSet.EFaxAccountsRow row = null;
            try
            {
                using (EFaxDataSet.EFaxAccountsDataTable dt = _adapter.GetDataByAccount(account))
                {
                    if (dt != null && dt.Count > 0)
                    {
                        row = dt[0];
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e.Message);
            }
            return row;
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of the password into a 32-byte SHA-256 digest and
        /// delegates. This hashing sits outside any try block, so a null password throws to the
        /// caller instead of giving false.
        /// </summary>
        public bool Validate(string account, string user, string password, bool updateLastConnected)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.Unicode.GetBytes(password));
                return Validate(account, user, hash, updateLastConnected);
            }
        }

        /// <summary>
        /// The check passes when the stored validation returns nonzero. A connection failure or any
        /// exception gives false. The last-connected update runs only after a successful check, and
        /// its own result does not change the returned value.
        /// </summary>
        public bool Validate(string account, string user, byte[] password, bool updateLastConnected)
        {
            if (!Connect())
                return false;

            bool valid = false;
            try
            {
                valid = (int)_adapter.ValidateUser(account, user, password) != 0;
                if (valid && updateLastConnected)
                    UpdateLastConnected(account);
            }
            catch
            { }

            return valid;
        }

        /// <summary>
        /// Unlike Validate, this runs a stored procedure directly on the adapter's open connection.
        /// It fills the account id, port count and name from the first result row. It returns null
        /// when no row comes back, when the connection fails, or when anything throws, in which
        /// case the exception is logged. The hash is computed inside the try, so a null password
        /// also ends as null.
        /// </summary>
        public GartaRix.Common.FaxAccount Authenticate(string account, string user, string password)
        {
            if (!Connect())
            {
                return null;
            }

            GartaRix.Common.FaxAccount result = null;

            try
            {
                byte[] hash = null;
                using (SHA256 sha = SHA256.Create())
                {
                    hash = sha.ComputeHash(Encoding.Unicode.GetBytes(password));
                }

                using (SqlCommand cmd = new SqlCommand("sp_Account_Authenticate", _adapter.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.Add(new SqlParameter("@Account", account));
                    cmd.Parameters.Add(new SqlParameter("@User", user));
                    cmd.Parameters.Add(new SqlParameter("@Password", hash));

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new GartaRix.Common.FaxAccount();

                            result.AccountId = (int)dr["AccountId"];
                            result.Ports = (int)dr["Ports"];
                            result.Name = (string)dr["Name"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("account_auth: " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Yields "n/a" when the query returns null, but null when the connection fails or the
        /// query throws.
        /// </summary>
        public string GetName(int id)
        {
            if (!Connect())
                return null;

            string name = null;
            try
            {
                name = (string)_adapter.GetAccountName(id);
                if (name == null)
                    name = "n/a";
            }
            catch
            { }
            return name;
        }

        public string GetFaxHeader(int id)
        {
            if (!Connect())
                return null;

            string header = null;
            try
            {
                header = (string)_adapter.sp_Account_GetFaxHeader(id);
            }
            catch
            { }
            return header;
        }

        /// <summary>
        /// Builds the next account number from the highest existing one under the prefix. Each
        /// match loses its first four characters and its hyphens before parsing, which fits a
        /// three-character prefix plus hyphen. With prefix "abc", the existing "ABC-0001-0042"
        /// gives 10042, max becomes 10043 and the result is "ABC-0001-0043". With no matches, max
        /// stays 0 and the result is "ABC-0000-0000".
        /// </summary>
        public string GetNextAccount(string prefix)
        {
            if (!Connect())
                return null;

            try
            {
                string sql = "SELECT Account FROM EFaxAccounts WHERE Account LIKE @Prefix + '%'";

                using (SqlCommand cmd = new SqlCommand(sql, _adapter.Connection))
                {
                    cmd.Parameters.AddWithValue("@Prefix", prefix);

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        adapter.Fill(dt);

                        string id;
                        int max = 0;
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            id = (string)dt.Rows[i]["Account"];
                            if (id != null)
                            {
                                id = id.Substring(4).Replace("-", "");
                                // A value that isn't numeric or overflows int throws here, and the
                                // outer catch then makes the whole method return null.
                                int val = int.Parse(id);
                                if (val + 1 > max)
                                {
                                    max = val + 1;
                                }
                            }
                        }

                        // d4 sets only a minimum width, so a max of 100000000 or more yields a
                        // first group longer than four digits.
                        return string.Format("{0}-{1:d4}-{2:d4}", prefix.ToUpper(), max / 10000, max % 10000);
                    }
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// True when the update reports a nonzero count; false on connection failure or exception.
        /// </summary>
        public bool UpdateLastConnected(string account)
        {
            if (!Connect())
                return false;

            bool success = false;
            try
            {
                success = _adapter.UpdateLastConnected(account) != 0;
            }
            catch
            { }

            return success;
        }

        /// <summary>
        /// 0 covers both a stored value of zero and any failure, including a missing result that
        /// makes the cast throw.
        /// </summary>
        public int GetFeatures(int id)
        {
            if (!Connect())
                return 0;

            try
            {
                return (int)_adapter.GetAccountFeatures(id);
            }
            catch
            { }
            return 0;
        }

        public int GetAccountId(string id)
        {
            if (!Connect())
                return 0;

            try
            {
                return (int)_adapter.GetAccountId(id);
            }
            catch
            { }
            return 0;
        }

        public string GetAllowedIPs(int id)
        {
            if (!Connect())
                return null;

            string allowed = null;
            try
            {
                allowed = (string)_adapter.GetAllowedIPs(id);
            }
            catch
            { }
            return allowed;
        }

        /// <summary>
        /// The adapter takes the new value first and the id second. True means it reported a
        /// nonzero count.
        /// </summary>
        public bool SetEnabled(int id, bool enabled)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.SetAccountEnabled(enabled, id) != 0;
            }
            catch
            { }
            return false;
        }

        public bool SetPorts(int id, int ports)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.SetAccountPorts(ports, id) != 0;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Needs no database connection. A null or empty list allows every client; otherwise the
        /// list is split on commas and the client passes if any entry matches. Entries are used
        /// exactly as split, so spaces around commas stay part of an entry. Any exception during
        /// matching ends in false.
        /// </summary>
        public bool IsAllowedIPAddress(string client, string allowed)
        {
            if (string.IsNullOrEmpty(allowed))
                return true;

            try
            {
                string[] ips = allowed.Split(',');
                foreach (string s in ips)
                {
                    if (GartaRix.Common.IPAddressUtils.IsValidAddress(client, s))
                    {
                        return true;
                    }
                }
            }
            catch
            { }
            return false;
        }
    }
}
