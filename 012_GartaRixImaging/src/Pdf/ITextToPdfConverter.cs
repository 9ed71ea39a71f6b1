/*
 * Renders a string of text as PDF, either returned as a byte array or written to a given stream,
 * with optional formatting options.
 */
using System;
using System.IO;

namespace GartaRix.Imaging.Pdf
{
    public interface ITextToPdfConverter
    {
        byte[] ConvertToPdf(string textData, Action<IPdfConversionOptions>? optionsBuilder = null);

        void ConvertToPdf(string textData, Stream outputStream, Action<IPdfConversionOptions>? optionsBuilder = null);
    }
}
