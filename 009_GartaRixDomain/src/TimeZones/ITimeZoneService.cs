/*
 * Looks up the time zone of an account or a device, and streams every time zone as an
 * IAsyncEnumerable for consumption with await foreach.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Domain.TimeZones
{
	public interface ITimeZoneService
    {
        Task<TimeZone> GetTimeZoneByAccountIdAsync(int accountId, CancellationToken cancellationToken = default);

        Task<TimeZone> GetTimeZoneByDeviceIdAsync(int deviceId, CancellationToken cancellationToken = default);

        IAsyncEnumerable<TimeZone> GetAllTimeZonesAsync(CancellationToken cancellationToken = default);
    }
}
