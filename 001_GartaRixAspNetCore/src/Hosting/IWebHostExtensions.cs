/*
 * Starts InitializeAsync on each IAsyncInitializable registered with the host. The returned task
 * completes once all of them finish.
 */
using Microsoft.AspNetCore.Hosting;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GartaRix.AspNetCore.Hosting
{
    public static class IWebHostExtensions
    {
        public static Task RunInitializablesAsync(this IWebHost webHost)
            => Task.WhenAll((webHost.Services.GetService(typeof(IEnumerable<IAsyncInitializable>)) as IEnumerable<IAsyncInitializable>).Select(x => x.InitializeAsync()));
    }
}
