/*
 * Converts input bytes to PDF, picking the source format either from an extension or MIME type
 * string or by inspecting the data.
 */
using System;

namespace GartaRix.Imaging.Pdf
{
    public interface IPdfConverter
    {
        /// <summary>
        /// The extension is passed without its leading dot; convertTiff defaults to true in both
        /// methods.
        /// </summary>
        byte[] ConvertToPdfByFileExtensionOrMimeType(byte[] input, string extensionWithoutDot, bool convertTiff = true, Action<IPdfConversionOptions>? convertionOptionsBuilder = null);

        byte[] ConvertToPdfByDataInspection(byte[] input, bool convertTiff = true, Action<IPdfConversionOptions>? conversionOptionsBuilder = null);
    }
}
