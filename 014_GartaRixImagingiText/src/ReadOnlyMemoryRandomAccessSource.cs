using System;
using iText.IO.Source;

namespace GartaRix.Imaging.iText
{
    /// <summary>
    /// Wraps a ReadOnlyMemory so iText can read PDF bytes without first copying them into an array.
    /// </summary>
    public class ReadOnlyMemoryRandomAccessSource : IRandomAccessSource
    {
        private readonly ReadOnlyMemory<byte> _memory;

        public ReadOnlyMemoryRandomAccessSource(ReadOnlyMemory<byte> memory)
        {
            _memory = memory;
        }

        /// <summary>
        /// Nothing to release, since the memory belongs to the caller.
        /// </summary>
        public virtual void Close()
        {
        }
    }
}
