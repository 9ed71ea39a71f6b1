/*
 * Registers background task executors into the service collection it wraps, each as a singleton
 * BackgroundTasksExecutor, and returns itself for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GartaRix.Threading
{
    public class BackgroundTasksBuilder
    {
        public BackgroundTasksBuilder(IServiceCollection serviceCollection)
        {
            Services = serviceCollection;
        }

        protected IServiceCollection Services { get; }


        public BackgroundTasksBuilder AddExecutor<TExecutor>() where TExecutor : BackgroundTasksExecutor
        {
            // Uses AddSingleton rather than TryAdd, so every call adds another registration;
            // resolving one executor gets the last one, while resolving them all gets each.
            Services.AddSingleton<BackgroundTasksExecutor, TExecutor>();
            return this;
        }

        public BackgroundTasksBuilder AddExecutor<TExecutor>(TExecutor instance) where TExecutor : BackgroundTasksExecutor
        {
            Services.AddSingleton<BackgroundTasksExecutor>(instance);

            return this;
        }

        /// <summary>
        /// The factory runs once, on the first resolution of the executor.
        /// </summary>
        public BackgroundTasksBuilder AddExecutor<TExecutor>(Func<IServiceProvider, TExecutor> instanceFactory) where TExecutor : BackgroundTasksExecutor
        {
            Services.AddSingleton<BackgroundTasksExecutor>(instanceFactory);
            return this;
        }
        
    }
}
