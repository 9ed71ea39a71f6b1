/*
 * Reports the number of pages in TIFF data, given as a byte span or a stream.
 */
using System;
using System.IO;

namespace GartaRix.Imaging.Tiff
{
    public interface ITiffPageCountProvider
    {
        int GetPageCount(ReadOnlySpan<byte> data);

        int GetPageCount(Stream stream);
    }
}
