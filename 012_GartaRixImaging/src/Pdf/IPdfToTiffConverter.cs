/*
 * Converts PDF bytes into TIFF bytes, taking and returning whole in-memory byte arrays.
 */
namespace GartaRix.Imaging.Pdf
{
    public interface IPdfToTiffConverter
    {
        byte[] ConvertToTiff(byte[] inputData);
    }
}
