/*
 * Looks up a single routing number for an account over a lazily opened, retried database
 * connection. Connect creates a table adapter on first use and keeps it in _adapter until Close or
 * Dispose releases it. GetRoute calls Connect itself, so callers need not. The constructor reads
 * connection settings from application settings, and they can be overridden before the first
 * connect.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    public class AccountRoutesFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AccountRoutesFactory));

        /// <summary>
        /// Null until Connect creates it and again after Close; a non-null value holds the
        /// connection that every query uses.
        /// </summary>
        private EFaxDataSetTableAdapters.EFaxAccountRoutesTableAdapter _adapter;

        /// <summary>
        /// Applied only when Connect builds a new adapter, so a change made after connecting takes
        /// effect only after Close.
        /// </summary>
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

        public AccountRoutesFactory()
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
            _log.Info("Connection: [AccountRoutes] state-change: " + _adapter.Connection.State);
        }

        public bool Connect()
        {
            // The sleep follows each failure, the last one included, so with the defaults of 5
            // tries and 10 seconds a database that stays down blocks the caller for about 50
            // seconds. A count of zero or less skips the loop entirely.
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new EFaxDataSetTableAdapters.EFaxAccountRoutesTableAdapter();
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
                    _log.Error(string.Format("AccountRoutes connection attempt {0} failed: {1}", i + 1, e.Message));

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

        public int GetRoute(int accountId)
        {
            if (!Connect())
                return 0;

            int route = 0;
            try
            {
                // A missing result makes the cast throw. The exception is swallowed, so 0 stands
                // for both "not found" and any failure.
                route = (int)_adapter.GetQueueByAccount(accountId);
            }
            catch
            { }
            return route;
        }
    }
}
