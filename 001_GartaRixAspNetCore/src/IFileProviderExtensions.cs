/*
 * Adds a file provider over the resources embedded in this library's assembly, so those files sit
 * alongside the host's own providers.
 */
using Microsoft.Extensions.FileProviders;
using System.Collections.Generic;

namespace GartaRix.AspNetCore
{
    public static class IFileProviderExtensions
    {
        public static void AddViewComponentsProvider(this IList<IFileProvider> fileProviders)
        {
            fileProviders.Add(new EmbeddedFileProvider(typeof(IFileProviderExtensions).Assembly));
        }
    }
}
