/*
 * Gives typed row access and SQL Server commands for the EFax* tables. Each table class pairs a
 * table name with a factory for its row class, so a table filled by an adapter yields rows whose
 * properties cast each column by name. The outbox adapter carries the job cycle: a connector
 * claims one due job at a time, then deletes it or releases it for another try. The connectors
 * adapter keeps per-connector state and counters. The other adapters run single lookups, archive
 * and inbox inserts, list checks and queue-route searches, with values bound as @p0, @p1 and so on
 * in argument order.
 */
using System;
using System.Data;

namespace GartaRix.Data
{
    /// <summary>
    /// Typed dataset of the EFax* tables of the fax database (SQL Server), with the rows the
    /// factories and the fax connector read. Columns are named as the row members.
    /// </summary>
    public class EFaxDataSet : DataSet
    {
        /// <summary>
        /// Sets the table name and hands the base a factory, so every row the table builds is an
        /// EFaxOutboxRow rather than a plain DataRow.
        /// </summary>
        public class EFaxOutboxDataTable : TypedTable<EFaxOutboxRow>
        {
            public EFaxOutboxDataTable() : base(builder => new EFaxOutboxRow(builder)) { TableName = "EFaxOutbox"; }
        }

        /// <summary>
        /// Getters cast the column value straight to the property type, so reading a column that
        /// holds DBNull through a non-nullable getter throws; Priority, Country and TimeZone test
        /// IsNull first and give null instead.
        /// </summary>
        public class EFaxOutboxRow : DataRow
        {
            internal EFaxOutboxRow(DataRowBuilder builder) : base(builder) { }

            public Guid JobId { get { return (Guid)this["JobId"]; } }
            public int Owner { get { return (int)this["Owner"]; } }
            public bool InUse { get { return (bool)this["InUse"]; } }
            public int ServicedBy { get { return (int)this["ServicedBy"]; } }
            public string DialNumber { get { return (string)this["DialNumber"]; } }
            /// <summary>
            /// Setting this changes the DataRow only; in the database the attempt count grows
            /// through ReQueueItem(Guid).
            /// </summary>
            public short DialAttempts { get { return (short)this["DialAttempts"]; } set { this["DialAttempts"] = value; } }
            public int TotalPages { get { return (int)this["TotalPages"]; } }
            public int StartPage { get { return (int)this["StartPage"]; } }
            public int ConnectTime { get { return (int)this["ConnectTime"]; } }
            public string LocalId { get { return (string)this["LocalId"]; } }
            public string CallerId { get { return (string)this["CallerId"]; } }
            public string Tag { get { return (string)this["Tag"]; } }
            public int Features { get { return (int)this["Features"]; } }
            public int? Priority { get { return IsNull("Priority") ? (int?)null : (int)this["Priority"]; } }
            public int? Country { get { return IsNull("Country") ? (int?)null : (int)this["Country"]; } }
            /// <summary>
            /// Hours from UTC of the sender, null when not known.
            /// </summary>
            public int? TimeZone { get { return IsNull("TimeZone") ? (int?)null : (int)this["TimeZone"]; } }
            public DateTime ScheduledOn { get { return (DateTime)this["ScheduledOn"]; } }
            public byte[] FaxImage { get { return (byte[])this["FaxImage"]; } set { this["FaxImage"] = value; } }

            /// <summary>
            /// The LocalId, CallerId and Tag getters cast without a null check, so test with these
            /// before reading a column that may be null.
            /// </summary>
            public bool IsLocalIdNull() { return IsNull("LocalId"); }
            public bool IsCallerIdNull() { return IsNull("CallerId"); }
            public bool IsTagNull() { return IsNull("Tag"); }
        }

        public class EFaxConnectorsDataTable : TypedTable<EFaxConnectorsRow>
        {
            public EFaxConnectorsDataTable() : base(builder => new EFaxConnectorsRow(builder)) { TableName = "EFaxConnectors"; }
        }

        /// <summary>
        /// Queues and Description return null for a database null, but Country casts directly, so
        /// test IsCountryNull before reading it.
        /// </summary>
        public class EFaxConnectorsRow : DataRow
        {
            internal EFaxConnectorsRow(DataRowBuilder builder) : base(builder) { }

