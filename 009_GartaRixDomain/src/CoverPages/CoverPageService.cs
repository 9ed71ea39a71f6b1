/*
 * Serves cover pages for an account or a device through two cache layers. The first layer maps the
 * account or device key to its cover page id and time zone. The second maps the cover page id to
 * the template bytes, so accounts and devices sharing a cover page share one cached template. Each
 * layer has its own expiry, configured in seconds.
 */
using GartaRix.Caching;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Domain.CoverPages
{
    using Data;
    using TimeZones;

    public class CoverPageService : ICoverPageService
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IMemoryObjectCache _cache;

        private readonly CacheEntryDuration _accountDeviceCacheDuration;
        private readonly CacheEntryDuration _templateCacheDuration;

        public CoverPageService(IConnectionFactory connectionFactory, IMemoryObjectCache cache, IOptions<CoverPageCacheConfiguration> cacheOptions)
        {
            if (cacheOptions is null) throw new ArgumentNullException(nameof(cacheOptions));

            this._connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            this._cache = cache ?? throw new ArgumentNullException(nameof(cache));

            this._accountDeviceCacheDuration = new(System.TimeSpan.FromSeconds(cacheOptions.Value.AccountDeviceExpirationSeconds));
            this._templateCacheDuration = new(System.TimeSpan.FromSeconds(cacheOptions.Value.TemplateExpirationSeconds));
        }

        /// <summary>
        /// The account lookup reports deviceId 0; the device lookup below reports accountId 0.
        /// </summary>
        public Task<CoverPage> GetCoverPageByAccountAsync(int accountId, CancellationToken cancellationToken = default)
            => GetCoverPageAsync($"coverpage::account::{accountId}", accountId, 0, ct => CoverPageQueries.GetTimeZoneAndCoverPageIdByAccountId(this._connectionFactory, accountId, ct), cancellationToken);

        public Task<CoverPage> GetCoverPageByDeviceAsync(int deviceId, CancellationToken cancellationToken = default)
            => GetCoverPageAsync($"coverpage::device::{deviceId}", 0, deviceId, ct => CoverPageQueries.GetTimeZoneAndCoverPageIdByDeviceId(this._connectionFactory, deviceId, ct), cancellationToken);

        private async Task<CoverPage> GetCoverPageAsync(string cacheKey, int accountId, int deviceId, Func<CancellationToken, Task<(TimeZone TimeZone, Guid CoverPageId)>> queryTimeZoneAndCoverPageIdAsync, CancellationToken cancellationToken = default)
        {
            const string CoverPageKey = "coverpage::{0}";

            // Runs the database query only when the key is missing, passing this call's
            // cancellation token.
            var cacheEntry = await this._cache.GetOrAddAsync(cacheKey, this._accountDeviceCacheDuration, async () =>
            {
                var (timeZone, coverPageId) = await queryTimeZoneAndCoverPageIdAsync(cancellationToken);

                return new CacheEntry(accountId, deviceId, coverPageId, timeZone);
            });

            // Keyed by cover page id alone, so the template is read once per id and reused across
            // accounts and devices until the template expiry.
            var cover = await this._cache.GetOrAddAsync(string.Format(CoverPageKey, cacheEntry.CoverPageId), this._templateCacheDuration, async () =>
            {
                return await CoverPageQueries.GetCoverPageTemplateByIdAsync(this._connectionFactory, cacheEntry.CoverPageId, cancellationToken);
            });

            // Account and device ids come from the arguments, while the time zone and cover page
            // id come from the cached entry.
            return new CoverPage(cacheEntry.CoverPageId, accountId, deviceId, cacheEntry.TimeZone, cover);
        }

        /// <summary>
        /// Value held by the first cache layer; template bytes are cached separately under the
        /// cover page id.
        /// </summary>
        private record CacheEntry(int AccountId, int DeviceId, Guid CoverPageId, TimeZone TimeZone);
    }
}
