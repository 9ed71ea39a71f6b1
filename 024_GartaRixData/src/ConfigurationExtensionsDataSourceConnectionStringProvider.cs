using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace GartaRix.Data
{
    /// <summary>
    /// Using an <see cref="IConfiguration" /> implementation whose keys are determined by <see cref="IDataSource.ConfigKey" />.
    /// </summary>
    public class ConfigurationExtensionsDataSourceConnectionStringProvider : IDataSourceConnectionStringProvider
    {
        private readonly IConfiguration _configuration;
        private readonly IOptionsMonitor<ConfigurationExtensionsDataSourceConnectionStringProviderOptions> _options;

        public ConfigurationExtensionsDataSourceConnectionStringProvider(IOptionsMonitor<ConfigurationExtensionsDataSourceConnectionStringProviderOptions> options, IConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <inheritdoc />
        public string GetConnectionStringFor(DataSource dataSource)
        {
            // A null data source or a null ConnectionStringName falls back to the configured
            // default name. GetConnectionString reads the "ConnectionStrings" section and returns
            // null for an unknown name.
            var connectionStringName = dataSource?.ConnectionStringName ?? _options.CurrentValue.DefaultConnectionStringName;
            return _configuration.GetConnectionString(connectionStringName);
        }
    }

    /// <summary>
    /// Options for <see cref="ConfigurationExtensionsDataSourceConnectionStringProvider" />.
    /// </summary>
    public class ConfigurationExtensionsDataSourceConnectionStringProviderOptions
    {
        /// <summary>
        /// Default connection string name to us when <see cref="DataSource.Default" /> specified
        /// and when the data source <see cref="DataSource.ConnectionStringName" /> not set.
        /// </summary>
        public string DefaultConnectionStringName { get; set; }
    }
}
