using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using log4net;
using GartaRix.Common;
using GartaRix.Data.ZenbeRexDataSetTableAdapters;

namespace GartaRix.Data
{
	/// <summary>
	/// Wraps the sent-items table adapter, connected lazily with retries like the other factories.
	/// </summary>
	public class SentItemsFactory : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(SentItemsFactory));

		/// <summary>
		/// Database connection adapter.
		/// </summary>
		private ZenbeRexDataSetTableAdapters.ZenbeRexSentItemsTableAdapter _adapter = null;
		/// <summary>
		/// Database connection string.
		/// </summary>
		private string _connectionString = Properties.Settings.Default.GartaRixConnectionString;
        /// <summary>
        /// Connection retries.
        /// </summary>
        private int _connectionRetries = 5;
        /// <summary>
        /// Connection delay.
        /// </summary>
        private int _connectionDelay = 10;

		/// <summary>
		/// Get/Set database connection string..
		/// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

		/// <summary>
		/// Get/Set database connection retries.
		/// </summary>
        public int ConnectionRetries
        {
            get { return _connectionRetries; }
            set { _connectionRetries = value; }
        }

		/// <summary>
		/// Get/Set database connection delay (secs).
		/// </summary>
        public int ConnectionDelay
        {
            get { return _connectionDelay; }
            set { _connectionDelay = value; }
        }

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SentItemsFactory()
		{
			_adapter = null;
			_connectionRetries = 5;
			_connectionDelay = 10;
			_connectionString = Properties.Settings.Default.GartaRixConnectionString;
		}

		/// <summary>
		/// IDispose.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Handle state change events for a connection.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">>Event arguments.</param>
		private void OnStateChange(Object sender, System.Data.StateChangeEventArgs e)
		{
			_log.Info("Connection: [SentItems] state-change: " + _adapter.Connection.State);
		}

		/// <summary>
		/// Establish a connection.
		/// </summary>
		public bool Connect()
		{
			for(int i = 0; i < _connectionRetries; i++)
			{
				try
				{
					if(_adapter == null)
					{
						_adapter = new ZenbeRexDataSetTableAdapters.ZenbeRexSentItemsTableAdapter();
						_adapter.Connection.ConnectionString = _connectionString;
						_adapter.Connection.Open();
					}
					else if(_adapter.Connection.State != System.Data.ConnectionState.Open)
					{
						_adapter.Connection.Open();
					}
				}
				catch(Exception ex)
				{
					_log.Error(String.Format("SentItems connection attempt {0} failed: {1}", (i + 1), ex.Message));
					Close();
					Thread.Sleep(_connectionDelay * 1000);
					continue;
				}
				break;
			}
			return (_adapter != null && _adapter.Connection.State == System.Data.ConnectionState.Open);
		}

		/// <summary>
		/// Close connection.
		/// </summary>
		public void Close()
		{
			if(_adapter != null)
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
		/// Get a job.
		/// </summary>
		/// <returns></returns>
		public ZenbeRexDataSet.ZenbeRexSentItemsRow GetJob(Guid id)
		{
			// Only the first matching row is returned; null means not found, no connection or an
			// error.
			if(!Connect())
			{
				return null;
			}
			ZenbeRexDataSet.ZenbeRexSentItemsRow result = null;
			try
			{
				// The returned row belongs to this table, which is disposed here; reading its
				// values afterwards relies on the row keeping them.
				using(ZenbeRexDataSet.ZenbeRexSentItemsDataTable data = _adapter.GetJobId(id))
				{
					if(data != null && data.Count > 0)
					{
						result = data[0];
					}
				}
			}
			catch
			{ }
			return result;
		}

		/// <summary>
		/// Insert item.
		/// </summary>
		public bool Insert(EFaxDataSet.EFaxOutboxRow item, int faxResult, int extendedResult, int connectSpeed, String remoteId, int totalPages, int totalConnectTime, int connectorId)
		{
			if(!Connect())
			{
				return false;
			}
			try
			{
				_adapter.Insert(item.JobId,						// job id
								item.Owner,						// account id
								DateTime.UtcNow,				// scheduled on
								item.DialNumber,				// dial number
								item.DialAttempts,				// dial attempts
								totalPages,						// pages delivered
								totalConnectTime,				// transfer time
								connectSpeed,					// connect speed
								(item.IsLocalIdNull()) ? null : item.LocalId,		// local id
								(item.IsCallerIdNull()) ? null : item.CallerId,		// caller id
								remoteId,						// remote id
								(item.IsTagNull()) ? null : item.Tag,				// user tag
								faxResult,						// fax result
								connectorId,					// connector id
								item.Priority,					// priority
								item.ScheduledOn,				// scheduled on
								extendedResult,					// extended result
								item.Country);					// country id
			}
			catch(Exception ex)
			{
				_log.Error("error inserting sent items record: " + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Get faxes sent by owner and date range.
		/// </summary>
		/// <returns></returns>
		public List<FaxSentData> GetFaxesSentByOwnerDateRange(int owner, DateTime startDate, DateTime endDate)
		{
			// On no connection an empty list is returned, indistinguishable from a range with no
			// sent faxes.
			List<FaxSentData> items = new List<FaxSentData>();
			if(Connect())
			{
				try
				{
					using(SqlCommand cmd = new SqlCommand("ReportSentItemDetailBilling", _adapter.Connection))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						cmd.Parameters.Add(new SqlParameter("@BeginDate", startDate));
						cmd.Parameters.Add(new SqlParameter("@EndDate", endDate));
						cmd.Parameters.Add(new SqlParameter("@owner", owner));

						using(SqlDataReader reader = cmd.ExecuteReader())
						{
							while(reader.Read())
							{
								// Columns are read by position and must match the stored
								// procedure's order; nulls map to MinValue, empty text, 0, "N" and
								// 0.0.
								FaxSentData item = new FaxSentData
								{
									JobId = reader.GetGuid(0),
									ScheduledOn = (reader.IsDBNull(1)) ? DateTime.MinValue : reader.GetDateTime(1),
									CompletedOn = (reader.IsDBNull(2)) ? DateTime.MinValue : reader.GetDateTime(2),
									DialNumber = (reader.IsDBNull(3)) ? String.Empty : reader.GetString(3),
									PagesDelivered = (reader.IsDBNull(4)) ? 0 : reader.GetInt32(4),
									Onnet = (reader.IsDBNull(5)) ? "N" : reader.GetString(5),
									Cost = (reader.IsDBNull(6)) ? 0.0M : reader.GetDecimal(6),
								};
								items.Add(item);
							}
						}
					}
				}
				catch(Exception ex)
				{
					// Rows already read are kept, so a failure part way through yields a partial
					// list.
					_log.Error("get Sent Data: " + ex.Message + ", owner: " + owner);
				}
			}
			return items;
		}
	}
}
