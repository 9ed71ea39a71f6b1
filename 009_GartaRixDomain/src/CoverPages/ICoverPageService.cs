/*
 * Resolves the cover page, with its time zone and template, for either an account or a device.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Domain.CoverPages
{
    public interface ICoverPageService
    {
        public Task<CoverPage> GetCoverPageByAccountAsync(int accountId, CancellationToken cancellationToken = default);
        public Task<CoverPage> GetCoverPageByDeviceAsync(int deviceId, CancellationToken cancellationToken = default);
    }
}
