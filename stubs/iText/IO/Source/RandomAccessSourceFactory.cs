// Stands in for iText 7's iText.IO.Source.RandomAccessSourceFactory (package itext7, not served):
// the CreateSource overloads 014 calls; the source is a byte array held in memory.
using System;
using System.IO;

namespace iText.IO.Source
{
    public class RandomAccessSourceFactory
    {
        public IRandomAccessSource CreateSource(byte[] data) => new ArraySource(data);

        /// <summary>Reads the stream from its current position to its end.</summary>
        public IRandomAccessSource CreateSource(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return new ArraySource(ms.ToArray());
        }

        private sealed class ArraySource : IRandomAccessSource
        {
            private readonly byte[] _data;

            public ArraySource(byte[] data) => _data = data ?? throw new ArgumentNullException(nameof(data));

            public int Get(long position, byte[] bytes, int off, int len)
            {
                if (position >= _data.Length) return -1;
                var n = (int)Math.Min(len, _data.Length - position);
                Array.Copy(_data, position, bytes, off, n);
                return n;
            }

            public long Length() => _data.Length;
        }
    }

    internal static class RandomAccessSourceReader
    {
        /// <summary>Reads a whole source into an array.</summary>
        internal static byte[] ReadAll(IRandomAccessSource source)
        {
            var data = new byte[source.Length()];
            long pos = 0;
            while (pos < data.Length)
            {
                var n = source.Get(pos, data, (int)pos, data.Length - (int)pos);
                if (n <= 0) break;
                pos += n;
            }
            return data;
        }
    }
}
