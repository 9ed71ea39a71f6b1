using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Data;

/// <summary>
/// Registers the parts of the data layer (repositories, bulk processors, the connection factory
/// and its operations) on a service collection.
/// </summary>
public class DataAccessBuilder
{
    public DataAccessBuilder(IServiceCollection services)
    {
        Services = services ?? throw new ArgumentNullException(nameof(services));
    }

    public IServiceCollection Services { get; }

    /// <summary>
    /// The first type serves IRepository&lt;T&gt; and IAsyncRepository&lt;T&gt;, the second the
    /// keyed IRepository&lt;T, TKey&gt; and IAsyncRepository&lt;T, TKey&gt;.
    /// </summary>
    public DataAccessBuilder AddRepository(Type repositoryType, Type keyedRepositoryType)
    {
        Services.AddTransient(typeof(IRepository<>), repositoryType);
        Services.AddTransient(typeof(IAsyncRepository<>), repositoryType);
        Services.AddTransient(typeof(IRepository<,>), keyedRepositoryType);
        Services.AddTransient(typeof(IAsyncRepository<,>), keyedRepositoryType);
        return this;
    }

    public DataAccessBuilder AddBulkProcessor(Type bulkProcessorType)
    {
        Services.AddTransient(typeof(IBulkProcessor<>), bulkProcessorType);
        return this;
    }

    public DataAccessBuilder AddConnectionFactory<T>() where T : class, IConnectionFactory
    {
        Services.AddSingleton<IConnectionFactory, T>();
        return this;
    }

    public DataAccessBuilder AddCommandOperations<T>() where T : class, ICommandOperations
    {
        Services.AddSingleton<ICommandOperations, T>();
        return this;
    }

    public DataAccessBuilder AddDataReaderOperations<T>() where T : class, IDataReaderOperations
    {
        Services.AddSingleton<IDataReaderOperations, T>();
        return this;
    }
}
