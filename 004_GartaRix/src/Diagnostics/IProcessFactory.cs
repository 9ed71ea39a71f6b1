/*
 * Creates process wrappers from start settings.
 */
using System.Diagnostics;

namespace GartaRix.Diagnostics
{
    public interface IProcessFactory
    {
        IProcess CreateProcess(ProcessStartInfo startInfo);
    }
}
