/*
 * Checks phone numbers against a blacklist table, reads the fax result stored for a number and
 * writes a new result for it. Every method calls Connect first, which lazily creates one table
 * adapter, opens its connection with retries and keeps it until Close or Dispose. Errors are
 * swallowed and turned into false or 0.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    public class BlacklistFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(BlacklistFactory));

        /// <summary>
        /// Null until Connect builds it and again after Close; all three queries go through it.
        /// </summary>
        private EFaxDataSetTableAdapters.EFaxBlacklistTableAdapter _adapter;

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

        public BlacklistFactory()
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
            _log.Info("Connection: [Blacklist] state-change: " + _adapter.Connection.State);
        }

        public bool Connect()
        {
            // Makes up to _connectionRetries attempts, each failure followed by Close and a sleep
            // of _connectionDelay seconds. With the defaults, it waits about 50 seconds before
            // giving up.
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new EFaxDataSetTableAdapters.EFaxBlacklistTableAdapter();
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
                    _log.Error(string.Format("Blacklist connection attempt {0} failed: {1}", i + 1, e.Message));

                    Close();
                    Thread.Sleep(_connectionDelay * 1000);
                }
            }

            // True only when an adapter exists and its connection is open.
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
        /// A number counts as listed when the count for the number and type is above zero. A failed
        /// connection or query also yields false, so callers can't tell an unreachable database
        /// from a number that isn't listed.
        /// </summary>
        public bool IsBlacklisted(string number, int type)
        {
            if (!Connect())
                return false;

            bool blacklisted = false;
            try
            {
                int count = (int)_adapter.GetBlacklistNumber(number, type);
                if (count > 0)
                    blacklisted = true;
            }
            catch
            { }

            return blacklisted;
        }

        public int GetFaxResult(string number)
        {
            if (!Connect())
                return 0;

            try
            {
                // A null result means no stored result for the number and becomes 0, the same
                // value returned when the connection or query fails.
                int? faxResult = (int?)_adapter.sp_Blacklist_GetResult(number);
                if (faxResult.HasValue)
                    return (int)faxResult;
            }
            catch
            { }

            return 0;
        }

        /// <summary>
        /// True means the stored procedure ran without an exception; whether a row was changed
        /// isn't checked.
        /// </summary>
        public bool UpdateNumber(string number, int faxResult)
        {
            if (!Connect())
                return false;

            try
            {
                _adapter.sp_Blacklist_Update(number, faxResult);
                return true;
            }
            catch
            { }
            return false;
        }
    }
}
