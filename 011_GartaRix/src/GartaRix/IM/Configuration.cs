/*
 * Reads the service settings from an XML file named local.config beside the entry assembly into
 * static properties, which the rest of the service reads after startup. Load must run first. It
 * replaces every settings object and list with a new instance, then fills them section by section,
 * and any exception becomes a logged false result. Notifications are parsed before queues because
 * each queue binds to notifications by id from that list. Queues with routing enabled fill the
 * shared Routes list from the routes element. SetAccount writes a user and an encrypted password
 * back into the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace GartaRix.IM
{
    /// <summary>
    /// Filled from the account element by Load. Password holds the decrypted text, and Transport
    /// falls back to "gartarix" when the element is missing or empty.
    /// </summary>
    public class Account
    {
        public string Transport { get; set; }
        public string Service { get; set; }
        /// <summary>
        /// Stays 0 when the ports element is missing or not an integer, because the TryParse result
        /// is ignored.
        /// </summary>
        public int Ports { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
    /// <summary>
    /// Filled from the defaults element. An empty element yields null rather than an empty string,
    /// because Load reads these with nullIfEmpty set.
    /// </summary>
    public class Defaults
    {
        public string LocalId { get; set; }
        public string CallerId { get; set; }
        public string Tag { get; set; }
        public string TZ { get; set; }
    }
    /// <summary>
    /// Load sets the defaults 0, 120 and true only when a scheduler element exists. Without that
    /// element the properties keep their type defaults of 0, 0 and false.
    /// </summary>
    public class Scheduler
    {
        public int BusyRetry { get; set; }
        public int BusyInterval { get; set; }
        public bool CallConcurrence { get; set; }
    }
    /// <summary>
    /// One entry per child of the queues element. Routing and receive-only settings get defaults in
    /// Load when their elements are missing or unparsable.
    /// </summary>
    public class Queue
    {
        public QueueType Type { get; set; }
        public bool Online { get; set; }
        public string Path { get; set; }
        public string Format { get; set; }
        public string Pattern { get; set; }
        public string Attachment { get; set; }
        public bool RoutingEnabled { get; set; }
        /// <summary>
        /// Number of trailing characters kept from each route id when routing is on. It defaults to
        /// 10.
        /// </summary>
        public int RoutingDigits { get; set; }
        /// <summary>
        /// References to entries of Configuration.Notifications picked by id, not copies of them.
        /// </summary>
        public List<Models.Notification> Notifications { get; set; }
    }
    /// <summary>
    /// One child of the routes element. Route comes from the id attribute and may be cut to its
    /// last RoutingDigits characters.
    /// </summary>
    public class RoutePath
    {
        public string Route { get; set; }
        public string Path { get; set; }
    }
    /// <summary>
    /// Static holder of the loaded settings. The properties are null until Load has run, and each
    /// call to Load replaces them.
    /// </summary>
    public static class Configuration
    {
        private static string _path;
        private static string _configFile;
        private static string _scriptPath;

        // configuration
        public static Account Account { get; private set; }
        public static Defaults Defaults { get; private set; }
        public static Scheduler Scheduler { get; private set; }
        public static List<Queue> Queues { get; private set; }
        public static List<Models.Notification> Notifications { get; set; }
        public static List<RoutePath> Routes { get; set; }

        /// <summary>
        /// Computed on first use and cached, so later changes to DefaultPath have no effect on it.
        /// </summary>
        public static string ConfigurationFile
        {
            get
            {
                if(_configFile == null)
                {
                    _configFile = Path.Combine(DefaultPath, "local.config");
                }
                return _configFile;
            }
        }

        public static string ScriptPath
        {
            get
            {
                if (_scriptPath == null)
                {
                    _scriptPath = Path.Combine(DefaultPath, "Scripts");
                }
                return _scriptPath;
            }
        }

        /// <summary>
        /// Directory of the entry assembly's file. It is cached on first read, and Load substitutes
        /// it for "{default}" in notification and queue paths.
        /// </summary>
        public static string DefaultPath
        {
            get
            {
                if(_path == null)
                {
                    _path = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
                }
                return _path;
            }
        }

        /// <summary>
        /// Returns the inner text of the first child whose name matches key without regard to case,
        /// or null when none matches. Any exception while reading the children also yields null. An
        /// empty element gives an empty string unless nullIfEmpty is set, in which case it gives
        /// null.
        /// </summary>
        private static string GetValue(XmlNode node, string key, bool nullIfEmpty = false)
        {
            try
            {
                if (node.HasChildNodes)
                {
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        if (string.Compare(key, n.Name, true) == 0)
                        {
                            if (nullIfEmpty && string.IsNullOrEmpty(n.InnerText))
                            {
                                return null;
                            }
                            return n.InnerText;
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns false after logging when the file can't be read or any section throws. The fresh
        /// objects created at the top stay in place and may be only partly filled.
        /// </summary>
        public static bool Load()
        {
            Account = new Account();
            Defaults = new Defaults();
            Scheduler = new Scheduler();
            Notifications = new List<Models.Notification>();
            Queues = new List<Queue>();
            Routes = new List<RoutePath>();

            try
            {
                _log.Info("loading configuration");
                XmlDocument doc = new XmlDocument();
                // A missing or malformed file throws here, so Load returns false before any
                // section is read.
                doc.Load(Configuration.ConfigurationFile);

                // account
                XmlNode node = doc.SelectSingleNode("//configuration/account");
                if (node != null)
                {
                    ProtectedStore ps = new ProtectedStore();
                    Account.User = GetValue(node, "user");
                    string cipherText = GetValue(node, "password");
                    // The value is decrypted only when it is present. Otherwise Password stays
                    // null.
                    if (!string.IsNullOrEmpty(cipherText))
                    {
                        Account.Password = ps.Decrypt(cipherText);
                    }
                    Account.Transport = GetValue(node, "transport");
                    Account.Service = GetValue(node, "service");
                    if (string.IsNullOrEmpty(Account.Transport))
                    {
                        // default is gartarix aerver transport
                        Account.Transport = "gartarix";
                    }

                    int ports;
                    int.TryParse(GetValue(node, "ports"), out ports);
                    Account.Ports = ports;
                }

                // defaults
                node = doc.SelectSingleNode("//configuration/defaults");
                if (node != null)
                {
                    Defaults.LocalId = GetValue(node, "localid", true);
                    Defaults.CallerId = GetValue(node, "callerid", true);
                    Defaults.Tag = GetValue(node, "tag", true);
                    Defaults.TZ = GetValue(node, "tz", true);
                }

                // scheduler
                node = doc.SelectSingleNode("//configuration/scheduler");
                if (node != null)
                {
                    // These defaults apply first, so a missing or non-numeric child keeps them.
                    // With callconcurrence, any nonzero integer enables it and 0 disables it.
                    Scheduler.BusyRetry = 0;
                    Scheduler.BusyInterval = 120;
                    Scheduler.CallConcurrence = true;
                    int busy;
                    if (int.TryParse(GetValue(node, "busyretry"), out busy))
                    {
                        Scheduler.BusyRetry = busy;
                    }
                    if (int.TryParse(GetValue(node, "busyinterval"), out busy))
                    {
                        Scheduler.BusyInterval = busy;
                    }
                    if (int.TryParse(GetValue(node, "callconcurrence"), out busy))
                    {
                        Scheduler.CallConcurrence = busy != 0;
                    }
                    _log.Info(string.Format("busy retry: {0}, interval: {1}s", Scheduler.BusyRetry, Scheduler.BusyInterval));
                    _log.Info("call concurrence: " + (Scheduler.CallConcurrence ? "enabled" : "disabled"));
                }

                // notifications
                node = doc.SelectSingleNode("//configuration/notifications");
                if (node != null)
                foreach (XmlElement n in node.ChildNodes)
                {
                    Models.Notification notification = new Models.Notification();
                    notification.Id = n.GetAttribute("id");
                    string format = null, type = GetValue(n, "type");
                    // The type and format names are compared with case. An unknown type gives
                    // NotificationType.None, and an unknown format leaves Format unassigned by
                    // this code.
                    switch (type)
                    {
                        case "file":
                            notification.Type = Models.NotificationType.File;
                            notification.Path = GetValue(n, "path");
                            if (notification.Path != null)
                            {
                                // A path such as "{default}\out" becomes the service directory
                                // followed by "\out".
                                notification.Path = notification.Path.Replace("{default}", Configuration.DefaultPath);
                            }
                            notification.Pattern = GetValue(n, "pattern");
                            break;
                        case "email":
                        case "mail":
                            notification.Type = Models.NotificationType.Email;
                            break;
                        case "application":
                        case "app":
                            notification.Type = Models.NotificationType.Application;
                            notification.Path = GetValue(n, "path");
                            break;
                        default:
                            notification.Type = Models.NotificationType.None;
                            break;
                    }
                    format = GetValue(n, "format");
                    switch (format)
                    {
                        case "xml":
                            notification.Format = Models.NotificationFormat.Xml;
                            break;
                        case "json":
                            notification.Format = Models.NotificationFormat.Json;
                            break;
                        case "txt":
                            notification.Format = Models.NotificationFormat.Txt;
                            break;
                        case "auto":
                            notification.Format = Models.NotificationFormat.Auto;
                            break;
                        case "gfi":
                            notification.Format = Models.NotificationFormat.Gfi;
                            break;
                    }
                    Notifications.Add(notification);
                }

                // queues
                node = doc.SelectSingleNode("//configuration/queues");
                // The queues element is required. Without it node is null, the loop throws, and
                // Load returns false.
                foreach (XmlElement n in node.ChildNodes)
                {
                    Queue q = new Queue()
                    {
                        Online = n.GetAttribute("online") == "1",
                        Path = GetValue(n, "path"),
                        RoutingEnabled = false,
                        RoutingDigits = 10
                    };
                    int digits;
                    // Any nonzero integer enables routing. A non-numeric value keeps routing off.
                    if (int.TryParse(GetValue(n, "routing"), out digits))
                    {
                        q.RoutingEnabled = digits != 0;
                    }
                    if (int.TryParse(GetValue(n, "routingDigits"), out digits))
                    {
                        q.RoutingDigits = digits;
                    }
                    if (q.RoutingEnabled)
                    {
                        // load routing information
                        _log.Info(string.Format("routing enabled, digits: {0}", q.RoutingDigits));
                        // The routes element is read once for every queue that has routing
                        // enabled, and its entries are appended to the shared Routes list.
                        XmlNode routeNode = doc.SelectSingleNode("//configuration/routes");
                        foreach (XmlElement rn in routeNode.ChildNodes)
                        {
                            RoutePath route = new RoutePath()
                            {
                                Route = rn.GetAttribute("id"),
                                Path = rn.GetAttribute("path")
                            };
                            // Only a route longer than RoutingDigits is cut, and only when
                            // RoutingDigits is at least 4. For example, id "12345678901" with 10
                            // digits gives start 1 and route "2345678901".
                            if (q.RoutingDigits >= 4 && route.Route.Length > q.RoutingDigits)
                            {
                                // truncate route to routing digits
                                int start = route.Route.Length - q.RoutingDigits;
                                route.Route = route.Route.Substring(start);
                            }
                            _log.Info("adding route: " + route.Route + " => " + route.Path);
                            Routes.Add(route);
                        }
                        if (Routes.Count > 0)
                        {
                            _log.Info("routes added: " + Routes.Count);
                        }
                    }
                    if (q.Path != null)
                    {
                        q.Path = q.Path.Replace("{default}", Configuration.DefaultPath);
                    }
                    // Only the exact values "send" and "receive" set Type. Other values leave it
                    // unassigned by this code. Format, Pattern and Attachment get their defaults
                    // only for receive queues.
                    string value = GetValue(n, "type");
                    if (value == "send")
                    {
                        q.Type = QueueType.Send;
                    }
                    else if (value == "receive")
                    {
                        q.Type = QueueType.Receive;
                        q.Format = GetValue(n, "format") ?? "xml";
                        q.Pattern = GetValue(n, "pattern") ?? "{id}.xml";
                        q.Attachment = GetValue(n, "attachment") ?? "tiff";
                    }
                    q.Notifications = new List<Models.Notification>();
                    string s = GetValue(n, "notification");
                    if (s != null)
                    {
                        // Ids are split on commas without trimming, so "a, b" matches "a" but not
                        // "b". The result follows the order of the Notifications list, and the
                        // break adds each notification at most once.
                        string[] items = s.Split(',');
                        foreach (Models.Notification notification in Notifications)
                        {
                            foreach (string name in items)
                            {
                                if (name == notification.Id)
                                {
                                    if (_log.IsDebugEnabled)
                                    {
                                        _log.Debug("binding " + name + " to queue " + q.Path);
                                    }
                                    q.Notifications.Add(notification);
                                    break;
                                }
                            }
                        }
                    }
                    Queues.Add(q);
                }
            }
            catch (Exception ex)
            {
                _log.Error("error loading configuration: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The file is saved only when both steps succeed. If the account element lacks a user or
        /// password child, the indexer returns null and the write throws before Save, so the file
        /// stays unchanged. Errors are written to the console, not to the log.
        /// </summary>
        public static void SetAccount(string user, string password)
        {
            try
            {
                var doc = new XmlDocument();
                // Keeps the file's existing whitespace when it is saved back.
                doc.PreserveWhitespace = true;
                doc.Load(Configuration.ConfigurationFile);

                XmlNode node = doc.SelectSingleNode("//configuration/account");
                if (node != null)
                {
                    ProtectedStore ps = new ProtectedStore();
                    node["user"].InnerText = user;
                    node["password"].InnerText = ps.Encrypt(password);
                }
                doc.Save(Configuration.ConfigurationFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error loading configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the IntegrationService logger category, so configuration messages appear under the
        /// service's name.
        /// </summary>
        static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(IntegrationService));

    }
}
