/*
 * Creates SystemTextJsonWriter instances that write to a Stream or, through BufferTextWriter, to a
 * TextWriter, passing the indentation flag through unchanged.
 */
using System.IO;

namespace GartaRix.Serialization
{
    public class SystemTextJsonWriterFactory : IJsonWriterFactory
    {
        public IJsonWriter Create(Stream stream, bool indented = false)
        {
            return new SystemTextJsonWriter(stream, indented);
        }

        public IJsonWriter Create(TextWriter writer, bool indented = false)
        {
            return new SystemTextJsonWriter(writer, indented);
        }
    }
}
