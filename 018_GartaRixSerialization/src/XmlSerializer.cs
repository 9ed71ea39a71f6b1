using GartaRix.IO;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace GartaRix.Serialization
{
    // <summary>
    // An XmlSerializer using System.Xml.Serialization.XmlSerializer.
    // </summary>
    public class XmlSerializer : IXmlSerializer
    {
        // <summary>
        // The value serializer factory.
        // </summary>
        private readonly Func<Type, System.Xml.Serialization.XmlSerializer> _serializerFactory;

        // <summary>
        // Initializes a new instance of the <see cref="XmlSerializer" /> class.
        // </summary>
        // <param name="serializerFactory">
        // The value serializer factory.
        // </param>
        public XmlSerializer(Func<Type, System.Xml.Serialization.XmlSerializer> serializerFactory = null)
        {
            // A null factory falls back to building a framework serializer per type on every call.
            _serializerFactory = serializerFactory;

            if (_serializerFactory == null)
            {
                _serializerFactory = (Type t) =>
                {
                    // The framework XmlSerializer(Type) constructor caches its generated assembly,
                    // so creating one per call does not regenerate code each time.
                    return new System.Xml.Serialization.XmlSerializer(t);
                };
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
        public T Deserialize<T>(Memory<byte> json)
        {
            // All overloads copy into an array and funnel into the private byte[] overload.
            return (T)Deserialize(typeof(T), json.ToArray());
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
            return (T)Deserialize(typeof(T), json.ToArray());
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
            return Deserialize(type, json.ToArray());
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
            return Deserialize(type, json.ToArray());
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
            if (instance == null)
            {
                return null;
            }

            var serializer = _serializerFactory(instance.GetType());
            // A StringWriter reports UTF-16 unless overridden; the UTF-8 writer makes the XML
            // declaration say utf-8 even though the result is a .NET string.
            using (var stream = new StringWriterWithEncoding(Encoding.UTF8))
            {
                serializer.Serialize(stream, instance);
                return stream.ToString();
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

            var serializer = _serializerFactory(instance.GetType());
            using (var stream = new MemoryStream())
            using (var sw = new XmlTextWriter(stream, new UTF8Encoding(false)))
            {
                // Writing through an XmlTextWriter with UTF-8 makes the bytes and the declared
                // encoding agree; no byte order mark, which Deserialize would keep as text.
                serializer.Serialize(sw, instance);
                // Resetting the position has no effect on ToArray, which always returns the whole
                // buffer.
                stream.Position = 0;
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
            if (instance == null)
            {
                return Task.CompletedTask;
            }

            var serializer = _serializerFactory(instance.GetType());
            // Written synchronously; the stream is neither flushed by a wrapper nor closed here.
            serializer.Serialize(stream, instance);

            return Task.CompletedTask;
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
        private object Deserialize(Type type, byte[] json)
        {
            var serializer = _serializerFactory(type);
            // Bytes are decoded as UTF-8 before parsing, so input in another encoding is misread
            // whatever its XML declaration says.
            using (var sr = new StringReader(Encoding.UTF8.GetString(json)))
            {
                return serializer.Deserialize(sr);
            }
        }
    }
}
