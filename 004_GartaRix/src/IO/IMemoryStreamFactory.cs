/*
 * Creates MemoryStream instances, either empty or filled from a byte span, optionally labelled
 * with a tag.
 */
using System;
using System.IO;

namespace GartaRix.IO
{
    public interface IMemoryStreamFactory
    {
        MemoryStream Create();

        MemoryStream Create(ReadOnlySpan<byte> buffer);

        MemoryStream Create(string tag);

        MemoryStream Create(string tag, ReadOnlySpan<byte> buffer);
    }
}
