/*
 * Declares image-to-PDF conversion for single or multiple inputs, as byte arrays or streams, each
 * taking an optional IPdfConversionOptions callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Imaging.Pdf
{
    public interface IImageToPdfConverter
    {
        byte[] ConvertToPdf(byte[] inputData, Action<IPdfConversionOptions> optionsBuilder = null);

        Task ConvertToPdfAsync(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null);

        /// <summary>
        /// The multi-input overloads take a sequence of images and yield a single PDF result.
        /// </summary>
        byte[] ConvertToPdf(IEnumerable<byte[]> inputData, Action<IPdfConversionOptions> optionsBuilder = null);

        Task ConvertToPdfAsync(IEnumerable<Stream> inputStreams, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null);
    }
}
