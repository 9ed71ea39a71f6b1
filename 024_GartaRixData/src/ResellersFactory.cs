using System;
using System.Security.Cryptography;
using System.Text;
using log4net;
using GartaRix.Data.ZenbeRexDataSetTableAdapters;

namespace GartaRix.Data
{
	/// <summary>
	/// Wraps the resellers table adapter with the same lazy connect and retry rules as the other
	/// factories.
	/// </summary>
	public class ResellersFactory : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(ResellersFactory));

		/// <summary>
		/// Database connection adapter.
		/// </summary>
		private ZenbeRexDataSetTableAdapters.ResellersTableAdapter _adapter = null;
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
		public ResellersFactory()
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
			_log.Info("Connection: [Resellers] state-change: " + _adapter.Connection.State);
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
						_adapter = new ZenbeRexDataSetTableAdapters.ResellersTableAdapter();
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
					// Each failure is logged with its 1-based attempt number.
					_log.Error(String.Format("Resellers connection attempt {0} failed: {1}", (i + 1), ex.Message));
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
		/// Validate account.
		/// </summary>
		public bool Validate(String user, String password)
		{
			// A failed connection reports false, which callers cannot tell apart from a wrong
			// password.
			if(!Connect())
			{
				return false;
			}
			bool result = false;
			try
			{
				SHA256 hash = SHA256.Create();
				// The password is hashed as UTF-16 bytes with SHA-256, so the stored hash must
				// have been made from the same encoding to match; a null password throws and ends
				// up as false.
				byte[] passwordHash = hash.ComputeHash(Encoding.Unicode.GetBytes(password));
				// Any non-zero count from the query counts as valid.
				result = ((int)_adapter.ValidateReseller(user, passwordHash) == 0) ? false : true;
			}
			catch
			{ }
			return result;
		}

		/// <summary>
		/// Get reseller name.
		/// </summary>
		public String GetName(int id)
		{
			// Null means no connection or a query error, while "n/a" means the query returned no
			// name.
			if(!Connect())
			{
				return null;
			}
			String result = null;
			try
			{
				result = (String)_adapter.GetResellerName(id);
				if(result == null)
				{
					result = "n/a";
				}
			}
			catch
			{ }
			return result;
		}
	}
}
