/*
 * Hosts an ASP.NET Core web app on Kestrel, set up for both Windows service and systemd hosting.
 * On first run it seeds the settings file from a base copy. Main then loops: each pass builds and
 * runs a fresh host. RestartService sets the shared restart flag and cancels the shared token,
 * which stops the running host so Main starts a new one.
 */
using Serilog;
using System;
using System.IO;
using System.Threading;
using System.Net.Security;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog.Events;

namespace GartaRix.Integration.Service
{
    public class Program
    {
        private static CancellationTokenSource _cts;
        private static bool _restart;

        public static async Task Main(string[] args)
        {
            if (!File.Exists(Constants.SettingsFile))
            {
                var settingsDir = Path.GetDirectoryName(Constants.SettingsFile);
                if (!Directory.Exists(settingsDir))
                {
                    Directory.CreateDirectory(settingsDir);
                }

                File.Copy(Constants.BaseSettingsFile, Constants.SettingsFile);
            }

            while (true)
            {
                // The loop ends after any pass that finishes without RestartService having set the
                // flag.
                await StartService(args);
                if (!_restart)
                {
                    break;
                }
                await Task.Delay(2000);
            }
        }

        private static async Task StartService(string[] args)
        {
            try
            {
                // Clearing the flag here means a later normal shutdown ends Main's loop.
                _restart = false;
                _cts = new CancellationTokenSource();
                await CreateHostBuilder(args)
                    .Build()
                    .RunAsync(_cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                // A cancelled run can end with this exception; catching it lets Main decide
                // whether to restart.
                Console.WriteLine($"start service: {ex.Message}");
            }
        }

        public static void RestartService()
        {
            _restart = true;
            _cts.Cancel();
        }

        static IHostBuilder CreateHostBuilder(string[] args)
            => Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(config =>
                {
                    // The settings file's appsettings.json is optional and reloads on change. It
                    // is added after the defaults, so its values override theirs.
                    if (!Constants.BaseSettingsFile.Equals(Constants.SettingsFile))
                    {
                        config.SetBasePath(Path.GetDirectoryName(Constants.SettingsFile));
                        config.AddJsonFile("appsettings.json", true, true);
                    }
                })
                .UseWindowsService()
                .UseSystemd()
                .UseSerilog()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseKestrel();
                    webBuilder.UseStartup<Startup>();
                });
    }
}
