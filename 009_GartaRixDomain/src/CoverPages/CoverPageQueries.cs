/*
 * Reads cover page data from the database as extension methods on IConnectionFactory. The account
 * and device lookups each supply a time zone query to a shared private helper. The helper appends
 * a call to the cover page stored procedure, so one command returns two result sets: the time zone
 * first, then the cover page id. Template bytes for a cover page id are fetched separately by id.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Domain.CoverPages
{
    using Data;
    using TimeZones;

    internal static class CoverPageQueries
    {
        /// <summary>
        /// Returns the Template column of the matching EfaxCoverPage row, or null when no row has
        /// this id.
        /// </summary>
        public static async Task<byte[]> GetCoverPageTemplateByIdAsync(this IConnectionFactory connectionFactory, Guid coverPageId, CancellationToken cancellationToken = default)
        {
            using IDbConnection cn = await connectionFactory.GetConnectionAsync(cancellationToken: cancellationToken);
            using IDbCommand cmd = cn.CreateCommand("SELECT Template FROM EfaxCoverPage WHERE Id = @id");
            cmd.AddParameter("@id", coverPageId);

            using IDataReader reader = await connectionFactory.CommandOperations.ExecuteReaderAsync(cmd, CommandBehavior.Default, cancellationToken);

            if (await connectionFactory.DataReaderOperations.ReadAsync(reader, cancellationToken)) return reader.Get<byte[]>("Template")!;

            return null;
        }

        public static Task<(TimeZone TimeZone, Guid CoverPageId)> GetTimeZoneAndCoverPageIdByAccountId(this IConnectionFactory connectionFactory, int accountId, CancellationToken cancellationToken = default) => connectionFactory.GetTimeZoneAndCoverPageIdAsync(@"
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 1 as [Order]
                    from TimeZones tz
	                inner join EfaxAccounts a on tz.TimeZoneId = a.TimeZoneID
	                where a.AccountId = @accountId
	                union
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 2 as [Order]
                    from TimeZones tz
					where tz.Name = 'UTC' and tz.IanaId = 'Etc/GMT'
					order by [Order]", accountId, cancellationToken: cancellationToken);

        public static Task<(TimeZone TimeZone, Guid CoverPageId)> GetTimeZoneAndCoverPageIdByDeviceId(this IConnectionFactory connectionFactory, int deviceId, CancellationToken cancellationToken = default) => connectionFactory.GetTimeZoneAndCoverPageIdAsync(@"
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 1 as [Order]
                    from TimeZones tz
	                inner join EfaxDevices d on tz.TimeZoneId = d.TimeZoneID
	                where d.DeviceId = @deviceId
                    union
                    select tz.TimeZoneId, tz.IanaId, tz.MicrosoftId, tz.Name, tz.UtcOffset, tz.CountryCode, tz.Include, tz.Abbreviation, tz.AbbreviationDst, 2 as [Order]
                    from TimeZones tz
					where tz.Name = 'UTC' and tz.IanaId = 'Etc/GMT'
                    order by [Order]
	                ", deviceId: deviceId, cancellationToken: cancellationToken);

        // execute the provided query, and the get cover page sp
        private static async Task<(TimeZone TimeZone, Guid CoverPageId)> GetTimeZoneAndCoverPageIdAsync(this IConnectionFactory connectionFactory, string sql, int? accountId = default, int? deviceId = default, CancellationToken cancellationToken = default)
        {
            using IDbConnection cn = await connectionFactory.GetConnectionAsync(cancellationToken: cancellationToken);
            using IDbCommand cmd = cn.CreateCommand(sql + ";exec sp_CoverPage_Get @DeviceId, @AccountId, 0;");
            // Both parameters are always added because the appended procedure call names both,
            // even though one of them is null on each lookup.
            cmd.AddParameter("@DeviceId", deviceId).AddParameter("@AccountId", accountId);

            using IDataReader reader = await connectionFactory.CommandOperations.ExecuteReaderAsync(cmd, CommandBehavior.Default, cancellationToken);

            TimeZone timeZone = null!;
            Guid coverPageId = Guid.Empty;

            // If the first result set is empty, the time zone stays null.
            if (await connectionFactory.DataReaderOperations.ReadAsync(reader, cancellationToken)) timeZone = reader.MapDataReaderToTimeZone(); // timezone of the device or account

            // Skips any rows left in the time zone result set, such as the UTC fallback row, and
            // moves to the procedure's result set.
            await connectionFactory.DataReaderOperations.NextResultAsync(reader, cancellationToken);

            // Only the first row's id is used; with no row, the id stays Guid.Empty.
            if (await connectionFactory.DataReaderOperations.ReadAsync(reader, cancellationToken)) coverPageId = reader.Get<Guid>("id"); // coverpage document of the device or account

            return (timeZone, coverPageId);
        }
    }
}
