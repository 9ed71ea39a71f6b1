/*
 * Tracks per-channel status rows for one service id and reads the stored status of individual fax
 * jobs. Both constructors go through Initialize, which fixes the service id used by every channel
 * operation and resets the connection settings. Each public method first calls Connect, which
 * creates the status table adapter if needed and opens its connection with retries. The channel
 * methods then call adapter queries keyed by that id, while GetFaxStatus runs a stored procedure
 * on the same open connection. Failures come back as false or null rather than exceptions, and
 * Close or Dispose drops the adapter so the next call rebuilds it.
 */
using System;
using System.Data.SqlClient;
using log4net;
using GartaRix.Common;
using GartaRix.Data.ZenbeRexDataSetTableAdapters;

namespace GartaRix.Data
{
	/// <summary>
	/// Explicit values pin each member to a fixed integer, so reordering members does not change
	/// what a stored or cast integer means.
	/// </summary>
	public enum ServiceControl
	{
		Nothing = 0,
		Resume = 1,
		Hold = 2,
		Update = 3,
		Stop = 4,
		Restart = 5,
		UpdateService = 6
	}
	
	/// <summary>
	/// Casting an integer outside 0 to 2 yields an unnamed value rather than an error.
	/// </summary>
	public enum ServiceState
	{
		Stopped = 0,
		Running = 1,
		Hold = 2
	}

	public class StatusFactory : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(StatusFactory));

		/// <summary>
		/// Record Id.
		/// </summary>
		private int _id = 0;
		/// <summary>
		/// Database connection adapter.
		/// </summary>
		private ZenbeRexDataSetTableAdapters.ZenbeRexStatusTableAdapter _adapter = null;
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
		public StatusFactory()
		{
			// Without an id, the channel methods work on service id 0.
			Initialize(0);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public StatusFactory(int id)
		{
			Initialize(id);
		}

		/// <summary>
		/// Initialize.
		/// </summary>
		private void Initialize(int id)
		{
			// Retry count and delay are reset here too, so only settings changed after
			// construction persist.
			_id = id;
            _connectionRetries = 5;
            _connectionDelay = 10;
			_adapter = null;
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
			_log.Info("Connection: [Status] state-change: " + _adapter.Connection.State);
		}

		/// <summary>
		/// Establish a connection.
		/// </summary>
		public bool Connect()
		{
            // Each failure logs, closes and sleeps _connectionDelay seconds before the next try;
            // the loop exits on the first attempt that throws nothing.
            for (int i = 0; i < _connectionRetries; i++)
            {
                try
                {
                    if (_adapter == null)
                    {
                        _adapter = new ZenbeRexDataSetTableAdapters.ZenbeRexStatusTableAdapter();
                        _adapter.Connection.ConnectionString = _connectionString;
                        _adapter.Connection.Open();
                    }
                    else if (_adapter.Connection.State != System.Data.ConnectionState.Open)
                    {
                        _adapter.Connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(String.Format("Status connection attempt {0} failed: {1}", (i + 1), ex.Message));
                    Close();
                    System.Threading.Thread.Sleep(_connectionDelay * 1000);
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
		/// Get item.
		/// </summary>
		/// <returns></returns>
		public ZenbeRexDataSet.ZenbeRexStatusRow GetItem(Guid jobId)
		{
			if(!Connect())
			{
				return null;
			}
			ZenbeRexDataSet.ZenbeRexStatusRow result = null;
			try
			{
				// Only the first row is kept; an empty result or any exception yields null, and
				// exceptions here are swallowed without logging.
				using(ZenbeRexDataSet.ZenbeRexStatusDataTable data = _adapter.GetStatus(jobId))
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
		/// Get fax status.
		/// </summary>
		/// <returns></returns>
		public FaxStatus GetFaxStatus(Guid jobId)
		{
			if (!Connect())
			{
				return null;
			}
			FaxStatus result = null;
			try
			{
				using (SqlCommand cmd = new SqlCommand("sp_Outbox_GetFaxStatus", _adapter.Connection))
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					cmd.Parameters.Add(new SqlParameter("@JobId", jobId));
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							result = new FaxStatus();
							result.JobId = jobId;
							// Columns 0 to 4 are read without null checks and cast straight to the
							// enums. A null there throws after result was created, so a partly
							// filled FaxStatus is logged and returned.
							result.FaxResult = (GartaRixResult)reader.GetInt32(0);
							result.State = (GartaRixChannelState)reader.GetInt32(1);
							result.PagesDelivered = reader.GetInt32(2);
							result.ConnectTime = reader.GetInt32(3);
							result.ConnectSpeed = reader.GetInt32(4);
							if (!reader.IsDBNull(5))
							{
								result.RemoteId = reader.GetString(5);
							}
							if (!reader.IsDBNull(6))
							{
								result.Tag = reader.GetString(6);
							}
							if (!reader.IsDBNull(7))
							{
								result.CompletedOn = reader.GetDateTime(7);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error("get status: " + ex.Message + ", jobid: " + jobId.ToString());
			}
			return result;
		}

		/// <summary>
		/// Clear all channels for this service id.
		/// </summary>
		public bool ClearChannels()
		{
			if(!Connect())
			{
				return false;
			}
			try
			{
				// Any exception becomes false with no logging.
				_adapter.ClearChannels(_id);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clear channel status.
		/// </summary>
		public bool ClearChannel(int channel)
		{
			if(!Connect())
			{
				return false;
			}
			try
			{
				_adapter.ClearChannel(_id, channel);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Initialize channel status records.
		/// </summary>
		public bool InitializeChannels(int channels)
		{
			if(!Connect())
			{
				return false;
			}
			try
			{
				// Channels are numbered from 0, so channels = 3 checks 0, 1 and 2; a zero or
				// negative count inserts nothing but still clears.
				for(int i = 0; i < channels; i++)
				{
					int? id = _adapter.ChannelExists(_id, i);
					// A null from ChannelExists compares unequal to 0 under nullable rules, so
					// only an explicit 0 triggers the insert of a zeroed row.
					if(id == 0)
					{
						_adapter.Insert(_id, i, 0, 0, 0, 0, null, null);
					}
				}
				// Clearing after the loop resets rows that already existed as well as the new
				// ones.
				_adapter.ClearChannels(_id);
			}
			catch
			{
				// Rows inserted before the exception stay in place.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Update channel status.
		/// </summary>
		public bool UpdateChannel(int channel, int state, int currentPage, int connectTime, int connectSpeed, String remoteId, Guid jobId)
		{
			if(!Connect())
			{
				return false;
			}
			bool result = false;
			try
			{
				// A zero return maps to false and any other value to true; the service id and
				// channel are passed last, after the status fields.
				result = (_adapter.UpdateChannel(state, currentPage, connectTime, connectSpeed, remoteId, jobId, _id, channel) == 0) ? false : true; ;
			}
			catch
			{
				return false;
			}
			return result;
		}
	}
}
