using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GartaRix.Serialization
{
    /// <summary>
    /// Defines a SystemTextJson serializer
    /// </summary>
    public class SystemTextJsonSerializer : IJsonSerializer
    {
        /// <summary>
        /// Shared by every call on this instance, so changing it after first use affects all later
        /// serializations.
        /// </summary>
        readonly JsonSerializerOptions _options;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTextJsonSerializer"/> class.
        /// </summary>
        /// <param name="options">An <see cref="JsonSerializerOptions"/> to used configure accordingly the behavior of the serialization.</param>
        public SystemTextJsonSerializer(JsonSerializerOptions options = null)
        {
            // When no options are given, the defaults accept trailing commas in input JSON;
            // otherwise the caller's options are used exactly as passed.
            _options = options ?? new JsonSerializerOptions { AllowTrailingCommas = true };
        }

        /// <summary>
        /// Deserializes the JSON byte array into an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to which the given Json data should be deserialized.</typeparam>
        /// <param name="json">Json data as bytes.</param>
        /// <returns>The object deserialized.</returns>
        public T Deserialize<T>(Memory<byte> json)
        {
            return Deserialize<T>(json.Span);
        }

        /// <summary>
        /// Deserializes the JSON byte array into an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to which the given Json data should be deserialized.</typeparam>
        /// <param name="json">Json data as bytes.</param>
        /// <returns>The object deserialized.</returns>
        public T Deserialize<T>(ReadOnlySpan<byte> json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }

        /// <summary>
        /// Deserializes the JSON string into an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to which the given Json data should be deserialized.</typeparam>
        /// <param name="json">Json data to be deserialized.</param>
        /// <returns>The object deserialized.</returns>
        public T Deserialize<T>(string json)
        {
            // The string is encoded to UTF-8 first so all string input goes through the byte-span
            // path with the same options.
            return Deserialize<T>(Encoding.UTF8.GetBytes(json).AsSpan());
        }

        /// <summary>
        /// Deserializes the JSON byte array into an object of the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to which the given Json data should be deserialized.</param>
        /// <param name="json">Json data as bytes.</param>
        /// <returns>The object deserialized.</returns>
        public object Deserialize(Type type, Memory<byte> json)
        {
            return Deserialize(type, json.Span);
        }

        /// <summary>
        /// Deserializes the JSON byte array into an object of the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to which the given Json data should be deserialized.</param>
        /// <param name="json">Json data as bytes.</param>
        /// <returns>The object deserialized.</returns>
        public object Deserialize(Type type, ReadOnlySpan<byte> json)
        {
            return JsonSerializer.Deserialize(json, type, _options);
        }

        /// <summary>
        /// Deserializes the JSON string into an object of the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to which the given Json data should be deserialized.</param>
        /// <param name="json">Json data to be deserialized.</param>
        /// <returns>The object deserialized.</returns>
        public object Deserialize(Type type, string json)
        {
            // Encodes to UTF-8 and reuses the span overload, as the generic string overload does.
            return Deserialize(type, Encoding.UTF8.GetBytes(json).AsSpan());
        }

        /// <summary>
        /// Serializes the <see cref="Object"/> to its JSON string representation.
        /// </summary>
        /// <param name="instance">Instance to serialize.</param>
        /// <returns>JSON string representation of object.</returns>
        public string SerializeAsString(object instance)
        {
            // A null instance gives a null result instead of the JSON text "null", because GetType
            // below would need a non-null value.
            if (instance is null)
            {
                return null;
            }

            // Uses the runtime type rather than object, so properties of derived types are written
            // too.
            return JsonSerializer.Serialize(instance, instance.GetType(), _options);
        }

        /// <summary>
        /// Serializes the <see cref="Object"/> to its JSON string representation, as UTF8 bytes.
        /// </summary>
        /// <param name="instance">Instance to serialize.</param>
        /// <returns>JSON string representation of object.</returns>
        public byte[] SerializeAsUtf8ByteArray(object instance)
        {
            // Returns null rather than the bytes of "null" for a null instance, matching
            // SerializeAsString.
            if (instance is null)
            {
                return null;
            }

            // Uses the runtime type so members of derived types are included.
            return JsonSerializer.SerializeToUtf8Bytes(instance, instance.GetType(), _options);
        }

        /// <summary>
        /// Serializes the given <see cref="object"/> and writes it to a <see cref="Stream"/>.
        /// </summary>
        /// <param name="instance">Instance to serialize.</param>
        /// <param name="stream">The stream to write to.</param>
        public async Task WriteToAsync(object instance, Stream stream)
        {
            // A null instance writes nothing at all, leaving the stream untouched.
            if (instance is null)
            {
                return;
            }

            await JsonSerializer.SerializeAsync(stream, instance, instance.GetType(), _options);
        }
    }
}
