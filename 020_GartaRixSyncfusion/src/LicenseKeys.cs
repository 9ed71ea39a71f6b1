/*
 * Holds license key strings as read-only static fields, one per library version.
 */
namespace GartaRix.Syncfusion
{
    public static class LicenseKeys
    {
        public static readonly string v17_4_0_39 = "YOUR_SYNCFUSION_LICENSE_KEY_17_4_0_39";
        public static readonly string v17_2_0_51 = "YOUR_SYNCFUSION_LICENSE_KEY_17_2_0_51";
    }
}
