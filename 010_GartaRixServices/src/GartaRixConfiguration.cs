/*
 * Reads gartarix.config from the application base directory into three settings groups plus
 * IsDevice. Load parses the file with XmlDocument and copies the attributes of the first service,
 * proxy and telephony elements. It returns a bool, logging a warning when the file is absent and
 * an error when parsing throws. The settings objects are created with the instance, so callers can
 * read them even when Load fails.
 */
using System;
using System.IO;
using System.Xml;

namespace GartaRix.Services
{
    /// <summary>
    /// Settings of the cloud driver, read from gartarix.config beside the program:
    /// <code>
    /// &lt;gartarix&gt;
    ///   &lt;service url="" apikey="" account="" user="" password="" id="" device="false" /&gt;
    ///   &lt;proxy url="" bypasslocal="false" usedefault="false" user="" password="" /&gt;
    ///   &lt;telephony emulation="0" callerid="" /&gt;
    /// &lt;/gartarix&gt;
    /// </code>
    /// A missing file or element leaves the defaults (null strings, false, 0).
    /// </summary>
    public class GartaRixConfiguration
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(GartaRixConfiguration));

        public class ServiceSettings
        {
            public string Url;
            public string ApiKey;
            public string Account;
            public string User;
            public string Password;
            public string Id;
        }

        public class ProxySettings
        {
            public string Url;
            public bool BypassLocal;
            public bool UseDefault;
            public string User;
            public string Password;
        }

        public class TelephonySettings
        {
            public int Emulation;
            public string CallerId;
        }

        public ServiceSettings Service = new ServiceSettings();
        public ProxySettings Proxy = new ProxySettings();
        public TelephonySettings Telephony = new TelephonySettings();

        /// <summary>
        /// The login is a device's: the driver then works a single channel.
        /// </summary>
        public bool IsDevice;

        public string FileName
        {
            // Resolved against the AppDomain base directory, not the working directory, so the
            // file is found however the process was started.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gartarix.config"); }
        }

        public bool Load()
        {
            // An absent file returns false without touching any field.
            if (!File.Exists(FileName))
            {
                _log.Warn("configuration not found: " + FileName);
                return false;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FileName);

                XmlElement service = doc.SelectSingleNode("/gartarix/service") as XmlElement;
                if (service != null)
                {
                    // GetAttribute returns an empty string, not null, for an absent attribute, so
                    // an element without url leaves Url empty rather than null.
                    Service.Url = service.GetAttribute("url");
                    Service.ApiKey = service.GetAttribute("apikey");
                    Service.Account = service.GetAttribute("account");
                    Service.User = service.GetAttribute("user");
                    Service.Password = service.GetAttribute("password");
                    Service.Id = service.GetAttribute("id");
                    // Flags match only the exact lowercase text "true"; "True" or "1" read as
                    // false.
                    IsDevice = service.GetAttribute("device") == "true";
                }
                XmlElement proxy = doc.SelectSingleNode("/gartarix/proxy") as XmlElement;
                if (proxy != null)
                {
                    Proxy.Url = proxy.GetAttribute("url");
                    Proxy.BypassLocal = proxy.GetAttribute("bypasslocal") == "true";
                    Proxy.UseDefault = proxy.GetAttribute("usedefault") == "true";
                    Proxy.User = proxy.GetAttribute("user");
                    Proxy.Password = proxy.GetAttribute("password");
                }
                XmlElement telephony = doc.SelectSingleNode("/gartarix/telephony") as XmlElement;
                if (telephony != null)
                {
                    // A missing or non-numeric value makes TryParse store 0 in Emulation.
                    int.TryParse(telephony.GetAttribute("emulation"), out Telephony.Emulation);
                    Telephony.CallerId = telephony.GetAttribute("callerid");
                }
            }
            catch (Exception ex)
            {
                // A malformed file is logged by its exception message only and reported as false.
                _log.Error("configuration: " + ex.Message);
                return false;
            }
            return true;
        }
    }
}
