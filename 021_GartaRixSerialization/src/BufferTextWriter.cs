/*
 * Lets Utf8JsonWriter write to a TextWriter: GetMemory or GetSpan rents a pooled array into
 * _buffer, and the following Advance decodes its first count bytes as UTF-8, writes that text out
 * and returns the array to the pool.
 */
using System;
using System.Buffers;
using System.IO;
using System.Text;

namespace GartaRix.Serialization
{
    internal class BufferTextWriter : IBufferWriter<byte>
    {
        byte[] _buffer;
        readonly TextWriter _writer;
        public BufferTextWriter(TextWriter writer)
        {
            _writer = writer;
        }

        public void Advance(int count)
        {
            var text = Encoding.UTF8.GetString(_buffer, 0, count);
            ArrayPool<byte>.Shared.Return(_buffer, true);

            _writer.Write(text);
        }

        public Memory<byte> GetMemory(int sizeHint = 0)
        {
            // Rent may return an array longer than sizeHint, and the whole array is handed out.
            _buffer = ArrayPool<byte>.Shared.Rent(sizeHint);
            return _buffer.AsMemory();
        }

        public Span<byte> GetSpan(int sizeHint = 0)
        {
            _buffer = ArrayPool<byte>.Shared.Rent(sizeHint);
            return _buffer.AsSpan();
        }
    }
}
