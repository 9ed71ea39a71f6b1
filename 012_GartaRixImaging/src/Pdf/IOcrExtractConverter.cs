/*
 * Declares asynchronous OCR processing of a byte array into a string.
 */
using System.Threading.Tasks;

namespace GartaRix.Imaging.Pdf
{
    public interface IOcrExtractConverter
    {
        Task<string> ProcessAsync(byte[] inputData, SearchablePdfOutput output);
    }
}
