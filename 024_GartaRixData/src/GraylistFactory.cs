using System;
using System.Data;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    /// <summary>
    /// Numbers on the graylist, sent through a queue of their own. Connection handling as in the
    /// other factories.
    /// </summary>
    public class GraylistFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(GraylistFactory));

        private EFaxDataSetTableAdapters.EFaxGraylistTableAdapter _adapter;

        private string _connectionString;
        private int _connectionRetries;
        private int _connectionDelay;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public GraylistFactory()
        {
            _adapter = null;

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
                        _adapter = new EFaxDataSetTableAdapters.EFaxGraylistTableAdapter();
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
                    _log.Error(string.Format("Graylist connection attempt {0} failed: {1}", i + 1, e.Message));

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
        /// False when the connection or the query fails, as for the blacklist.
        /// </summary>
        public bool IsGraylisted(string number)
        {
            if (!Connect())
                return false;

            try
            {
                return (int)_adapter.GetGraylistNumber(number) > 0;
            }
            catch
            { }
            return false;
        }
    }
}
