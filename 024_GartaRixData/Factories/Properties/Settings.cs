/*
 * Exposes the data factories' connection string, read as an application-scoped setting.
 */
namespace GartaRix.Data.Properties
{
    /// <summary>
    /// Settings of the data factories, from applicationSettings/GartaRix.Data.Properties.Settings
    /// of the program's configuration file.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance, so threads can read it concurrently.
        /// </summary>
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default value applies when the configuration file gives no value.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValue("Data Source=(local);Initial Catalog=GartaRix;Integrated Security=True")]
        public string GartaRixConnectionString
        {
            get { return (string)this["GartaRixConnectionString"]; }
        }
    }
}
