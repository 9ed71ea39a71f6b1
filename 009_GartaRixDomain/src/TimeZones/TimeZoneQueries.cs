/*
 * Reads time zones from the database through an IConnectionFactory. The account and device lookups
 * share GetTimeZoneAsync, which runs one SQL text and maps only the first row, while
 * GetAllTimeZonesAsync streams every row lazily. MapDataReaderToTimeZone turns the current reader
 * row into a TimeZone for both paths. Connection, command and reader are disposed when each method
 * returns or the enumeration ends.
 */
using System.Data;
using System.Runtime.CompilerServices;
using GartaRix.Data;

namespace GartaRix.Domain.TimeZones;

internal static class TimeZoneQueries
{
    /// <summary>
    /// The union adds the UTC row with Order 2 after the account's own zone with Order 1, so
    /// sorting by Order puts the account's zone first and UTC serves as fallback. Example: account
    /// 7 with zone 12 yields zone 12 then UTC; an unknown account yields only UTC, or nothing if no
    /// row matches the UTC filter.
    /// </summary>
    internal const string BY_ACCOUNT_SQL = @"
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 1 as [Order]
                    from TimeZones tz
	                inner join EfaxAccounts a on tz.TimeZoneId = a.TimeZoneID
	                where a.AccountId = @accountId
	                union
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 2 as [Order]
                    from TimeZones tz
					where tz.Name = 'UTC' and tz.IanaId = 'Etc/GMT'
					order by [Order]";
    /// <summary>
    /// Same shape as the account query, keyed on the device's zone, with UTC as fallback.
    /// </summary>
    internal const string BY_DEVICE_SQL = @"
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 1 as [Order]
                    from TimeZones tz
	                inner join EfaxDevices d on tz.TimeZoneId = d.TimeZoneID
	                where d.DeviceId = @deviceId
                    union
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 2 as [Order]
                    from TimeZones tz
					where tz.Name = 'UTC' and tz.IanaId = 'Etc/GMT'
                    order by [Order]
	                ";

    internal const string ALL_SQL =
        @"SELECT TimeZoneId, IanaId, MicrosoftId, Name, UtcOffset, CountryCode, Include, Abbreviation, AbbreviationDst FROM TimeZones";

    internal static Task<TimeZone?> GetTimeZoneByAccountIdAsync(this IConnectionFactory connectionFactory,
        int accountId,
        CancellationToken cancellationToken = default)
    {
        return connectionFactory.GetTimeZoneAsync(
            BY_ACCOUNT_SQL,
            accountId: accountId,
            cancellationToken: cancellationToken);
    }

    internal static Task<TimeZone?> GetTimeZoneByDeviceIdAsync(this IConnectionFactory connectionFactory,
        int deviceId,
        CancellationToken cancellationToken = default)
    {
        return connectionFactory.GetTimeZoneAsync(
            BY_DEVICE_SQL,
            deviceId: deviceId,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Rows are mapped one at a time as the caller iterates. The explicit check ends the sequence
    /// without an exception when cancellation is seen after a read, and that row is not yielded.
    /// </summary>
    internal static async IAsyncEnumerable<TimeZone> GetAllTimeZonesAsync(this IConnectionFactory connectionFactory,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var cn = await connectionFactory.GetConnectionAsync(cancellationToken: cancellationToken);
        using var cmd = cn.CreateCommand();
        cmd.CommandText = ALL_SQL;
        using var reader = await connectionFactory.CommandOperations.ExecuteReaderAsync(
            cmd,
            CommandBehavior.Default,
            cancellationToken);
        while (true)
        {
            if (!await connectionFactory.DataReaderOperations.ReadAsync(reader, cancellationToken))
            {
                yield break;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            yield return MapDataReaderToTimeZone(reader);
        }
    }

    /// <summary>
    /// Relies on the column names all three queries select; the extra Order column in the lookups
    /// is not read. Only AbbreviationDst is read as nullable.
    /// </summary>
    internal static TimeZone MapDataReaderToTimeZone(this IDataReader reader)
    {
        return new TimeZone
        {
            Id = reader.Get<int>("TimeZoneId"),
            IanaId = reader.Get<string>("IanaId"),
            MicrosoftId = reader.Get<string>("MicrosoftId"),
            Name = reader.Get<string>("Name"),
            UtcOffset = reader.Get<int>("UtcOffset"),
            CountryCode = reader.Get<string>("CountryCode"),
            Include = reader.Get<bool>("Include"),
            Abbreviation = reader.Get<string>("Abbreviation"),
            AbbreviationDst = reader.Get<string?>("AbbreviationDst")
        };
    }

    private static async Task<TimeZone?> GetTimeZoneAsync(this IConnectionFactory connectionFactory, string sql,
        int? accountId = default,
        int? deviceId = default,
        CancellationToken cancellationToken = default)
    {
        using var cn = await connectionFactory.GetConnectionAsync(cancellationToken: cancellationToken);
        using var cmd = cn.CreateCommand(sql);
        // Both parameters are added on every call, the unused one null, because this one path
        // serves both SQL texts and each text names only its own parameter.
        cmd.AddParameter("@deviceId", deviceId)
            .AddParameter("@accountId", accountId)
            ;

        using var reader = await connectionFactory.CommandOperations.ExecuteReaderAsync(
            cmd,
            CommandBehavior.Default,
            cancellationToken);

        TimeZone? tz = null;
        // Only the first row is read; thanks to the Order sort it is the own zone when one exists,
        // otherwise UTC, and null when no row comes back.
        if (await connectionFactory.DataReaderOperations.ReadAsync(reader, cancellationToken))
        {
            tz = MapDataReaderToTimeZone(reader);
        }

        return tz;
    }
}
