/*
 * Registers the data access services around a default data source. The configuration-based
 * connection string provider gets the default connection string name through options; that
 * provider and the transaction manager are added as singletons, and the data source itself is
 * registered as a singleton instance. It also sets a process-wide default on DataSource, so the
 * last call wins, and returns a builder over the same collection for further setup.
 */
using System.Collections.Concurrent;


using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Data
{
    public static class ServiceCollectionExtensions
    {
        public static DataAccessBuilder AddDataAccess(
            this IServiceCollection serviceCollection,
            string defaultConnectionStringName
        ) {
            var defaultDataSource = new DataSource(defaultConnectionStringName, false);
            return AddDataAccess(serviceCollection, defaultDataSource);
        }

        public static DataAccessBuilder AddDataAccess(
            this IServiceCollection serviceCollection,
            DataSource defaultDataSource
        ) {
            // The option is set by a callback that runs when the options are resolved, using the
            // data source captured here.
            serviceCollection.Configure<ConfigurationExtensionsDataSourceConnectionStringProviderOptions>(opts => {
                opts.DefaultConnectionStringName
                    = defaultDataSource.ConnectionStringName;
            });
            serviceCollection.AddSingleton<IDataSourceConnectionStringProvider, ConfigurationExtensionsDataSourceConnectionStringProvider>();
            serviceCollection.AddSingleton<ITransactionManager, TransactionManager>();
            serviceCollection.AddSingleton<DataSource>(defaultDataSource);
            
            // This static default takes effect as soon as registration runs, before any service
            // provider is built.
            DataSource.SetDefaultDataSource(defaultDataSource);
            
            return new DataAccessBuilder(serviceCollection);
        }
    }
}
