/*
 * Writes received faxes into an inbound archive table, either from separate values or copied from
 * an inbox row. Each Insert calls Connect first, which lazily builds one table adapter, opens its
 * connection with retries and keeps it until Close or Dispose. Success is reported as true. A
 * connection failure or any exception from the insert gives false without logging.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    public class ArchiveInFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(InboxFactory));

        /// <summary>
        /// Null until Connect builds it and again after Close; both inserts run through it.
        /// </summary>
        private EFaxDataSetTableAdapters.EFaxArchiveInTableAdapter _adapter;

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

        /// <summary>
        /// Defaults to 5 connection attempts 10 seconds apart and the connection string from
        /// application settings. Set the properties before the first Insert, because the string is
        /// applied only when the adapter is created.
        /// </summary>
        public ArchiveInFactory()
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
            _log.Info("Connection: [ArchiveIn] state-change: " + _adapter.Connection.State);
        }

        public bool Connect()
        {
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new EFaxDataSetTableAdapters.EFaxArchiveInTableAdapter();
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
                    _log.Error(string.Format("ArchiveIn connection attempt {0} failed: {1}", i + 1, e.Message));

                    Close();
                    // Sleeps after every failed attempt, including the last, so with the defaults
                    // a database that stays down costs about 50 seconds of waiting.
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

        public bool Insert(Guid jobId, int owner, DateTime receivedOn, int servicedBy, int pagesReceived, int connectTime, int connectSpeed, string remoteId, string calledNumber, string callingNumber, byte[] faxImage, int faxResult)
        {
            if (!Connect())
                return false;

            try
            {
                // The value after the fax image is fixed to false; both overloads send the same
                // value there.
                _adapter.Insert(jobId, owner, receivedOn, servicedBy, pagesReceived, connectTime, connectSpeed, remoteId, calledNumber, callingNumber, faxImage, false, faxResult);
                return true;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Copies every field from the inbox row but takes the owner from the argument, not from
        /// the row. A typed-row property whose column holds DBNull throws on access, which lands in
        /// the catch and gives false.
        /// </summary>
        public bool Insert(int owner, EFaxDataSet.EFaxInboxRow item)
        {
            if (!Connect())
                return false;

            try
            {
                _adapter.Insert(item.JobId, owner, item.ReceivedOn, item.ServicedBy, item.PagesReceived, item.ConnectTime, item.ConnectSpeed, item.RemoteId, item.CalledNumber, item.CallingNumber, item.FaxImage, false, item.FaxResult);
                return true;
            }
            catch
            { }
            return false;
        }
    }
}
