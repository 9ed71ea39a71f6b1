using System;
using System.Data;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    /// <summary>
    /// Files received faxes in the inbox. Connection handling as in the other factories.
    /// </summary>
    public class InboxFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(InboxFactory));

        private EFaxDataSetTableAdapters.EFaxInboxTableAdapter _adapter;

        private string _connectionString;
        private int _connectionRetries;
        private int _connectionDelay;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public InboxFactory()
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

        private bool Connect()
        {
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new EFaxDataSetTableAdapters.EFaxInboxTableAdapter();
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
                    _log.Error(string.Format("Inbox connection attempt {0} failed: {1}", i + 1, e.Message));

                    Close();
                    Thread.Sleep(_connectionDelay * 1000);
                }
            }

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
                _adapter = null;
            }
        }

        /// <summary>
        /// Adds a received fax for its owner (0 for none); throws when the insert fails, so the
        /// caller keeps the received file.
        /// </summary>
        public void Insert(Guid jobId, int owner, DateTime receivedOn, int servicedBy, int pagesReceived, int connectTime, int connectSpeed, string remoteId, string calledNumber, string callingNumber, byte[] faxImage, int faxResult, DateTime? downloadedOn, string referredId)
        {
            if (!Connect())
                throw new InvalidOperationException("inbox database not available");

            _adapter.Insert(jobId, owner, receivedOn, servicedBy, pagesReceived, connectTime, connectSpeed, remoteId, calledNumber, callingNumber, faxImage, faxResult, downloadedOn, referredId);
        }
    }
}
