using System;
using System.Text;
using System.Data.SqlClient;
using log4net;
using GartaRix.Common;
using GartaRix.Data.ZenbeRexDataSetTableAdapters;

namespace GartaRix.Data
{
	/// <summary>
	/// Wraps the routes table adapter; RouteFax also opens its own inbox and sent-items adapters on
	/// the same connection string.
	/// </summary>
	public class RoutesFactory : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(RoutesFactory));

		/// <summary>
		/// Database connection adapter.
		/// </summary>
		private ZenbeRexDataSetTableAdapters.ZenbeRexRoutesTableAdapter _adapter = null;
		/// <summary>
		/// Database connection string.
		/// </summary>
		private String _connectionString = Properties.Settings.Default.GartaRixConnectionString;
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
		public RoutesFactory()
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
			_log.Info("Connection: [Routes] state-change: " + _adapter.Connection.State);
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
						_adapter = new ZenbeRexDataSetTableAdapters.ZenbeRexRoutesTableAdapter();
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
					_log.Error(String.Format("Routes connection attempt {0} failed: {1}", (i + 1), ex.Message));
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
		/// Get route.
		/// </summary>
		public ZenbeRexDataSet.ZenbeRexRoutesRow GetRoute(String route)
		{
			if(!Connect())
			{
				return null;
			}
			ZenbeRexDataSet.ZenbeRexRoutesRow result = null;
			try
			{
				using(ZenbeRexDataSet.ZenbeRexRoutesDataTable data = _adapter.GetRoute(route))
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
		/// Get route information.
		/// </summary>
		public FaxRouteInfo GetRouteInfo(String route)
		{
			// Enabled starts true, so a route that is not found or cannot be read comes back
			// enabled with no account set.
			FaxRouteInfo info = new FaxRouteInfo();
			info.Enabled = true;
			if(Connect())
			{
				try
				{
					// only need digits form route
					StringBuilder sb = new StringBuilder();
					foreach(char c in route)
					{
						if(Char.IsDigit(c))
						{
							sb.Append(c);
						}
					}
					route = sb.ToString();
					if(route.Length > 10)
					{
						route = route.Substring(route.Length - 10);
					}

					// Only the first row of the result is used.
					using(SqlCommand cmd = new SqlCommand("sp_Routes_GetInfo", _adapter.Connection))
					{
						cmd.CommandType = System.Data.CommandType.StoredProcedure;
						cmd.Parameters.Add(new SqlParameter("@Route", route));
						using(SqlDataReader reader = cmd.ExecuteReader())
						{
							if(reader.Read())
							{
								info.Account = reader.GetString(0);
								if (!reader.IsDBNull(1))
								{
									info.Owner = reader.GetInt32(1);
								}
								info.Enabled = reader.GetBoolean(2);
								info.LocalId = reader.GetString(3);
								if(!reader.IsDBNull(4))
								{
									info.Features = reader.GetInt32(4);
								}
								if(!reader.IsDBNull(5))
								{
									info.ConnectedOn = reader.GetDateTime(5);
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					_log.Error("get route info: " + ex.Message + ", route: " + route);
				}
			}
			return info;
		}

		/// <summary>
		/// Get route owner.
		/// </summary>
		public int GetRouteOwner(String route)
		{
			// Zero stands for both no connection and no owner found.
			if(!Connect())
			{
				return 0;
			}
			int owner = 0;
			try
			{
				owner = (int)_adapter.GetRouteOwner(route);
			}
			catch
			{ }
			return owner;
		}

		/// <summary>
		/// Set route to inbox.
		/// </summary>
		public bool RouteFax(String route, FaxSend fax, Guid jobId, int account)
		{
			if(!Connect())
			{
				return false;
			}
			// Delivery needs an owner for the route; zero, including a failed lookup, stops before
			// anything is written.
			int owner = 0;
			try
			{
				owner = (int)_adapter.GetRouteOwner(route);
			}
			catch
			{ }
			if(owner == 0)
			{
				return false;
			}

			DateTime scheduledOn = DateTime.UtcNow;
			// Estimated seconds: 5 plus 4 per page, so a 3-page fax records 17.
			int transferTime = (5 + (fax.TotalPages * 4));
			int connectSpeed = 33600;

			try
			{
				using(ZenbeRexDataSetTableAdapters.ZenbeRexInboxTableAdapter adapter = new ZenbeRexDataSetTableAdapters.ZenbeRexInboxTableAdapter())
				{
					// The remote id shown in the inbox falls back from caller id to local id to
					// "unavailable".
					String accountId = (String.IsNullOrEmpty(fax.CallerId)) ? fax.LocalId : fax.CallerId;
					if(String.IsNullOrEmpty(accountId))
					{
						accountId = "unavailable";
					}
					adapter.Connection.ConnectionString = _connectionString;
					adapter.Insert(jobId,
									owner,
									scheduledOn,
									0,														// fax result
									fax.TotalPages,											// pages delivered
									transferTime,											// transfer time
									connectSpeed,											// connect speed
									fax.LocalId,											// local id
									fax.DialNumber,											// dial number
									accountId,												// remote id
									fax.FaxImage,											// fax data
									false,													// read flag
									0,														// account folder
									null,													// network
									null,													// connector
									null,													// processed on
									null);													// source job id
				}
			}
			catch(Exception ex)
			{
				_log.Error("routefax (inbox): " + ex.Message);
				return false;
			}
			try
			{
				// The inbox row is written first and is not removed if this sent-items insert
				// fails, so a false result can still leave the fax delivered.
				using(ZenbeRexDataSetTableAdapters.ZenbeRexSentItemsTableAdapter adapter = new ZenbeRexDataSetTableAdapters.ZenbeRexSentItemsTableAdapter())
				{
					adapter.Connection.ConnectionString = _connectionString;
					adapter.Insert(jobId,
									account,												// account id
									scheduledOn,											// scheduled on
									fax.DialNumber,											// dial number
									0,														// dial attempts
									fax.TotalPages,											// pages delivered
									transferTime,											// transfer time
									connectSpeed,											// connect speed
									fax.LocalId,											// local id
									fax.CallerId,											// caller id
									fax.DialNumber,											// remote id
									fax.Tag,												// user tag
									0,														// fax result
									0,														// connector
									0,														// priority
									scheduledOn,											// scheduled on
									0,														// extended result
									null);													// country
				}
				return true;
			}
			catch(Exception ex)
			{
				_log.Error("routefax (outbox): " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Get device routes.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public ZenbeRexDataSet.ZenbeRexRoutesDataTable GetDeviceRoutes(int id)
		{
			if(!Connect())
			{
				return null;
			}
			try
			{
				// Null stands for both no connection and a query error.
				return _adapter.GetDeviceRoutes(id);
			}
			catch
			{ }
			return null;
		}

		/// <summary>
		/// Get account routes.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public ZenbeRexDataSet.ZenbeRexRoutesDataTable GetAccountRoutes(int id)
		{
			if(!Connect())
			{
				return null;
			}
			try
			{
				return _adapter.GetAccountRoutes(id);
			}
			catch
			{ }
			return null;
		}

		/// <summary>
		/// Get account route count.
		/// </summary>
		public int GetOwnerRouteCount(int id)
		{
			// Zero stands for no connection, an error, or no routes.
			if(!Connect())
			{
				return 0;
			}
			int count = 0;
			try
			{
				count = (int)_adapter.GetOwnerRouteCount(id);
			}
			catch
			{ }
			return count;
		}
	}
}
