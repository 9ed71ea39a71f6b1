using System;
using System.Data;
using System.Threading;

using log4net;

namespace GartaRix.Data
{
    /// <summary>
    /// The row of one connector: what it reports of itself (version, state, start time, active
    /// ports, counters) and the control commands and queues it is given.
    /// </summary>
    public class ConnectorFactory : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ConnectorFactory));

        private EFaxDataSetTableAdapters.EFaxConnectorsTableAdapter _adapter;

        private int _connectorId;
        private string _connectionString;
        private int _connectionRetries;
        private int _connectionDelay;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public ConnectorFactory(int connectorId)
        {
            _adapter = null;
            _connectorId = connectorId;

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
                        _adapter = new EFaxDataSetTableAdapters.EFaxConnectorsTableAdapter();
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
                    _log.Error(string.Format("Connector connection attempt {0} failed: {1}", i + 1, e.Message));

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
        /// Records the running version; with resetCounters the sent and received counters start
        /// again from zero.
        /// </summary>
        public bool SetVersion(string version, bool resetCounters)
        {
            if (!Connect())
                return false;

            try
            {
                if (resetCounters)
                {
                    _adapter.ClearCounters(_connectorId);
                }
                return _adapter.SetVersion(version, _connectorId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("set version: " + e.Message);
            }
            return false;
        }

        public bool SetServiceState(ServiceState state)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.SetServiceState((int)state, _connectorId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("set service state: " + e.Message);
            }
            return false;
        }

        public bool SetServiceStartTime(DateTime startedOn)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.SetServiceStartTime(startedOn, _connectorId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("set service start time: " + e.Message);
            }
            return false;
        }

        public bool SetServiceControlState(ServiceControl control)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.SetServiceControl((int)control, _connectorId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("set service control: " + e.Message);
            }
            return false;
        }

        public bool SetActivePorts(int ports)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.SetActivePorts(ports, _connectorId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("set active ports: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Counts a sent fax and its pages.
        /// </summary>
        public bool AddSendEvent(int pages)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.AddSendEvent(pages, _connectorId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("add send event: " + e.Message);
            }
            return false;
        }

        public bool AddReceiveEvent(int pages)
        {
            if (!Connect())
                return false;

            try
            {
                return _adapter.AddReceiveEvent(pages, _connectorId) != 0;
            }
            catch (Exception e)
            {
                _log.Error("add receive event: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// The command given to the connector; Nothing when none is set or the database cannot be
        /// read.
        /// </summary>
        public ServiceControl GetServiceControl()
        {
            if (!Connect())
                return ServiceControl.Nothing;

            try
            {
                int? control = _adapter.GetServiceControl(_connectorId);
                if (control.HasValue)
                    return (ServiceControl)control.Value;
            }
            catch (Exception e)
            {
                _log.Error("get service control: " + e.Message);
            }
            return ServiceControl.Nothing;
        }

        /// <summary>
        /// The queues the connector serves, as its row lists them; null when not read.
        /// </summary>
        public string GetServiceQueue()
        {
            if (!Connect())
                return null;

            try
            {
                return _adapter.GetQueues(_connectorId);
            }
            catch (Exception e)
            {
                _log.Error("get service queue: " + e.Message);
            }
            return null;
        }
    }
}
