/*
 * Subclasses call Connect before each use of _adapter. The first call builds the adapter, a later
 * call reopens its connection when it is not open, and the result tells whether the connection
 * ended up open. A failed attempt disposes the adapter through Close, so the next attempt starts
 * from a new TAdapter. Dispose releases the same adapter through Close.
 */
using System;
using System.Data;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    /// <summary>
    /// Connection handling of the Outbox, Inbox, Graylist and Connector factories, as the other
    /// factories each write it: the adapter is made and opened on first use (5 attempts, 10 seconds
    /// apart, each failure logged under the factory's name) and closed on Dispose.
    /// </summary>
    public abstract class TableAdapterFactory<TAdapter> : IDisposable where TAdapter : SqlTableAdapter, new()
    {
        private const int ConnectionRetries = 5;
        private const int ConnectionDelay = 10;

        protected readonly ILog _log;
        protected TAdapter _adapter;

        private readonly string _name;
        private string _connectionString;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        protected TableAdapterFactory(string name)
        {
            _log = LogManager.GetLogger(GetType());
            _name = name;
            // Read once from the settings here. Set ConnectionString before the first Connect,
            // since a live adapter keeps the string it was opened with.
            _connectionString = Properties.Settings.Default.GartaRixConnectionString;
        }

        public void Dispose()
        {
            Close();
        }

        protected bool Connect()
        {
            for (int i = 0; i < ConnectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new TAdapter();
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
                    // i + 1 numbers the attempts from 1, so a factory that never connects logs
                    // attempts 1 to 5. With a 10-second pause after each failure, that is 50
                    // seconds of waiting.
                    _log.Error(string.Format("{0} connection attempt {1} failed: {2}", _name, i + 1, e.Message));

                    Close();
                    Thread.Sleep(ConnectionDelay * 1000);
                }
            }

            // Checked again because all five attempts may fail and leave _adapter null.
            return _adapter != null && _adapter.Connection.State == ConnectionState.Open;
        }

        private void Close()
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
                // Reset even when disposing threw, so the next Connect builds a new adapter.
                _adapter = null;
            }
        }
    }
}