            public bool Enabled { get { return (bool)this["Enabled"]; } }
            public bool SendEnable { get { return (bool)this["SendEnable"]; } }
            public bool ReceiveEnable { get { return (bool)this["ReceiveEnable"]; } }
            public int Country { get { return (int)this["Country"]; } }
            public string Queues { get { return IsNull("Queues") ? null : (string)this["Queues"]; } }
            public string Description { get { return IsNull("Description") ? null : (string)this["Description"]; } }

            public bool IsCountryNull() { return IsNull("Country"); }
        }

        public class EFaxAccountsDataTable : TypedTable<EFaxAccountsRow>
        {
            public EFaxAccountsDataTable() : base(builder => new EFaxAccountsRow(builder)) { TableName = "EFaxAccounts"; }
        }

        /// <summary>
        /// Has no typed members; its columns are read through the row indexer.
        /// </summary>
        public class EFaxAccountsRow : DataRow
        {
            internal EFaxAccountsRow(DataRowBuilder builder) : base(builder) { }
        }

        public class EFaxQueueRoutesDataTable : TypedTable<EFaxQueueRoutesRow>
        {
            public EFaxQueueRoutesDataTable() : base(builder => new EFaxQueueRoutesRow(builder)) { TableName = "EFaxQueueRoutes"; }
        }

        public class EFaxQueueRoutesRow : DataRow
        {
            internal EFaxQueueRoutesRow(DataRowBuilder builder) : base(builder) { }

            public int QueueId { get { return (int)this["QueueId"]; } }
            public string ISO2 { get { return (string)this["ISO2"]; } }
        }

        /// <summary>
        /// Uses the same direct casts as the outbox row, so each getter throws on a null column.
        /// </summary>
        public class EFaxInboxRow : DataRow
        {
            internal EFaxInboxRow(DataRowBuilder builder) : base(builder) { }

            public Guid JobId { get { return (Guid)this["JobId"]; } }
            public DateTime ReceivedOn { get { return (DateTime)this["ReceivedOn"]; } }
            public int ServicedBy { get { return (int)this["ServicedBy"]; } }
            public int PagesReceived { get { return (int)this["PagesReceived"]; } }
            public int ConnectTime { get { return (int)this["ConnectTime"]; } }
            public int ConnectSpeed { get { return (int)this["ConnectSpeed"]; } }
            public string RemoteId { get { return (string)this["RemoteId"]; } }
            public string CalledNumber { get { return (string)this["CalledNumber"]; } }
            public string CallingNumber { get { return (string)this["CallingNumber"]; } }
            public byte[] FaxImage { get { return (byte[])this["FaxImage"]; } }
            public int FaxResult { get { return (int)this["FaxResult"]; } }
        }
    }
}

namespace GartaRix.Data.EFaxDataSetTableAdapters
{
    /// <summary>
    /// Outbox jobs: a connector claims the next job (InUse, ServicedBy, ServicedOn), sends it and
    /// deletes it, or releases it to be sent again.
    /// </summary>
    public class EFaxOutboxTableAdapter : SqlTableAdapter
    {
        /// <summary>
        /// Claims one job in a single statement. UPDLOCK keeps the chosen row locked for the
        /// update, and READPAST skips rows another transaction holds, so two connectors running
        /// this at once take different jobs. Priority DESC puts higher numbers first and null
        /// priorities last; ties go to the earliest ScheduledOn. {0} is an extra filter slot, and
        /// OUTPUT inserted.JobId returns the claimed id. Example: a due job with priority 5 at
        /// 10:05 is taken before one with priority 1 at 09:00.
        /// </summary>
        private const string Claim =
            "WITH next AS (SELECT TOP (1) * FROM EFaxOutbox WITH (UPDLOCK, READPAST) " +
            "WHERE InUse = 0 AND ScheduledOn <= GETUTCDATE(){0} ORDER BY Priority DESC, ScheduledOn) " +
            "UPDATE next SET InUse = 1, ServicedBy = @p0, ServicedOn = GETUTCDATE() OUTPUT inserted.JobId";

        /// <summary>
        /// Counts the jobs the claim could take now, free and due, across every queue.
        /// </summary>
        public int GetPendingItemCount()
        {
            return (int)Scalar("SELECT COUNT(*) FROM EFaxOutbox WHERE InUse = 0 AND ScheduledOn <= GETUTCDATE()");
        }

        /// <summary>
        /// Fills the filter slot with nothing, so a job of any queue can be claimed for this
        /// connector.
        /// </summary>
        public Guid? GetNextItem(int connectorId)
        {
            return (Guid?)Scalar(string.Format(Claim, string.Empty), connectorId);
        }

