using System;

namespace GartaRix.Data
{
    /// <summary>
    /// The outbox as one connector works it: counts and claims pending jobs, reads them, and
    /// releases or deletes them when they end. Connection handling as in the other factories.
    /// </summary>
    public class OutboxFactory : TableAdapterFactory<EFaxDataSetTableAdapters.EFaxOutboxTableAdapter>
    {
        private int _connectorId;

        public OutboxFactory(int connectorId)
            : base("Outbox")
        {
            _connectorId = connectorId;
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
