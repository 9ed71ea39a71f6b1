using System;

namespace GartaRix.Data
{
    /// <summary>
    /// Files received faxes in the inbox. Connection handling as in the other factories.
    /// </summary>
    public class InboxFactory : TableAdapterFactory<EFaxDataSetTableAdapters.EFaxInboxTableAdapter>
    {
        public InboxFactory()
            : base("Inbox")
        {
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
