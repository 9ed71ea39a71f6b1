/*
 * Reads received-fax billing detail for one owner and date range from the database. Connect
 * creates a table adapter only when none exists and opens its connection, retrying with a fixed
 * pause. The report method then runs a stored procedure on that adapter's open connection and maps
 * each row into a FaxReceivedData item. The adapter field is the only shared state: Close disposes
 * it and sets it to null, so the next Connect rebuilds it from the current connection string, and
 * Dispose just calls Close.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using log4net;
using GartaRix.Common;
using GartaRix.Data.ZenbeRexDataSetTableAdapters;

namespace GartaRix.Data
{
	public class ReceivedItemsFactory : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(ReceivedItemsFactory));

		/// <summary>
		/// Database connection adapter.
		/// </summary>
		private ZenbeRexDataSetTableAdapters.ZenberexReceivedItemsTableAdapter _adapter = null;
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
            // Read only when Connect builds a new adapter, so a change made after connecting takes
            // effect only after Close.
            set { _connectionString = value; }
        }

		/// <summary>
		/// Get/Set database connection retries.
		/// </summary>
        public int ConnectionRetries
        {
            get { return _connectionRetries; }
            // Zero or less makes Connect skip every attempt, so it then succeeds only if an open
            // adapter already exists.
            set { _connectionRetries = value; }
        }

		/// <summary>
		/// Get/Set database connection delay (secs).
		/// </summary>
        public int ConnectionDelay
        {
            get { return _connectionDelay; }
            // Seconds; Connect multiplies by 1000 for Thread.Sleep, so the default 10 pauses 10
            // seconds after each failed attempt.
            set { _connectionDelay = value; }
        }

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ReceivedItemsFactory()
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
			_log.Info("Connection: [ReceivedItems] state-change: " + _adapter.Connection.State);
		}

		/// <summary>
		/// Establish a connection.
		/// </summary>
		public bool Connect()
		{
			// With the defaults this is up to 5 attempts, and because the pause also follows the
			// last failure, up to 50 seconds of sleeping before returning false.
			for(int i = 0; i < _connectionRetries; i++)
			{
				try
				{
					if(_adapter == null)
					{
						_adapter = new ZenbeRexDataSetTableAdapters.ZenberexReceivedItemsTableAdapter();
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
					_log.Error(String.Format("ReceivedItems connection attempt {0} failed: {1}", (i + 1), ex.Message));
					// Disposing and nulling the adapter sends the next attempt through the
					// creation branch with a new adapter.
					Close();
					Thread.Sleep(_connectionDelay * 1000);
					continue;
				}
				break;
			}
			// The result reflects the actual connection state, so false comes back once every
			// attempt has failed.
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
		/// Get faxes received by owner and date range.
		/// </summary>
		/// <returns></returns>
		public List<FaxReceivedData> GetFaxesReceivedByOwnerDateRange(int owner, DateTime startDate, DateTime endDate)
		{
			List<FaxReceivedData> items = new List<FaxReceivedData>();
			// On a failed connection the empty list is returned, so callers cannot tell it apart
			// from an owner with no faxes in the range.
			if(Connect())
			{
				try
				{
					using(SqlCommand cmd = new SqlCommand("ReportReceivedItemDetailBilling", _adapter.Connection))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						cmd.Parameters.Add(new SqlParameter("@BeginDate", startDate));
						cmd.Parameters.Add(new SqlParameter("@EndDate", endDate));
						cmd.Parameters.Add(new SqlParameter("@owner", owner));

						using(SqlDataReader reader = cmd.ExecuteReader())
						{
							while(reader.Read())
							{
								// Null columns become defaults: MinValue dates, empty strings, 0
								// pages, "N" and zero cost. Column 0 is read with no null check.
								FaxReceivedData item = new FaxReceivedData
								{
									JobId = reader.GetGuid(0),
									ReceivedOn = (reader.IsDBNull(1)) ? DateTime.MinValue : reader.GetDateTime(1),
									DownloadOn = (reader.IsDBNull(2)) ? DateTime.MinValue : reader.GetDateTime(2),
									CallingNumber = (reader.IsDBNull(3)) ? String.Empty : reader.GetString(3),
									CalledNumber = (reader.IsDBNull(4)) ? String.Empty : reader.GetString(4),
									PagesReceived = (reader.IsDBNull(5)) ? 0 : reader.GetInt32(5),
									Onnet = (reader.IsDBNull(6)) ? "N" : reader.GetString(6),
									Cost = (reader.IsDBNull(7)) ? 0.0M : reader.GetDecimal(7),
								};
								items.Add(item);
							}
						}
					}
				}
				catch(Exception ex)
				{
					// Logged and not rethrown, so rows added before the failure are still
					// returned.
					_log.Error("get Received Data: " + ex.Message + ", owner: " + owner);
				}
			}
			return items;
		}
	}
}
