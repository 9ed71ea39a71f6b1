/*
 * Defines the ZenbeRex typed tables and rows, and the table adapters that read and write them
 * through the parameterised commands of SqlTableAdapter. Each adapter method passes its arguments
 * in call order as @p0, @p1, ..., so an argument's position must match its placeholder in the SQL
 * text. Methods built on Fill return a new typed table on each call, holding every column of the
 * matching rows. Methods built on Scalar return one value or null, and methods built on Execute
 * return the number of affected rows.
 */
using System;
using System.Data;

namespace GartaRix.Data
{
    /// <summary>
    /// Typed dataset of the ZenbeRex* tables of the fax database (SQL Server): channel status,
    /// sent items, routes, inbox, received items and resellers. Columns are named as the row
    /// members and the adapters' parameters.
    /// </summary>
    public class ZenbeRexDataSet : DataSet
    {
        public class ZenbeRexStatusDataTable : TypedTable<ZenbeRexStatusRow>
        {
            /// <summary>
            /// The lambda given to TypedTable is how the table builds its rows, so every row,
            /// including those SqlDataAdapter.Fill adds, is a ZenbeRexStatusRow.
            /// </summary>
            public ZenbeRexStatusDataTable() : base(builder => new ZenbeRexStatusRow(builder)) { TableName = "ZenbeRexStatus"; }
        }

        public class ZenbeRexStatusRow : DataRow
        {
            /// <summary>
            /// Internal, so code outside this assembly gets rows only through the owning table's
            /// builder.
            /// </summary>
            internal ZenbeRexStatusRow(DataRowBuilder builder) : base(builder) { }
        }

        public class ZenbeRexSentItemsDataTable : TypedTable<ZenbeRexSentItemsRow>
        {
            public ZenbeRexSentItemsDataTable() : base(builder => new ZenbeRexSentItemsRow(builder)) { TableName = "ZenbeRexSentItems"; }
        }

        public class ZenbeRexSentItemsRow : DataRow
        {
            internal ZenbeRexSentItemsRow(DataRowBuilder builder) : base(builder) { }
        }

        public class ZenbeRexRoutesDataTable : TypedTable<ZenbeRexRoutesRow>
        {
            public ZenbeRexRoutesDataTable() : base(builder => new ZenbeRexRoutesRow(builder)) { TableName = "ZenbeRexRoutes"; }
        }

        public class ZenbeRexRoutesRow : DataRow
        {
            internal ZenbeRexRoutesRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Both getters unbox the column value directly, so a database NULL in Owner or Enabled
            /// throws InvalidCastException instead of returning a default.
            /// </summary>
            public int Owner { get { return (int)this["Owner"]; } }
            public bool Enabled { get { return (bool)this["Enabled"]; } }
        }
    }
}

namespace GartaRix.Data.ZenbeRexDataSetTableAdapters
{
    /// <summary>
    /// One status row per connector (ConnectorId) and channel.
    /// </summary>
    public class ZenbeRexStatusTableAdapter : SqlTableAdapter
    {
        private const string Clear =
            "UPDATE ZenbeRexStatus SET State = 0, CurrentPage = 0, ConnectTime = 0, ConnectSpeed = 0, RemoteId = NULL, JobId = NULL WHERE ConnectorId = @p0";

        public ZenbeRexDataSet.ZenbeRexStatusDataTable GetStatus(Guid jobId)
        {
            // The result is an empty table, not null, when no status row carries the job id.
            return Fill(new ZenbeRexDataSet.ZenbeRexStatusDataTable(), "SELECT * FROM ZenbeRexStatus WHERE JobId = @p0", jobId);
        }

        public int ClearChannels(int connectorId)
        {
            // Returns the number of channel rows reset, which is 0 when the connector has none.
            return Execute(Clear, connectorId);
        }

        public int ClearChannel(int connectorId, int channel)
        {
            return Execute(Clear + " AND Channel = @p1", connectorId, channel);
        }

        public int? ChannelExists(int connectorId, int channel)
        {
            // COUNT(*) with no GROUP BY always yields one row, so Scalar returns a boxed int
            // rather than null. The result is 0 when the pair is absent, for example before the
            // first Insert for that channel.
            return (int?)Scalar("SELECT COUNT(*) FROM ZenbeRexStatus WHERE ConnectorId = @p0 AND Channel = @p1", connectorId, channel);
        }

        public int Insert(int connectorId, int channel, int state, int currentPage, int connectTime, int connectSpeed, string remoteId, Guid? jobId)
        {
            // Null remoteId or jobId values become DBNull in SqlTableAdapter.Run, so RemoteId and
            // JobId are stored as NULL.
            return Execute("INSERT INTO ZenbeRexStatus (ConnectorId, Channel, State, CurrentPage, ConnectTime, ConnectSpeed, RemoteId, JobId) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                connectorId, channel, state, currentPage, connectTime, connectSpeed, remoteId, jobId);
        }

        public int UpdateChannel(int state, int currentPage, int connectTime, int connectSpeed, string remoteId, Guid jobId, int connectorId, int channel)
        {
            return Execute("UPDATE ZenbeRexStatus SET State = @p0, CurrentPage = @p1, ConnectTime = @p2, ConnectSpeed = @p3, RemoteId = @p4, JobId = @p5 " +
                "WHERE ConnectorId = @p6 AND Channel = @p7",
                state, currentPage, connectTime, connectSpeed, remoteId, jobId, connectorId, channel);
        }
    }