        public Guid? GetNextQueueItem(int connectorId, int queueId)
        {
            return (Guid?)Scalar(string.Format(Claim, " AND QueueId = @p1"), connectorId, queueId);
        }

        public EFaxDataSet.EFaxOutboxDataTable GetDataByJobId(Guid jobId)
        {
            return Fill(new EFaxDataSet.EFaxOutboxDataTable(), "SELECT * FROM EFaxOutbox WHERE JobId = @p0", jobId);
        }

        /// <summary>
        /// Releases a job for another dial attempt.
        /// </summary>
        public int ReQueueItem(Guid jobId)
        {
            // Only InUse and the attempt count change. ServicedBy and ServicedOn keep the last
            // connector's values, and ScheduledOn stays as it was, so a job that was due is due
            // again at once.
            return Execute("UPDATE EFaxOutbox SET InUse = 0, DialAttempts = DialAttempts + 1 WHERE JobId = @p0", jobId);
        }

        /// <summary>
        /// Releases a job to resume after the pages delivered, adding them and the connect time to
        /// those of earlier attempts.
        /// </summary>
        public int ReQueueItem(Guid jobId, int pagesDelivered, int connectTime)
        {
            // Counts no dial attempt. For example, with StartPage 0, one try that delivers 3 pages
            // with connect time 40 and then another that delivers 2 with 25 leave StartPage at 5
            // and ConnectTime 65 above its start.
            return Execute("UPDATE EFaxOutbox SET InUse = 0, StartPage = StartPage + @p1, ConnectTime = ConnectTime + @p2 WHERE JobId = @p0",
                jobId, pagesDelivered, connectTime);
        }

        public int DeleteItem(Guid jobId)
        {
            return Execute("DELETE FROM EFaxOutbox WHERE JobId = @p0", jobId);
        }

        /// <summary>
        /// Frees every job still marked InUse by this connector, without counting an attempt, so
        /// any connector can claim those jobs again.
        /// </summary>
        public int ClearPendingItems(int connectorId)
        {
            return Execute("UPDATE EFaxOutbox SET InUse = 0 WHERE InUse = 1 AND ServicedBy = @p0", connectorId);
        }
    }

    /// <summary>
    /// The connectors (fax servers) and the state each reports of itself.
    /// </summary>
    public class EFaxConnectorsTableAdapter : SqlTableAdapter
    {
        public EFaxDataSet.EFaxConnectorsDataTable GetDataByConnectorId(int connectorId)
        {
            return Fill(new EFaxDataSet.EFaxConnectorsDataTable(), "SELECT * FROM EFaxConnectors WHERE ConnectorId = @p0", connectorId);
        }

        public int SetVersion(string version, int connectorId)
        {
            return Execute("UPDATE EFaxConnectors SET Version = @p0 WHERE ConnectorId = @p1", version, connectorId);
        }

        /// <summary>
        /// Zeroes the four counters that AddSendEvent and AddReceiveEvent increase.
        /// </summary>
        public int ClearCounters(int connectorId)
        {
            return Execute("UPDATE EFaxConnectors SET FaxesSent = 0, PagesSent = 0, FaxesReceived = 0, PagesReceived = 0 WHERE ConnectorId = @p0", connectorId);
        }

        public int SetServiceState(int state, int connectorId)
        {
            return Execute("UPDATE EFaxConnectors SET ServiceState = @p0 WHERE ConnectorId = @p1", state, connectorId);
        }

        public int SetServiceStartTime(DateTime startedOn, int connectorId)
        {
            return Execute("UPDATE EFaxConnectors SET StartedOn = @p0 WHERE ConnectorId = @p1", startedOn, connectorId);
        }

        public int SetServiceControl(int control, int connectorId)
        {
            return Execute("UPDATE EFaxConnectors SET ServiceControl = @p0 WHERE ConnectorId = @p1", control, connectorId);
        }

        public int SetActivePorts(int ports, int connectorId)
        {
            return Execute("UPDATE EFaxConnectors SET ActivePorts = @p0 WHERE ConnectorId = @p1", ports, connectorId);
        }

        public int AddSendEvent(int pages, int connectorId)
        {
            // The counters grow inside the UPDATE itself rather than being read and written back,
            // so events that several connections record at once all add up.
            return Execute("UPDATE EFaxConnectors SET FaxesSent = FaxesSent + 1, PagesSent = PagesSent + @p0 WHERE ConnectorId = @p1", pages, connectorId);
        }

