/*
 * Serves iText reads straight from a ReadOnlyMemory<byte> without first copying the whole buffer.
 */
using System;
using iText.IO.Source;

namespace GartaRix.Imaging.iText
{
    public class ReadOnlyMemoryRandomAccessSource : IRandomAccessSource
    {
        private readonly ReadOnlyMemory<byte> _memory;

        public ReadOnlyMemoryRandomAccessSource(ReadOnlyMemory<byte> memory)
        {
            _memory = memory;
        }

        /// <summary>
        /// Copies at most len bytes from position into bytes at off, or returns -1 past the end.
        /// For example, position 8 of 10 with len 4 copies 2.
        /// </summary>
        public virtual int Get(long position, byte[] bytes, int off, int len)
        {
            if (position >= _memory.Length)
                return -1;
            var count = (int)Math.Min(len, _memory.Length - position);
            _memory.Span.Slice((int)position, count).CopyTo(bytes.AsSpan(off, count));
            return count;
        }

        public virtual long Length()
        {
            return _memory.Length;
        }

        /// <summary>
        /// Nothing to release; the memory belongs to the caller.
        /// </summary>
        public virtual void Close()
        {
        }
    }
}
