using System.IO;

namespace GartaRix.Serialization
{
    // <summary>
    // Defines methods for serializing and deserializing an object to and from binary data.
    // </summary>
    public interface IBinarySerializer
    {
        // <summary>
        // Serializes an object to binary data.
        // </summary>
        // <param name="type">
        // The type of the object. This can be used if T is not the compiled type of the object that is
        // being serialized.
        // </param>
        // <param name="instance">
        // The object to serialize.
        // </param>
        // <returns>
        // Binary data.
        // </returns>
        byte[] Serialize(System.Type type, object instance);

        // <summary>
        // Serializes an object to binary data.
        // </summary>
        // <typeparam name="T">
        // The type of object to serialize.
        // </typeparam>
        // <param name="instance">
        // The object to serialize.
        // </param>
        // <returns>
        // Binary data.
        // </returns>
        byte[] Serialize<T>(T instance);

        // <summary>
        // Serializes an object to a stream.
        // </summary>
        // <typeparam name="T">
        // The type of object to serialize.
        // </typeparam>
        // <param name="instance">
        // The object to serialize.
        // </param>
        // <param name="destination">
        // The stream to serialize the object to.
        // </param>
        void Serialize<T>(T instance, Stream destination);

        // <summary>
        // Serializes an object to a stream.
        // </summary>
        // <param name="type">
        // The type of the object. This can be used if T is not the compiled type of the object that is
        // being serialized.
        // </param>
        // <param name="instance">
        // The object to serialize.
        // </param>
        // <param name="destination">
        // The stream to serialize the object to.
        // </param>
        void Serialize(System.Type type, object instance, Stream destination);

        // <summary>
        // Deserializes binary data to an object of the specified type.
        // </summary>
        // <typeparam name="T">
        // The type of object to deserialize.
        // </typeparam>
        // <param name="rawData">
        // The raw data to deserialize.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        T Deserialize<T>(byte[] rawData);

        // <summary>
        // Deserializes binary data to an object instance of the specified type.
        // </summary>
        // <param name="type">
        // The type of the target object used for deserialization.
        // </param>
        // <param name="rawData">
        // Raw data.
        // </param>
        // <returns>
        // The deserialized object.
        // </returns>
        object Deserialize(System.Type type, byte[] rawData);
    }
}
