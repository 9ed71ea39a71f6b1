/*
 * Declares page counting over either an in-memory byte span or a stream.
 */
using System;
using System.IO;

namespace GartaRix.Imaging
{
    public interface IDocumentPageCountProvider
    {
        int GetPageCount(ReadOnlySpan<byte> data);

        int GetPageCount(Stream stream);
    }
}
