/*
 * Reports channel counts and the online state, and looks up a fax's status by its Guid.
 */
using System;
using System.Threading.Tasks;
using GartaRix.Client;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service
{
    public interface ISchedulerService
    {
        int TotalChannels { get; }
        int MaxChannels { get; }
        OnlineState OnlineState { get; }
        void Update();
        Task<FaxStatus> GetFaxStatusAsync(Guid id);
    }
}
