/*
 * Compression choices for TIFF-to-PDF conversion, with explicit numbers so that reordering the
 * entries keeps their values; None is zero, the default.
 */
namespace GartaRix.Imaging.Pdf
{
    public enum TiffToPdfCompressionType
    {
        None = 0,
        Jpeg = 1,
        Zip = 2
    }
}
