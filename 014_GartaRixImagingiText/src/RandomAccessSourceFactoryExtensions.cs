/*
 * Lets the shared iText factory build a random-access source over a ReadOnlyMemory<byte>; the
 * rotator's byte-buffer overloads use it.
 */
using iText.IO.Source;
using System;

namespace GartaRix.Imaging.iText
{
    public static class RandomAccessSourceFactoryExtensions
    {
        public static ReadOnlyMemoryRandomAccessSource CreateSource(this RandomAccessSourceFactory factory, ReadOnlyMemory<byte> memory)
        {
            return new ReadOnlyMemoryRandomAccessSource(memory);
        }
    }
}
