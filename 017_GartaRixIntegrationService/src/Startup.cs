using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.AspNetCore;
using GartaRix.Data;
using GartaRix.Data.Dapper;
using GartaRix.Data.Mapping;
using GartaRix.Data.Mapping.Attributes;
using GartaRix.Data.Sqlite;
using GartaRix.Data.SqlServer;
using GartaRix.Imaging.iText;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using GartaRix.Serialization;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Serilog;
using Route = GartaRix.Integration.Service.Models.Route;

namespace GartaRix.Integration.Service
{
    /// <summary>
    /// Wires every service the controllers and background services inject.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Connection string name of the service database; "Database:Eris:DataProviderName" picks
        /// the provider ("sqlite" or "sqlserver").
        /// </summary>
        public const string DatabaseName = "Eris";

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
            // Program calls UseSerilog() without a logger, which writes to the static one.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            var section = Configuration.GetSection("Settings");
            var settings = section.Get<Settings>();
            services.Configure<Settings>(section);

            // Secrets in the settings file and the Configuration row are protected with these keys.
            Directory.CreateDirectory(settings.KeysFolder);
            foreach (var queue in settings.Queues)
                Directory.CreateDirectory(queue.Path);
            services.AddDataProtection()
                .PersistKeysToFileSystem(new DirectoryInfo(settings.KeysFolder))
                .SetApplicationName("Eris");

            // the views live under src/Views in this project
            // the models are written without nullable annotations: only [Required] makes a field required
            services.AddControllersWithViews(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
                .AddRazorOptions(options =>
            {
                options.ViewLocationFormats.Add("/src/Views/{1}/{0}.cshtml");
                options.ViewLocationFormats.Add("/src/Views/Shared/{0}.cshtml");
            }).AddRazorRuntimeCompilation(options => options.FileProviders.AddViewComponentsProvider()); // 001's pager view
            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
                .AddCookie(options => options.LoginPath = "/Account/Login");
            services.AddAuthorization();

            // Data layer: entity mappings from this assembly, a JSON serializer for the Dapper
            // type handlers, then Dapper and the provider named by the settings.
            ClassDescriptor.SetMappingProvider(new AttributeMappingProvider(typeof(Startup).Assembly));
            services.AddSerialization().AddSystemTextJson();
            var sqlite = "sqlite".Equals(Configuration[$"Database:{DatabaseName}:DataProviderName"], StringComparison.OrdinalIgnoreCase);
            var dataSource = new DataSource(DatabaseName, false);
            var data = services.AddDataAccess(dataSource)
                .AddDapper(options => options.DefaultDataSource = dataSource, sqlite ? Dialects.Sqlite : Dialects.SqlServer);
            if (sqlite)
                data.AddSqlite();
            else
                data.AddSqlServer();

            // Imaging: the scheduler takes the text to PDF converter.
            services.AddiTextConverters<iTextSkiaSharpPdfToTiffConverter>();

            services.AddSingleton<IDataMonitorService, DataMonitorService>();

            // Runs first among the hosted services, so the tables exist before the others start.
            services.AddHostedService<DatabaseInitializer>();
            services.AddSingleton<SchedulerService>();
            services.AddSingleton<ISchedulerService>(sp => sp.GetRequiredService<SchedulerService>());
            services.AddHostedService(sp => sp.GetRequiredService<SchedulerService>());
            // job intake: the Send queue folders to Outbox rows
            services.AddHostedService<QueueService>();
            // Inbound faxes; the scheduler hands it the push receive events. Unrouted faxes go to
            // the Receive queue, so it runs only with one.
            if (settings.Queues.Any(q => q.Type == QueueType.Receive))
            {
                services.AddSingleton<ReceiverService>();
                services.AddSingleton<IReceiverService>(sp => sp.GetRequiredService<ReceiverService>());
                services.AddHostedService(sp => sp.GetRequiredService<ReceiverService>());
            }

            if (settings.SmtpServer?.Enabled == true)
                services.AddHostedService<SmtpService>();
            if (settings.PrintServices?.Any(p => p.Type == PrinterType.Lpd && p.Enabled) == true)
                services.AddHostedService<PrintService>();
            if (settings.Sftp?.Enabled == true)
                services.AddHostedService<SftpService>();

            // The web UI endpoint comes from the "Kestrel" section; the IPP printer gets its own
            // port when enabled.
            var ipp = settings.PrintServices?.FirstOrDefault(p => p.Type == PrinterType.Ipp && p.Enabled);
            if (ipp != null)
                services.Configure<KestrelServerOptions>(options => options.Listen(IPAddress.Loopback, ipp.Port));
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseStaticFiles();
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            });
        }

        /// <summary>
        /// Creates the tables from the entity mappings and seeds the one Configuration row.
        /// </summary>
        private class DatabaseInitializer : IHostedService
        {
            private readonly IConnectionFactory _connectionFactory;
            private readonly IAsyncRepository<ServiceConfiguration> _config;
            private readonly IDataProtector _protector;

            public DatabaseInitializer(IConnectionFactory connectionFactory, IAsyncRepository<ServiceConfiguration> config, IDataProtectionProvider provider)
            {
                _connectionFactory = connectionFactory;
                _config = config;
                _protector = provider.CreateProtector(Constants.Purpose);
            }

            public async Task StartAsync(CancellationToken cancellationToken)
            {
                await _connectionFactory.ExecuteCreateTableAsync<Inbox>(DataSource.Default, cancellationToken: cancellationToken);
                await _connectionFactory.ExecuteCreateTableAsync<Outbox>(DataSource.Default, cancellationToken: cancellationToken);
                await _connectionFactory.ExecuteCreateTableAsync<SentItem>(DataSource.Default, cancellationToken: cancellationToken);
                await _connectionFactory.ExecuteCreateTableAsync<Route>(DataSource.Default, cancellationToken: cancellationToken);
                await _connectionFactory.ExecuteCreateTableAsync<ServiceAlert>(DataSource.Default, cancellationToken: cancellationToken);
                await _connectionFactory.ExecuteCreateTableAsync<ServiceConfiguration>(DataSource.Default, cancellationToken: cancellationToken);
                await _connectionFactory.ExecuteCreateTableAsync<PrintJob>(DataSource.Default, cancellationToken: cancellationToken);

                // The first start signs in as admin / password; the profile page changes both.
                if (await _config.CountAsync() == 0)
                {
                    await _config.InsertAsync(new ServiceConfiguration
                    {
                        UserName = "admin",
                        Password = _protector.TryProtect("password"),
                        CreatedOn = DateTime.UtcNow
                    });
                }

                ContentPath.Location = _config.All().First().ContentPath;
            }

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }
}
