using System.Reflection;
using GartaRix.Integration.Service.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace GartaRix.Integration.Service.Extensions
{
    /// <summary>
    /// Settings file, file name and version helpers.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Where UpdateSettings reports errors; null logs nothing.
        /// </summary>
        public static ILogger Logger { get; set; }

        /// <summary>
        /// Writes settings as the "Settings" section of the settings file (Constants.SettingsFile
        /// when settingsFile is null), keeping the file's other sections. The configuration
        /// reloads from the changed file.
        /// </summary>
        public static bool UpdateSettings(Settings settings, string settingsFile)
        {
            settingsFile ??= Constants.SettingsFile;
            try
            {
                var root = File.Exists(settingsFile)
                    ? JObject.Parse(File.ReadAllText(settingsFile))
                    : new JObject();
                var serializer = JsonSerializer.Create(new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = { new StringEnumConverter() }
                });
                root["Settings"] = JObject.FromObject(settings, serializer);
                File.WriteAllText(settingsFile, root.ToString(Formatting.Indented));
                return true;
            }
            catch (Exception ex)
            {
                Logger?.LogError("update settings: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The path itself when no such file exists, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string UniqueFile(string path)
        {
            if (!File.Exists(path))
                return path;
            var folder = Path.GetDirectoryName(path) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            for (int i = 1; ; i++)
            {
                var candidate = Path.Combine(folder, $"{name} ({i}){ext}");
                if (!File.Exists(candidate))
                    return candidate;
            }
        }

        /// <summary>
        /// The service's version, e.g. "1.0.0".
        /// </summary>
        public static string GetVersion()
        {
            var assembly = typeof(Tools).Assembly;
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                          ?? assembly.GetName().Version?.ToString();
            // drop the "+commit" build metadata
            return version?.Split('+')[0];
        }

        /// <summary>
        /// The configured default cover page; with useBackup, the SMTP server's cover page when no
        /// default is set.
        /// </summary>
        public static string GetDefaultCoverPage(Settings settings, bool useBackup)
        {
            var coverPage = settings.DefaultCoverPage;
            if (string.IsNullOrEmpty(coverPage) && useBackup)
                coverPage = settings.SmtpServer?.DefaultCoverPage;
            return string.IsNullOrEmpty(coverPage) ? null : coverPage;
        }
    }
}