        public int AddReceiveEvent(int pages, int connectorId)
        {
            return Execute("UPDATE EFaxConnectors SET FaxesReceived = FaxesReceived + 1, PagesReceived = PagesReceived + @p0 WHERE ConnectorId = @p1", pages, connectorId);
        }

        public int? GetServiceControl(int connectorId)
        {
            return (int?)Scalar("SELECT ServiceControl FROM EFaxConnectors WHERE ConnectorId = @p0", connectorId);
        }

        public string GetQueues(int connectorId)
        {
            return (string)Scalar("SELECT Queues FROM EFaxConnectors WHERE ConnectorId = @p0", connectorId);
        }
    }

    public class EFaxQueuesTableAdapter : SqlTableAdapter
    {
        public int? GetDefaultQueue()
        {
            // TOP (1) without ORDER BY: when several queues are flagged IsDefault = 1, the query
            // does not fix which of them comes back.
            return (int?)Scalar("SELECT TOP (1) QueueId FROM EFaxQueues WHERE IsDefault = 1");
        }
    }

    /// <summary>
    /// Most lookups return the raw scalar as object, and callers convert it.
    /// </summary>
    public class EFaxAccountsTableAdapter : SqlTableAdapter
    {
        public EFaxDataSet.EFaxAccountsDataTable GetDataByAccount(string account)
        {
            return Fill(new EFaxDataSet.EFaxAccountsDataTable(), "SELECT * FROM EFaxAccounts WHERE Account = @p0", account);
        }

        public object ValidateUser(string account, string user, byte[] password)
        {
            // Returns the COUNT of rows matching account, user and password bytes, so any value
            // above zero means the three match.
            return Scalar("SELECT COUNT(*) FROM EFaxAccounts WHERE Account = @p0 AND [User] = @p1 AND Password = @p2", account, user, password);
        }

        public object GetAccountName(int accountId)
        {
            return Scalar("SELECT Name FROM EFaxAccounts WHERE AccountId = @p0", accountId);
        }

        public object sp_Account_GetFaxHeader(int accountId)
        {
            return Scalar("EXEC sp_Account_GetFaxHeader @p0", accountId);
        }

        public int UpdateLastConnected(string account)
        {
            // Stamps ConnectedOn with the database server's UTC clock, not the caller's.
            return Execute("UPDATE EFaxAccounts SET ConnectedOn = GETUTCDATE() WHERE Account = @p0", account);
        }

        public object GetAccountFeatures(int accountId)
        {
            return Scalar("SELECT Features FROM EFaxAccounts WHERE AccountId = @p0", accountId);
        }

        public object GetAccountId(string account)
        {
            return Scalar("SELECT AccountId FROM EFaxAccounts WHERE Account = @p0", account);
        }

        public object GetAllowedIPs(int accountId)
        {
            return Scalar("SELECT AllowedIPs FROM EFaxAccounts WHERE AccountId = @p0", accountId);
        }

        public int SetAccountEnabled(bool enabled, int accountId)
        {
            return Execute("UPDATE EFaxAccounts SET Enabled = @p0 WHERE AccountId = @p1", enabled, accountId);
        }

        public int SetAccountPorts(int ports, int accountId)
        {
            return Execute("UPDATE EFaxAccounts SET Ports = @p0 WHERE AccountId = @p1", ports, accountId);
        }
    }

    public class EFaxAccountRoutesTableAdapter : SqlTableAdapter
    {
        public object GetQueueByAccount(int accountId)
        {
            return Scalar("SELECT QueueId FROM EFaxAccountRoutes WHERE AccountId = @p0", accountId);
        }
    }

    public class EFaxAdminsTableAdapter : SqlTableAdapter
    {
        public object ValidateAdmin(string admin, byte[] password)
        {
            return Scalar("SELECT COUNT(*) FROM EFaxAdmins WHERE Admin = @p0 AND Password = @p1", admin, password);
        }
    }

    public class EFaxArchiveInTableAdapter : SqlTableAdapter
    {
        public int Insert(Guid jobId, int owner, DateTime receivedOn, int servicedBy, int pagesReceived, int connectTime, int connectSpeed, string remoteId, string calledNumber, string callingNumber, byte[] faxImage, bool readFlag, int faxResult)
        {
            return Execute("INSERT INTO EFaxArchiveIn (JobId, Owner, ReceivedOn, ServicedBy, PagesReceived, ConnectTime, ConnectSpeed, RemoteId, CalledNumber, CallingNumber, FaxImage, ReadFlag, FaxResult) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)",
                jobId, owner, receivedOn, servicedBy, pagesReceived, connectTime, connectSpeed, remoteId, calledNumber, callingNumber, faxImage, readFlag, faxResult);
        }
    }

