using System.IO;

namespace GartaRix.Serialization
{
    // <summary>
    // Json writer factory.
    // </summary>
    public interface IJsonWriterFactory
    {
        // <summary>
        // Create a new IJsonWriter instance.
        // </summary>
        // <param name="stream">
        // The underlying stream.
        // </param>
        // <param name="indented">
        // Indicates wether output should be indented for readability.
        // </param>
        // <returns>
        // The JSON writer.
        // </returns>
        IJsonWriter Create(Stream stream, bool indented = false);

        // <summary>
        // Create a new IJsonWriter instance.
        // </summary>
        // <param name="writer">
        // The underlying text writer.
        // </param>
        // <param name="indented">
        // Indicates wether output should be indented for readability.
        // </param>
        // <returns>
        // The JSON writer.
        // </returns>
        IJsonWriter Create(TextWriter writer, bool indented = false);
    }
}
