using System;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Serialization
{
    // <summary>
    // Defines methods for serializing and deserializing an object to and from JSON data.
    // </summary>
    // <remarks>
    // Implementations must ensure JSON data is UTF-8 encoded.
    // </remarks>
    public interface IJsonSerializer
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
        // Serializes an object to JSON encoded with UTF-16.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <returns>
        // JSON string.
        // </returns>
        string SerializeAsString(object instance);

        // <summary>
        // Serializes an object to JSON encoded with UTF-8.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <returns>
        // JSON string encoded with UTF-8.
        // </returns>
        byte[] SerializeAsUtf8ByteArray(object instance);

        // <summary>
        // Deserializes JSON data to an object instance of type T.
        // </summary>
        // <typeparam name="T">
        // The expected instance type.
        // </typeparam>
        // <param name="json">
        // JSON text encoded with UTF-8.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        T Deserialize<T>(Memory<byte> json);

        // <summary>
        // Deserializes JSON data to an object instance of type T.
        // </summary>
        // <typeparam name="T">
        // The expected instance type.
        // </typeparam>
        // <param name="json">
        // JSON text encoded with UTF-8.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        T Deserialize<T>(ReadOnlySpan<byte> json);

        // <summary>
        // Deserializes JSON data to an object instance of type T.
        // </summary>
        // <typeparam name="T">
        // The expected instance type.
        // </typeparam>
        // <param name="json">
        // JSON data encoded with UTF-16.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        T Deserialize<T>(string json);

        // <summary>
        // Deserializes JSON data to an object instance.
        // </summary>
        // <param name="type">
        // The type of the target object used for deserialization.
        // </param>
        // <param name="json">
        // JSON data.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        object Deserialize(Type type, Memory<byte> json);

        // <summary>
        // Deserializes JSON data to an object instance.
        // </summary>
        // <param name="type">
        // The type of the target object used for deserialization.
        // </param>
        // <param name="json">
        // JSON data.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        object Deserialize(Type type, ReadOnlySpan<byte> json);

        // <summary>
        // Deserializes JSON data to an object instance.
        // </summary>
        // <param name="type">
        // The type of the target object used for deserialization.
        // </param>
        // <param name="json">
        // JSON data encoded with UTF-16.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        object Deserialize(Type type, string json);
    }
}
