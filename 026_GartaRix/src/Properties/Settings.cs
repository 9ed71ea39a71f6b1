using System.Configuration;

namespace GartaRix.Properties
{
    /// <summary>
    /// Settings of the fax connector, from applicationSettings/GartaRix.Properties.Settings of
    /// FaxConnector.exe.config; the defaults below stand where a setting is absent.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public int ConnectorId { get { return (int)this["ConnectorId"]; } }

        /// <summary>
        /// Seconds between outbox checks (15 to 300).
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("30")]
        public int Interval { get { return (int)this["Interval"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public int DialAttempts { get { return (int)this["DialAttempts"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("32")]
        public int ThrottleSize { get { return (int)this["ThrottleSize"]; } }

        /// <summary>
        /// Milliseconds of the pause after ThrottleSize submits.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("1000")]
        public int ThrottleDelay { get { return (int)this["ThrottleDelay"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int ResumeThreshold { get { return (int)this["ResumeThreshold"]; } }

        [ApplicationScopedSetting, SpecialSetting(SpecialSetting.ConnectionString)]
        [DefaultSettingValue("Data Source=(local);Initial Catalog=GartaRix;Integrated Security=True")]
        public string GartaRixConnectionString { get { return (string)this["GartaRixConnectionString"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public int CountryCode { get { return (int)this["CountryCode"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string RegExp { get { return (string)this["RegExp"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string RegExpFormat { get { return (string)this["RegExpFormat"]; } }

        /// <summary>
        /// True: outbox changes come by SQL Server query notification; false: by UDP broadcast.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool ServiceBroker { get { return (bool)this["ServiceBroker"]; } }

        /// <summary>
        /// 1 takes the next job of any queue, other values the next job of the work queue.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int FetchMode { get { return (int)this["FetchMode"]; } }

        /// <summary>
        /// A WelsaRix.Common.FaxDriverType: 0 Boston, 1 FaxBack, 2 Monopond, 3 WORLDOX, 4 GartaRix.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("4")]
        public int FaxDriver { get { return (int)this["FaxDriver"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("60")]
        public int DialTimeout { get { return (int)this["DialTimeout"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool ForceE164 { get { return (bool)this["ForceE164"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int FilterDigits { get { return (int)this["FilterDigits"]; } }

        /// <summary>
        /// A DialModes value.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int DialMode { get { return (int)this["DialMode"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string Header { get { return (string)this["Header"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("0")]
        public int CallerIdMode { get { return (int)this["CallerIdMode"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("")]
        public string CallerId { get { return (string)this["CallerId"]; } }
    }
}
