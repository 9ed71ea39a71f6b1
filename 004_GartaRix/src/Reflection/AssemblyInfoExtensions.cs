/*
 * Reads version strings from an assembly: the version in its name, and the file and informational
 * versions from their attributes.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GartaRix.Reflection
{
    public static class AssemblyInfoExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetAssemblyVersion(this Assembly assembly) => assembly.GetName().Version.ToString();

        /// <summary>
        /// Returns null when the assembly carries no AssemblyFileVersionAttribute; the
        /// informational variant below behaves the same way with its own attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetFileVersion(this Assembly assembly) =>
            assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetInformationalVersion(this Assembly assembly) =>
            assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
    }
}
