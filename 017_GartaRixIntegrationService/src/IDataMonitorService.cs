/*
 * Reports asynchronously whether the data monitor is online.
 */
using System.Threading.Tasks;

namespace GartaRix.Integration.Service
{
    public interface IDataMonitorService
    {
        Task<bool> IsOnlineAsync();
    }
}
