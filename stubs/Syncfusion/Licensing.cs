// Stands in for Syncfusion.Licensing (not to be used: a paid licence): the one call 020 makes. The
// key the caller passes is taken as it is; no key is made here and none is checked.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Takes the caller's key; nothing reads it afterwards.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
