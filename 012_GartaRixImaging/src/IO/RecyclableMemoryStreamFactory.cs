/*
 * Hands out pooled MemoryStreams from one static RecyclableMemoryStreamManager shared by every
 * factory instance. The tag overloads label streams for the manager, and the buffer overloads
 * start the stream filled with the given bytes.
 */
using System;
using System.IO;
using Microsoft.IO;

namespace GartaRix.IO
{
    /// <summary>
    /// An IMemoryStreamFactory giving pooled streams from one RecyclableMemoryStreamManager.
    /// </summary>
    public class RecyclableMemoryStreamFactory : IMemoryStreamFactory
    {
        private static readonly RecyclableMemoryStreamManager Manager = new RecyclableMemoryStreamManager();

        public MemoryStream Create() => Manager.GetStream();

        public MemoryStream Create(ReadOnlySpan<byte> buffer) => Manager.GetStream(buffer);

        public MemoryStream Create(string tag) => Manager.GetStream(tag);

        public MemoryStream Create(string tag, ReadOnlySpan<byte> buffer) => Manager.GetStream(tag, buffer);
    }
}
