using System;
using System.Buffers;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.IO
{
    /// <summary>
    /// Reads streams into arrays and sequences. A MemoryStream gives all its bytes whatever its
    /// position; another stream is read from its position to its end.
    /// </summary>
    public static class StreamExtensions
    {
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream is MemoryStream memoryStream) return memoryStream.ToArray();
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        public static async Task<byte[]> ToByteArrayAsync(this Stream stream)
        {
            if (stream is MemoryStream memoryStream) return memoryStream.ToArray();
            using var copy = new MemoryStream();
            await stream.CopyToAsync(copy).ConfigureAwait(false);
            return copy.ToArray();
        }

        /// <summary>All the bytes of the stream, without a copy where its buffer can be had.</summary>
        public static ReadOnlySequence<byte> ToReadOnlySequence(this MemoryStream stream) =>
            stream.TryGetBuffer(out var buffer)
                ? new ReadOnlySequence<byte>(buffer.AsMemory())
                : new ReadOnlySequence<byte>(stream.ToArray());
    }
}
