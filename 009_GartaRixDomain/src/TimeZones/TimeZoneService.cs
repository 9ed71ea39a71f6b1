/*
 * Exposes the time zone lookups through ITimeZoneService by forwarding each call, with the stored
 * connection factory, to the TimeZoneQueries extension methods, which hold the query logic.
 */
using GartaRix.Data;

namespace GartaRix.Domain.TimeZones;

public class TimeZoneService : ITimeZoneService
{
    private readonly IConnectionFactory _connectionFactory;

    public TimeZoneService(IConnectionFactory connectionFactory)
    {
        // A null factory is rejected here rather than failing on the first query.
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
    }

    public Task<TimeZone?> GetTimeZoneByAccountIdAsync(int accountId, CancellationToken cancellationToken = default) =>
        _connectionFactory.GetTimeZoneByAccountIdAsync(accountId, cancellationToken);

    public Task<TimeZone?> GetTimeZoneByDeviceIdAsync(int deviceId,
        CancellationToken cancellationToken = default) =>
        _connectionFactory.GetTimeZoneByDeviceIdAsync(deviceId, cancellationToken);

    public IAsyncEnumerable<TimeZone> GetAllTimeZonesAsync(CancellationToken cancellationToken = default) =>
        _connectionFactory.GetAllTimeZonesAsync(cancellationToken);
}
