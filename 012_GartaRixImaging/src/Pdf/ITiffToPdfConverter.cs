/*
 * Converts raw TIFF bytes into PDF bytes, taking TiffToPdfConverterOptions that may be left null.
 */
namespace GartaRix.Imaging.Pdf
{
    public interface ITiffToPdfConverter
    {
        byte[] ConvertToPdf(byte[] rawTiff, TiffToPdfConverterOptions? options = null);
    }
}
