/*
 * Records service alerts through a ServiceAlert repository, in an awaited form and a blocking form
 * that build the same record, stamp it with the current UTC time and discard any exception from
 * the insert.
 */
using GartaRix.Data;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service.Extensions
{
    public static class DataExtensions
    {
        /// <summary>
        /// The insert is awaited inside the try, so a failed insert leaves no alert and nothing
        /// reaches the caller.
        /// </summary>
        public static async Task CreateAlertAsync(this IAsyncRepository<ServiceAlert> alerts, ServiceAlertType type, string message, int serviceId, bool unread = true)
        {
            try
            {
                await alerts.InsertAsync(new ServiceAlert
                {
                    Type = type,
                    Message = message,
                    Unread = unread,
                    ServiceId = serviceId,
                    CreatedOn = DateTime.UtcNow
                });
            }
            catch { }
        }

        /// <summary>
        /// Builds the same record with the same unread default as CreateAlertAsync but calls the
        /// blocking Insert.
        /// </summary>
        public static void CreateAlert(this IAsyncRepository<ServiceAlert> alerts, ServiceAlertType type, string message, int serviceId, bool unread = true)
        {
            try
            { 
                alerts.Insert(new ServiceAlert
                {
                    Type = type,
                    Message = message,
                    Unread = unread,
                    ServiceId = serviceId,
                    CreatedOn = DateTime.UtcNow
                });
            }
            catch { }
        }
    }
}
