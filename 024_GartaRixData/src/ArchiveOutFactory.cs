/*
 * Moves a finished outbound fax into an archive table by combining the outbox row with the final
 * results of sending it. Insert calls Connect first, which lazily builds one table adapter, opens
 * its connection with retries and keeps it until Close or Dispose. A connection failure or any
 * exception gives false.
 */
using System;
using System.Data;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    public class ArchiveOutFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ArchiveOutFactory));

        private EFaxDataSetTableAdapters.EFaxArchiveOutTableAdapter _adapter;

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

        public ArchiveOutFactory()
        {
            _adapter = null;

            _connectionRetries = 5;
            _connectionDelay = 10;

            // Applied only when Connect creates the adapter, so a new ConnectionString takes
            // effect only after Close.
            _connectionString = Properties.Settings.Default.GartaRixConnectionString;
        }

        public void Dispose()
        {
            Close();
        }

        private void OnStateChange(object sender, StateChangeEventArgs e)
        {
            _log.Info("Connection: [ArchiveOut] state-change: " + _adapter.Connection.State);
        }

        public bool Connect()
        {
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new EFaxDataSetTableAdapters.EFaxArchiveOutTableAdapter();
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
                    _log.Error(string.Format("ArchiveOut connection attempt {0} failed: {1}", i + 1, e.Message));

                    Close();
                    // Runs after each failure, the last included. The defaults of 5 tries and 10
                    // seconds add up to about 50 seconds of waiting when the database stays down.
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
        /// The archive time is the current UTC time at insert, not a value read from the row. Local
        /// id, caller id and tag are checked for DBNull first and sent as null, because reading a
        /// null column through a typed row property throws. Other row fields are read directly, so
        /// a null in one of them throws and ends in false.
        /// </summary>
        public bool Insert(EFaxDataSet.EFaxOutboxRow item, int faxResult, int extendedResult, int connectSpeed, string remoteId, int totalPages, int totalConnectTime, int connectorId)
        {
            if (!Connect())
                return false;

            try
            {
                _adapter.Insert(item.JobId, item.Owner, DateTime.UtcNow, item.DialNumber, item.DialAttempts, item.FaxImage, totalPages, totalConnectTime, connectSpeed, item.IsLocalIdNull() ? null : item.LocalId, item.IsCallerIdNull() ? null : item.CallerId, remoteId, item.IsTagNull() ? null : item.Tag, faxResult, connectorId, item.Priority, item.ScheduledOn, extendedResult);

                // True means the insert ran without an exception; the affected-row count isn't
                // checked.
                return true;
            }
            catch
            { }
            return false;
        }
    }
}
