using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace GartaRix.Serialization
{
    // <summary>
    // Xml Serializer using DataContract serializer.
    // </summary>
    public class DataContractSerializer : IXmlSerializer
    {
        // <summary>
        // The DataContractSerializer settings.
        // </summary>
        private readonly System.Runtime.Serialization.DataContractSerializerSettings _settings;

        // <summary>
        // Initializes a new instance of the <see cref="DataContractSerializer" /> class with default settings.
        // </summary>
        public DataContractSerializer()
        {
            // Default settings are created once and shared by every DataContractSerializer built
            // by this instance.
            _settings = new System.Runtime.Serialization.DataContractSerializerSettings();
        }

        // <summary>
        // Initializes a new instance of the <see cref="DataContractSerializer" /> class.
        // </summary>
        // <param name="settings">
        // The DataContractSerializer settings.
        // </param>
        public DataContractSerializer(System.Runtime.Serialization.DataContractSerializerSettings settings)
        {
            // The settings object is kept by reference, so later changes to it by the caller
            // affect subsequent calls; null is passed on unchanged to the framework serializer.
            _settings = settings;
        }

        // <summary>
        // Deserialize data into an object.
        // </summary>
        // <typeparam name="T">
        // The type of object to create.
        // </typeparam>
        // <param name="json">
        // The data to deserialize.
        // </param>
        // <returns>
        // The deserialized instance.
        // </returns>
        public T Deserialize<T>(Memory<byte> json)
        {
            // A new framework serializer is built per call, so this type holds no per-call state
            // beyond the shared settings.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T), _settings);

            // ToArray copies the bytes because MemoryStream needs an array; an empty input gives
            // an empty stream, which ReadObject rejects.
            using (var stream = new MemoryStream(json.ToArray()))
            {
                return (T)serializer.ReadObject(stream);
            }
        }

        // <summary>
        // Deserialize data into an object.
        // </summary>
        // <typeparam name="T">
        // The type of object to create.
        // </typeparam>
        // <param name="json">
        // The data to deserialize.
        // </param>
        // <returns>
        // The deserialized instance.
        // </returns>
        public T Deserialize<T>(ReadOnlySpan<byte> json)
        {
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T), _settings);

            // Spans cannot be captured by a stream, so the bytes are always copied first.
            using (var stream = new MemoryStream(json.ToArray()))
            {
                return (T)serializer.ReadObject(stream);
            }
        }

        // <summary>
        // Deserialize data into an object.
        // </summary>
        // <param name="type">
        // The type of object to create.
        // </param>
        // <param name="json">
        // The data to deserialize.
        // </param>
        // <returns>
        // The deserialized instance.
        // </returns>
        public object Deserialize(Type type, Memory<byte> json)
        {
            // The target type is taken from the argument rather than from the data; the data must
            // match it or ReadObject throws.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(type, _settings);

            using (var stream = new MemoryStream(json.ToArray()))
            {
                return serializer.ReadObject(stream);
            }
        }

        // <summary>
        // Deserialize data into an object.
        // </summary>
        // <param name="type">
        // The type of object to create.
        // </param>
        // <param name="json">
        // The data to deserialize.
        // </param>
        // <returns>
        // The deserialized instance.
        // </returns>
        public object Deserialize(Type type, ReadOnlySpan<byte> json)
        {
            var serializer = new System.Runtime.Serialization.DataContractSerializer(type, _settings);

            using (var stream = new MemoryStream(json.ToArray()))
            {
                return serializer.ReadObject(stream);
            }
        }

        // <summary>
        // Serialize the instance to a string.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <returns>
        // The instance serialized as a string.
        // </returns>
        public string SerializeAsString(object instance)
        {
            // Null produces null rather than an empty XML document, so callers must handle a null
            // result.
            if (instance == null)
            {
                return null;
            }

            // The runtime type is used, so a derived instance serializes with its own contract,
            // not the declared one.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(instance.GetType(), _settings);

            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, instance);
                // WriteObject writes UTF-8 by default, so decoding as UTF-8 turns the buffer into
                // the string form.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        // <summary>
        // Serialize the instance to a byte array encoded with UTF-8.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <returns>
        // The instance serialized as a byte array encoded with UTF-8.
        // </returns>
        public byte[] SerializeAsUtf8ByteArray(object instance)
        {
            if (instance == null)
            {
                return null;
            }

            var serializer = new System.Runtime.Serialization.DataContractSerializer(instance.GetType(), _settings);

            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, instance);
                // ToArray returns the full written content regardless of the stream position.
                return stream.ToArray();
            }
        }

        // <summary>
        // Writes the instance serialized to a stream.
        // </summary>
        // <param name="instance">
        // The instance to serialize.
        // </param>
        // <param name="stream">
        // The stream to serialize the instance to.
        // </param>
        public Task WriteToAsync(object instance, Stream stream)
        {
            // Nothing is written for null, so the stream is left untouched and the task is already
            // complete.
            if (instance == null)
            {
                return Task.CompletedTask;
            }

            var serializer = new System.Runtime.Serialization.DataContractSerializer(instance.GetType(), _settings);
            // Serialization is synchronous despite the Task return; the stream is written before
            // the method returns and is not closed here.
            serializer.WriteObject(stream, instance);

            return Task.CompletedTask;
        }
    }
}
