using System;
using System.Data;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    /// <summary>
    /// The outbox as one connector works it: counts and claims pending jobs, reads them, and
    /// releases or deletes them when they end. Connection handling as in the other factories.
    /// </summary>
    public class OutboxFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(OutboxFactory));

        private EFaxDataSetTableAdapters.EFaxOutboxTableAdapter _adapter;

        private int _connectorId;
        private string _connectionString;
        private int _connectionRetries;
        private int _connectionDelay;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public OutboxFactory(int connectorId)
        {
            _adapter = null;
            _connectorId = connectorId;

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
                        _adapter = new EFaxDataSetTableAdapters.EFaxOutboxTableAdapter();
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
                    _log.Error(string.Format("Outbox connection attempt {0} failed: {1}", i + 1, e.Message));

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
        /// Jobs not in use whose time has come; 0 also when the database cannot be reached.
        /// </summary>
        public int GetPendingItemCount()
        {
            if (!Connect())
                return 0;

            try
            {
                return _adapter.GetPendingItemCount();
            }
            catch (Exception e)
            {
                _log.Error("pending items: " + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Claims the next job of any queue for this connector; null when there is none.
        /// </summary>
        public Guid? GetNextItem()
        {
            if (!Connect())
                return null;

            try
            {
                return _adapter.GetNextItem(_connectorId);
            }
            catch (Exception e)
            {
                _log.Error("next item: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Claims the next job of the queue for this connector; null when there is none.
        /// </summary>
        public Guid? GetNextQueueItem(int queueId)
        {
            if (!Connect())
                return null;

            try
            {
                return _adapter.GetNextQueueItem(_connectorId, queueId);
            }
            catch (Exception e)
            {
                _log.Error("next queue item: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// The job with its image; null when not found.
        /// </summary>
        public EFaxDataSet.EFaxOutboxRow GetItem(Guid jobId)
        {
            if (!Connect())
                return null;

            try
            {
                using (EFaxDataSet.EFaxOutboxDataTable dt = _adapter.GetDataByJobId(jobId))
                {
                    if (dt.Count > 0)
                    {
                        return dt[0];
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("get item: " + e.Message);
            }
            return null;
        }

        public EFaxDataSet.EFaxOutboxRow GetItemInfo(Guid jobId)
        {
            return GetItem(jobId);
        }

        /// <summary>
        /// Releases a job for another dial attempt.
        /// </summary>
        public bool ReQueueItem(Guid jobId)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.ReQueueItem(jobId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("requeue item: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Releases a job to resume after the pages delivered in this attempt.
        /// </summary>
        public bool ReQueueItem(Guid jobId, int pagesDelivered, int connectTime)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.ReQueueItem(jobId, pagesDelivered, connectTime) != 0;
            }
            catch (Exception e)
            {
                _log.Error("requeue item: " + e.Message);
            }
            return false;
        }

        public bool DeleteItem(Guid jobId)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.DeleteItem(jobId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("delete item: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Releases every job this connector holds.
        /// </summary>
        public bool ClearPendingItems()
        {
            if (!Connect())
                return false;

            try
            {
                _adapter.ClearPendingItems(_connectorId);
                return true;
            }
            catch (Exception e)
            {
                _log.Error("clear pending items: " + e.Message);
            }
            return false;
        }
    }
}
