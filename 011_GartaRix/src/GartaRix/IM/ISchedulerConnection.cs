using System.Collections.Generic;
using GartaRix.Web.Rest;
using FaxResult = GartaRix.Client.FaxResult;

namespace GartaRix.IM
{
    /// <summary>
    /// Contract only; it states no ordering, but SetServiceyUrl and SetCredentials take no result,
    /// so callers presumably set them before Start, which reports success as a bool.
    /// GetUnreadFaxList takes a count, typically from GetUnreadFaxCount.
    /// </summary>
    public interface ISchedulerConnection
    {
        // start Scheduler connection service
        bool Start();
        // stop Scheduler connection service
        void Stop();
        // Set the Service Interface URL
        void SetServiceyUrl(string url);
        // Set the Authenticalted User Credentials
        void SetCredentials(string user, string password);
        // Get Authenticated Account Info
        FaxAccount GetFaxAccount();
        // Send a Fax
        FaxResult SendFax(FaxSend fax);
        // Get Status of a Sent Fax  
        FaxStatus GetFaxStatus(string id);
        // Get Unread Fax Count
        int GetUnreadFaxCount();
        // Receive Unread Faxes List
        List<FaxReceive> GetUnreadFaxList(int count);
        // Receive a known Received Fax
        FaxReceive GetFax(string id);
        // Mark a known Received Fax has having been Received
        bool MarkFaxReceived(string id);
    }
}