    public class EFaxArchiveOutTableAdapter : SqlTableAdapter
    {
        /// <summary>
        /// Priority is int?, so a job without one is archived with null.
        /// </summary>
        public int Insert(Guid jobId, int owner, DateTime completedOn, string dialNumber, short dialAttempts, byte[] faxImage, int pagesDelivered, int transferTime, int connectSpeed, string localId, string callerId, string remoteId, string tag, int faxResult, int connectorId, int? priority, DateTime scheduledOn, int extendedResult)
        {
            return Execute("INSERT INTO EFaxArchiveOut (JobId, Owner, CompletedOn, DialNumber, DialAttempts, FaxImage, PagesDelivered, TransferTime, ConnectSpeed, LocalId, CallerId, RemoteId, Tag, FaxResult, ConnectorId, Priority, ScheduledOn, ExtendedResult) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17)",
                jobId, owner, completedOn, dialNumber, dialAttempts, faxImage, pagesDelivered, transferTime, connectSpeed, localId, callerId, remoteId, tag, faxResult, connectorId, priority, scheduledOn, extendedResult);
        }
    }

    public class EFaxInboxTableAdapter : SqlTableAdapter
    {
        /// <summary>
        /// DownloadedOn is DateTime? and may be passed as null.
        /// </summary>
        public int Insert(Guid jobId, int owner, DateTime receivedOn, int servicedBy, int pagesReceived, int connectTime, int connectSpeed, string remoteId, string calledNumber, string callingNumber, byte[] faxImage, int faxResult, DateTime? downloadedOn, string referredId)
        {
            return Execute("INSERT INTO EFaxInbox (JobId, Owner, ReceivedOn, ServicedBy, PagesReceived, ConnectTime, ConnectSpeed, RemoteId, CalledNumber, CallingNumber, FaxImage, FaxResult, DownloadedOn, ReferredId) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13)",
                jobId, owner, receivedOn, servicedBy, pagesReceived, connectTime, connectSpeed, remoteId, calledNumber, callingNumber, faxImage, faxResult, downloadedOn, referredId);
        }
    }

    public class EFaxBlacklistTableAdapter : SqlTableAdapter
    {
        /// <summary>
        /// The COUNT is returned as object; any value above zero means the number is listed under
        /// that type.
        /// </summary>
        public object GetBlacklistNumber(string number, int type)
        {
            return Scalar("SELECT COUNT(*) FROM EFaxBlacklist WHERE Number = @p0 AND Type = @p1", number, type);
        }

        public object sp_Blacklist_GetResult(string number)
        {
            return Scalar("EXEC sp_Blacklist_GetResult @p0", number);
        }

        public int sp_Blacklist_Update(string number, int faxResult)
        {
            return Execute("EXEC sp_Blacklist_Update @p0, @p1", number, faxResult);
        }
    }

    public class EFaxGraylistTableAdapter : SqlTableAdapter
    {
        public object GetGraylistNumber(string number)
        {
            // Counts matching rows, so zero means the number is not on the graylist.
            return Scalar("SELECT COUNT(*) FROM EFaxGraylist WHERE Number = @p0", number);
        }
    }

    /// <summary>
    /// Queues by destination country and number prefix; a route without a prefix covers the
    /// whole country and comes after those with one.
    /// </summary>
    public class EFaxQueueRoutesTableAdapter : SqlTableAdapter
    {
        /// <summary>
        /// Matches the prefix by equality, not as a leading substring. SQL Server sorts NULL
        /// lowest, so DESC lists an exact-prefix row before the whole-country row. For country 44
        /// and prefix "20", the '20' row comes first and the NULL row second; a null prefix matches
        /// only the NULL row.
        /// </summary>
        public EFaxDataSet.EFaxQueueRoutesDataTable GetQueueRoute(int country, string prefix)
        {
            return Fill(new EFaxDataSet.EFaxQueueRoutesDataTable(),
                "SELECT * FROM EFaxQueueRoutes WHERE Country = @p0 AND (Prefix = @p1 OR Prefix IS NULL) ORDER BY Prefix DESC", country, prefix);
        }
    }
}
