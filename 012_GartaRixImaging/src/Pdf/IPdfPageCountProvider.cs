/*
 * Reports the number of pages in PDF data, given as a byte span or a stream.
 */
using System;
using System.IO;

namespace GartaRix.Imaging.Pdf
{
    public interface IPdfPageCountProvider
    {
        int GetPageCount(ReadOnlySpan<byte> data);

        int GetPageCount(Stream stream);
    }
}
