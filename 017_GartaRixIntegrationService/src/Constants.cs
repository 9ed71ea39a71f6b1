/*
 * Holds fixed values shared by the service and works out where its settings file lives.
 * SettingsFile picks a path on first read and caches it in _settingsFile, so later reads return
 * that same path: a shared path in a container, the common application data folder on Windows, or
 * appsettings.json in the application's base directory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GartaRix.Integration.Service
{
    public static class Constants
    {
        private static string _settingsFile;
        public const int PageSize = 10;
        public const string Purpose = "Eris.Service";
        public const string SpirePdfLicenseFile = "license.elic.xml";

        public static string BaseSettingsFile
        {
            get
            {
                return Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            }
        }
        public static string SettingsFile
        {
            get
            {
                if (_settingsFile == null)
                {
                    // The /.dockerenv check runs before the OS check, so when that file exists it
                    // wins over the Windows branch.
                    if (File.Exists("/.dockerenv"))
                    {
                        _settingsFile = "/app/shared/appsettings.json";
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GARTARIX\\ERIS")
                            .TrimEnd('\\');
                        _settingsFile = Path.Combine(path, "appsettings.json");
                    }
                    else
                    {
                        _settingsFile = Constants.BaseSettingsFile;
                    }
                }

                return _settingsFile;
            }
        }
    }
}
