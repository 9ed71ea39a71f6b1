/*
 * Builds a new SystemProcess for each start settings object it is given.
 */
using System.Diagnostics;

namespace GartaRix.Diagnostics
{
    public class SystemProcessFactory : IProcessFactory
    {
        public IProcess CreateProcess(ProcessStartInfo startInfo)
        {
            return new SystemProcess(startInfo);
        }
    }
}
