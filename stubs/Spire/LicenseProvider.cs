// Stands in for Spire.License.LicenseProvider (Spire.PDF, not served). Only the two members that
// 017's SchedulerService calls. There is no licence file and no key: no licence is ever loaded.
namespace Spire.License
{
    public static class LicenseProvider
    {
        /// <summary>
        /// The name is not kept: LoadLicense loads nothing from it.
        /// </summary>
        public static void SetLicenseFileName(string licenseFileName)
        {
        }

        /// <summary>
        /// Loads no licence, whether or not the named file exists; the caller goes on unlicensed.
        /// </summary>
        public static void LoadLicense()
        {
        }
    }
}
