/*
 * Options type whose license key defaults to one fixed LicenseKeys entry.
 */
namespace GartaRix.Syncfusion
{
    public class SyncfusionConfiguration
    {
        public string LicenseKey { get; set; } = LicenseKeys.v17_4_0_39;
    }
}
