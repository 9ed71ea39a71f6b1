/*
 * Entry point for background tasks: registers the options delegate and returns a builder over the
 * same collection, on which executors are then added.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GartaRix.Threading
{
    public static class BackgroundTasksExecutorServiceCollectionExtensions
    {
        public static BackgroundTasksBuilder AddBackgroundTasks(this IServiceCollection serviceCollection, Action<BackgroundTasksExecutorOptions> optionsBuilder)
        {
            serviceCollection.Configure(optionsBuilder);

            return new BackgroundTasksBuilder(serviceCollection);
        }
    }
}
