/*
 * Converts Word input to PDF, either from a byte array to a returned array or asynchronously from
 * stream to stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Imaging.Pdf
{
    public interface IWordToPdfConverter
    {
        byte[] ConvertToPdf(byte[] input, Action<IPdfConversionOptions>? optionsBuilder = null);

        Task ConvertToPdfAsync(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions>? optionsBuilder = null);
    }
}
