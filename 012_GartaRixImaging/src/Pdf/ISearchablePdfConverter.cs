/*
 * Produces searchable PDF output from input bytes asynchronously, with the output kind selected by
 * SearchablePdfOutput.
 */
using System.Threading.Tasks;

namespace GartaRix.Imaging.Pdf
{
    public interface ISearchablePdfConverter
    {
        /// <summary>
        /// timeout defaults to -1.
        /// </summary>
        Task<byte[]> ProcessAsync(byte[] inputData, SearchablePdfOutput output, int timeout = -1);
    }
}
