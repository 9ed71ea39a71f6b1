/*
 * Picks the queue a fax destination should go to by trying a fixed chain of lookups and stopping
 * at the first that settles it. The factory holds one table adapter. Connect creates it lazily and
 * opens it with retries. GetRoute and GetTargetQueue use it through Connect, and Close or Dispose
 * releases it. GetTargetQueue tries the graylist queue, then an account route, then a destination
 * country and prefix route, then an origin country route, then the default queue. A positive
 * result is a queue, zero means no route was found, and a negative route id marks a disabled
 * route.
 */
using System;
using GartaRix.Data.EFaxDataSetTableAdapters;
using log4net;
using System.Data;

namespace GartaRix.Data
{
    /// <summary>
    /// Factory for working with the queue routes
    /// </summary>
    public class QueueRoutesFactory : IDisposable
    {
        /// <summary>
        /// logging support
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(QueueRoutesFactory));

        /// <summary>
        /// our table adapter
        /// </summary>
        EFaxQueueRoutesTableAdapter _adapter;

        private string _connectionString;
        private int _connectionRetries;
        private int _connectionDelay;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }
        public int ConnectionRetries
        {
            get { return _connectionRetries; }
            set { _connectionRetries = value; }
        }
        public int ConnectionDelay
        {
            get { return _connectionDelay; }
            set { _connectionDelay = value; }
        }

        #region Connection management

        /// <summary>
        /// ctor
        /// </summary>
        public QueueRoutesFactory()
        {
            _adapter = null;
            // With these defaults, a database that never answers keeps Connect busy for five
            // attempts with a ten second sleep after each, about 50 seconds plus open timeouts.
            _connectionRetries = 5;
            _connectionDelay = 10;
            _connectionString = Properties.Settings.Default.GartaRixConnectionString;
        }

        /// <summary>
        /// IDisposable support
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Connection state change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnStateChange(object sender, System.Data.StateChangeEventArgs e)
        {
            _log.Info("Connection: [QueueRoutes] state-change: " + _adapter.Connection.State);
        }

        /// <summary>
        /// connect to the database with retries
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // If _connectionRetries is zero or less the loop never runs, and the result depends
            // only on whether an adapter is already open.
            for (int i = 0; i < _connectionRetries; ++i)
            {
                try
                {
                    // The adapter is built only once; later calls reuse it and just reopen its
                    // connection when it is not open.
                    if (_adapter == null)
                    {
                        _adapter = new EFaxQueueRoutesTableAdapter();
                        _adapter.Connection.ConnectionString = _connectionString;
                        _adapter.Connection.Open();
                    }
                    else if (_adapter.Connection.State != ConnectionState.Open)
                    {
                        _adapter.Connection.Open();
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("QueueRoutes connection attempt {0} failed: {1}", i + 1, ex.Message));
                    // Close throws away the failed adapter, so the next attempt builds a fresh one
                    // instead of reopening a broken connection.
                    Close();
                    System.Threading.Thread.Sleep(_connectionDelay * 1000);
                    continue;
                }
                // This is reached only once the connection is open, so a success ends the retries
                // without sleeping.
                break;
            }
            // The result comes from the actual adapter state, so running out of attempts returns
            // false with _adapter left null.
            return (_adapter != null) && (_adapter.Connection.State == ConnectionState.Open);
        }

        /// <summary>
        /// close the adapter
        /// </summary>
        public void Close()
        {
            if (_adapter != null)
            {
                try
                {
                    // Errors from disposal are swallowed, so Close can run from Dispose and from
                    // the error path in Connect without throwing, and the adapter is cleared
                    // either way.
                    _adapter.Connection.Dispose();
                    _adapter.Dispose();
                }
                catch (Exception)
                {
                }
                _adapter = null;
            }
        }

        #endregion

        #region query methods

        /// <summary>
        /// get the target queue as given by our table adapter with the added bit
        /// that we also check for a general default queue
        /// </summary>
        /// <param name="country"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public int GetTargetQueue(int country, int origin, string number, string local, int accountId, int grayQueue)
        {
            // A failed connection returns 0, the same value as when no route is found.
            if (!Connect())
            {
                return 0;
            }
            int queue = 0;

            // 0. check if the number is graylisted
            try
            {
                // A grayQueue of zero turns off the graylist check.
                if (grayQueue != 0)
                {
                    using (GraylistFactory gl = new GraylistFactory())
                    {
                        gl.ConnectionString = _connectionString;
                        if (gl.IsGraylisted(number))
                        {
                            _log.Info(string.Format("destination: {0}/{1} -> {2} (graylist)", country, number, grayQueue));

                            // we are done - return
                            return grayQueue;
                        }
                    }
                }

                // 1. check if the queue-from-account
                using (AccountRoutesFactory af = new AccountRoutesFactory())
                {
                    af.ConnectionString = _connectionString;
                    queue = af.GetRoute(accountId);
                    // Only a positive account route ends the search. Zero, or any exception in the
                    // graylist or account lookup, falls through to the country routes.
                    if (queue > 0)
                    {
                        _log.Info(string.Format("destination: {0}/{1} -> {2} (account)", country, number, queue));

                        // we are done - return
                        return queue;
                    }
                }
            }
            catch
            {
            }

            // 2. check for country and prefix
            string isoCode = country.ToString();
            if (!string.IsNullOrEmpty(local))
            {
                // Only the first three characters of the local number serve as the prefix, so
                // "2125551234" becomes "212". A null or empty value is passed on unchanged.
                local = local.Substring(0, Math.Min(3, local.Length));
            }

            try
            {
                // prefer the destination route if it can be found
                EFaxDataSet.EFaxQueueRoutesRow row = GetRoute(country, local);
                // When no row is found, queue keeps its earlier value and isoCode stays the
                // numeric country code, so the log shows the number instead of the ISO2 code.
                if (row != null)
                {
                    queue = row.QueueId;
                    isoCode = row.ISO2;
                }
                // A negative QueueId marks a disabled route. It is returned at once and skips the
                // origin and default fallbacks.
                if (queue < 0)
                {
                    _log.Warn(string.Format("destination: {0}/{1} is a disabled route", country, number));

                    // we are done - return
                    return queue;
                }
                _log.Info(string.Format("destination: {0}/{1} -> {2}", isoCode, number, queue));
            }
            catch
            {
                // Any error in the destination lookup is treated like a missing route, so the
                // fallbacks below still run.
                queue = 0;
            }

            // 3. fall back to country
            if (queue == 0 && (country != origin))
            {
                try
                {
                    EFaxDataSet.EFaxQueueRoutesRow row = GetRoute(origin, local);
                    if (row != null)
                    {
                        queue = row.QueueId;
                        isoCode = row.ISO2;
                    }
                    _log.Info(string.Format("destination: {0}/{1} -> {2} (origin)", isoCode, number, queue));
                }
                catch
                {
                    queue = 0;
                }
            }

            // 4. fall back to default queue
            if (queue == 0)
            {
                // The default queue is read through its own adapter, which is built and disposed
                // here with the same connection string rather than the shared _adapter. A failure
                // leaves queue at 0.
                using (EFaxQueuesTableAdapter adapter = new EFaxQueuesTableAdapter())
                {
                    try
                    {
                        adapter.Connection.ConnectionString = _connectionString;
                        queue = (int)adapter.GetDefaultQueue();
                        _log.Info(string.Format("destination: {0}/{1} -> {2} (default)", country, number, queue));
                    }
                    catch
                    {
                    }
                }
            }

            // 5. nothing found
            if (queue == 0)
            {
                _log.Warn("no route found for " + number);
            }
            return queue;
        }

        /// <summary>
        /// get our queue route
        /// </summary>
        /// <param name="country"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public EFaxDataSet.EFaxQueueRoutesRow GetRoute(int country, string prefix)
        {

            if (!Connect())
            {
                return null;
            }
            try
            {
                // Only the first matching row is returned. An empty result, an error, or a failed
                // connection all return null.
                using (EFaxDataSet.EFaxQueueRoutesDataTable rt = _adapter.GetQueueRoute(country, prefix))
                {
                    if (rt != null && rt.Count > 0)
                    {
                        return rt[0];
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        #endregion

    }
}
