/*
 * Holds the concurrency limit that executors read through their Options property; it is zero
 * unless the configure delegate sets it.
 */
namespace GartaRix.Threading
{
    public class BackgroundTasksExecutorOptions
    {
        public int MaxConcurrentOperations { get; set; }
    }
}
