/*
 * Watches the rows returned by one SQL query through SqlDependency and raises OnChange when the
 * server reports that they changed. Start stops any existing listener for the connection string
 * and queue, starts a new one and registers the query, and stops the listener again if that
 * registration fails. Each registration fires only once, so the handler detaches itself, forwards
 * Change notifications and, while AutoReset is true, registers the same query again. QueueName and
 * ServiceName are read by Start and by every registration, so set them before calling Start.
 */
using System;
using System.Data.SqlClient;
using System.Security.Permissions;

namespace GartaRix
{
    internal class DataChangeNotifier : IDisposable
    {
        string _queue;
        string _service;
        string _sql;
        string _connectString;
        /// <summary>
        /// True only after Start has both started the listener and registered the query; it keeps
        /// Start from starting twice and Stop from stopping a listener it never started.
        /// </summary>
        bool _started;
        bool _auto;

        public event OnChangeEventHandler OnChange;

        public string QueueName { get { return _queue; } set { _queue = value; } }
        public string ServiceName { get { return _service; } set { _service = value; } }
        public bool AutoReset { get { return _auto; } set { _auto = value; } }

        public DataChangeNotifier(string connectString, string sql)
        {
            _connectString = connectString;
            _sql = sql;
            // Defaults to true, so tracking continues past the first notification unless AutoReset
            // is cleared.
            _auto = true;
        }

        /// <summary>
        /// Determines whether this instance can track SQL record changes.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance can track SQL record changes; otherwise, <c>false</c>.
        /// </returns>
        public bool CanRequestNotifications()
        {
            // Demands unrestricted SqlClient permission; any exception from the demand, not only a
            // security failure, yields false.
            try
            {
                SqlClientPermission securityDemand = new SqlClientPermission(
                          System.Security.Permissions.PermissionState.Unrestricted);
                securityDemand.Demand();
                return true;
            }
            
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts tracking this instance.
        /// </summary>
        public bool Start()
        {
            // When already started, this skips all work and returns true.
            if (!_started)
            {
                // Ensure service broker is ok
                SqlDependency.Stop(_connectString, _queue);

                try
                {


                    // Start broker
                    _started = SqlDependency.Start(_connectString, _queue);

                    if (_started)
                    {
                        // Register initial SQL
                        if (!RegisterNotification())
                        {
                            // A listener with no registered query delivers nothing, so it is
                            // stopped and the instance reports that it did not start.
                            SqlDependency.Stop(_connectString, _queue);
                            _started = false;
                        }
                    }
                }

                catch
                {
                    // An exception from SqlDependency.Start returns false before _started is
                    // assigned.
                    return false;
                }
            }

            return _started;
        }

        /// <summary>
        /// Stops tracking this instance.
        /// </summary>
        public void Stop()
        {
            if (_started)
            {
                SqlDependency.Stop(_connectString, _queue);

                _started = false;
            }
        }

        public void Dispose()
        {
            // Auto dispose
            Stop();
        }

        private void SqlDependency_OnChange(object sender, SqlNotificationEventArgs e)
        {
            // A SqlDependency fires once, so the handler removes itself from the spent dependency;
            // each new registration attaches it to a fresh one.
            SqlDependency dependency = (SqlDependency)sender;
            dependency.OnChange -= new OnChangeEventHandler(SqlDependency_OnChange);

            // Forward notification
            if (OnChange != null && (e.Type == SqlNotificationType.Change))
            {
                // Subscribe and Unknown notifications are not forwarded, so subscribers see only
                // data changes.
                OnChange(sender, e);
            }

            // Reset?
            if (_auto && e.Type != SqlNotificationType.Subscribe)
            {
                // Skipped for Subscribe notifications, which report that a subscription could not
                // be set up rather than a data change; the result of this call is ignored.
                RegisterNotification();
            }
        }

        /// <summary>
        /// Registration returns false on any error, and re-registration after a notification ignores
        /// that, so a failed re-registration silently ends tracking.
        /// </summary>
        private bool RegisterNotification()
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectString))
                {
                    using (SqlCommand command = new SqlCommand(_sql, connection))
                    {
                        connection.Open();

                        string server = null;

                        if (_service != null)
                        {
                            // Broker options in the form service=X;local database=Y; when no
                            // service is set, null is passed and the default service is used.
                            server = "service=" + _service + ";local database=" + connection.Database;
                        }

                        // A timeout of 0 leaves the subscription timeout to the server default.
                        SqlDependency dependency = new SqlDependency(command, server, 0);

                        // The server creates the subscription when the command executes, so the
                        // handler is attached first and the rows read below are discarded.
                        dependency.OnChange += new OnChangeEventHandler(SqlDependency_OnChange);

                        // ADO.NET 2.0 code
                        using (command.ExecuteReader())
                        {

                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
