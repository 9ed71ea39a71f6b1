using System;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Serialization
{
    // <summary>
    // Defines methods for serializing and deserializing an object to and from XML data.
    // </summary>
    // <remarks>
    // Implementations must ensure XML data is UTF-8 encoded.
    // </remarks>
    public interface IXmlSerializer
    {
        // <summary>
        // Serializes an object to a stream.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <param name="stream">
        // The stream to serialize the object to.
        // </param>
        Task WriteToAsync(object instance, Stream stream);

        // <summary>
        // Serializes an object to XML encoded with UTF-16.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <returns>
        // XML data encoded with UTF-16.
        // </returns>
        string SerializeAsString(object instance);

        // <summary>
        // Serializes an object to XML encoded with UTF-8.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <returns>
        // XML data encoded with UTF-8.
        // </returns>
        byte[] SerializeAsUtf8ByteArray(object instance);

        // <summary>
        // Deserializes XML data to an object instance of type T.
        // </summary>
        // <typeparam name="T">
        // The expected instance type.
        // </typeparam>
        // <param name="json">
        // XML text encoded with UTF-8.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        T Deserialize<T>(Memory<byte> json);

        // <summary>
        // Deserializes XML data to an object instance of type T.
        // </summary>
        // <typeparam name="T">
        // The expected instance type.
        // </typeparam>
        // <param name="json">
        // XML text encoded with UTF-8.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        T Deserialize<T>(ReadOnlySpan<byte> json);

        // <summary>
        // Deserializes XML data to an object instance.
        // </summary>
        // <param name="type">
        // The type of the target object used for deserialization.
        // </param>
        // <param name="json">
        // XML data.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        object Deserialize(Type type, Memory<byte> json);

        // <summary>
        // Deserializes XML data to an object instance.
        // </summary>
        // <param name="type">
        // The type of the target object used for deserialization.
        // </param>
        // <param name="json">
        // XML data.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        object Deserialize(Type type, ReadOnlySpan<byte> json);
    }
}
