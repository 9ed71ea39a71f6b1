/*
 * Declares spreadsheet-to-PDF conversion, as byte arrays or streams, with an optional callback
 * that configures IPdfConversionOptions.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Imaging.Pdf
{
    public interface IExcelToPdfConverter
    {
        byte[] ConvertToPdf(byte[] input, Action<IPdfConversionOptions> optionsBuilder = null);
        Task ConvertToPdfAsync(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null);
    }
}