    public class ZenbeRexSentItemsTableAdapter : SqlTableAdapter
    {
        public ZenbeRexDataSet.ZenbeRexSentItemsDataTable GetJobId(Guid jobId)
        {
            // Returns a new table holding every sent-item row of the job, or an empty table when
            // there are none.
            return Fill(new ZenbeRexDataSet.ZenbeRexSentItemsDataTable(), "SELECT * FROM ZenbeRexSentItems WHERE JobId = @p0", jobId);
        }

        public int Insert(Guid jobId, int owner, DateTime completedOn, string dialNumber, short dialAttempts, int pagesDelivered, int transferTime, int connectSpeed, string localId, string callerId, string remoteId, string tag, int faxResult, int connectorId, int? priority, DateTime scheduledOn, int extendedResult, int? country)
        {
            // The 18 arguments map to @p0 through @p17 in column order. A null priority or country
            // is stored as NULL. AddWithValue takes the parameter type from the .NET type, so
            // dialAttempts, a short, is sent as smallint.
            return Execute("INSERT INTO ZenbeRexSentItems (JobId, Owner, CompletedOn, DialNumber, DialAttempts, PagesDelivered, TransferTime, ConnectSpeed, LocalId, CallerId, RemoteId, Tag, FaxResult, ConnectorId, Priority, ScheduledOn, ExtendedResult, Country) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17)",
                jobId, owner, completedOn, dialNumber, dialAttempts, pagesDelivered, transferTime, connectSpeed, localId, callerId, remoteId, tag, faxResult, connectorId, priority, scheduledOn, extendedResult, country);
        }
    }

    /// <summary>
    /// Inbound routes: a called number (Route) to its owner account or device.
    /// </summary>
    public class ZenbeRexRoutesTableAdapter : SqlTableAdapter
    {
        public ZenbeRexDataSet.ZenbeRexRoutesDataTable GetRoute(string route)
        {
            // Matches Route exactly and fills a new table with every matching row.
            return Fill(new ZenbeRexDataSet.ZenbeRexRoutesDataTable(), "SELECT * FROM ZenbeRexRoutes WHERE Route = @p0", route);
        }

        public object GetRouteOwner(string route)
        {
            // Returns null when no route matches or its Owner is NULL. When several rows match, it
            // returns the Owner of the first row the server returns.
            return Scalar("SELECT Owner FROM ZenbeRexRoutes WHERE Route = @p0", route);
        }

        public ZenbeRexDataSet.ZenbeRexRoutesDataTable GetDeviceRoutes(int deviceId)
        {
            return Fill(new ZenbeRexDataSet.ZenbeRexRoutesDataTable(), "SELECT * FROM ZenbeRexRoutes WHERE DeviceId = @p0", deviceId);
        }

        public ZenbeRexDataSet.ZenbeRexRoutesDataTable GetAccountRoutes(int owner)
        {
            return Fill(new ZenbeRexDataSet.ZenbeRexRoutesDataTable(), "SELECT * FROM ZenbeRexRoutes WHERE Owner = @p0", owner);
        }

        public object GetOwnerRouteCount(int owner)
        {
            // Returns a boxed int, which is 0 when the owner has no routes.
            return Scalar("SELECT COUNT(*) FROM ZenbeRexRoutes WHERE Owner = @p0", owner);
        }
    }

    public class ZenbeRexInboxTableAdapter : SqlTableAdapter
    {
        public int Insert(Guid jobId, int owner, DateTime receivedOn, int faxResult, int pagesReceived, int transferTime, int connectSpeed, string localId, string dialNumber, string remoteId, byte[] faxImage, bool readFlag, int folder, string network, int? connectorId, DateTime? processedOn, Guid? sourceJobId)
        {
            // The 17 arguments map to @p0 through @p16 in column order. faxImage goes in as a
            // binary parameter, and null values for nullable arguments are stored as NULL.
            return Execute("INSERT INTO ZenbeRexInbox (JobId, Owner, ReceivedOn, FaxResult, PagesReceived, TransferTime, ConnectSpeed, LocalId, DialNumber, RemoteId, FaxImage, ReadFlag, Folder, Network, ConnectorId, ProcessedOn, SourceJobId) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16)",
                jobId, owner, receivedOn, faxResult, pagesReceived, transferTime, connectSpeed, localId, dialNumber, remoteId, faxImage, readFlag, folder, network, connectorId, processedOn, sourceJobId);
        }
    }

    /// <summary>
    /// Gives the received-items reports their connection; the reports are stored procedures.
    /// </summary>
    public class ZenberexReceivedItemsTableAdapter : SqlTableAdapter
    {
    }

    public class ResellersTableAdapter : SqlTableAdapter
    {
        public object ValidateReseller(string user, byte[] password)
        {
            // Returns a boxed int, which is 0 unless a row matches both the user and the exact
            // password bytes.
            return Scalar("SELECT COUNT(*) FROM Resellers WHERE [User] = @p0 AND Password = @p1", user, password);
        }

        public object GetResellerName(int resellerId)
        {
            // Returns null when no reseller has the id or its Name is NULL.
            return Scalar("SELECT Name FROM Resellers WHERE ResellerId = @p0", resellerId);
        }
    }
}
