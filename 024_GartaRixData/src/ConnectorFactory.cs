/*
 * Reads and writes one connector's row through the connectors table adapter, with the id given at
 * construction as the key of every call. Each method first calls Connect and returns a fallback
 * (false, Nothing or null) when that fails. Otherwise it runs one adapter call inside a try, or
 * two for SetVersion with resetCounters. Setters report success as a non-zero count of rows
 * changed, so an id with no row gives false rather than an error. Exceptions from the adapter are
 * logged with a short label and turned into the same fallback.
 */
using System;

namespace GartaRix.Data
{
    /// <summary>
    /// The row of one connector: what it reports of itself (version, state, start time, active
    /// ports, counters) and the control commands and queues it is given.
    /// </summary>
    public class ConnectorFactory : TableAdapterFactory<EFaxDataSetTableAdapters.EFaxConnectorsTableAdapter>
    {
        /// <summary>
        /// Key of the connector row; fixed at construction, so one instance only ever touches that
        /// connector.
        /// </summary>
        private int _connectorId;

        public ConnectorFactory(int connectorId)
            : base("Connector")
        {
            _connectorId = connectorId;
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
                    // The counters are cleared before the version is written and not in one
                    // transaction with it, so if SetVersion then fails the counters stay at zero
                    // while false is returned.
                    _adapter.ClearCounters(_connectorId);
                }
                // Zero rows updated, for example when no row has this id, gives false.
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
                // The enum is stored as its underlying integer.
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
                // Stored as an integer; GetServiceControl casts the same integer back to
                // ServiceControl.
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
                // The adapter receives the page count and the connector id; a zero row count, such
                // as for an unknown id, reports false.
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
                // A null here means no command is stored for the connector.
                int? control = _adapter.GetServiceControl(_connectorId);
                // An integer that names no ServiceControl member is still cast without error and
                // returned as an unnamed enum value.
                if (control.HasValue)
                    return (ServiceControl)control.Value;
            }
            catch (Exception e)
            {
                _log.Error("get service control: " + e.Message);
            }
            // Reached both for no stored command and after a logged failure, so callers cannot
            // tell the two apart.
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
                // The queue list is returned as the adapter gives it, without splitting or
                // parsing.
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
