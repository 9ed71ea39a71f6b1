/*
 * Puts the MessagePack library behind IBinarySerializer, fixing one options object at construction
 * and passing it to every serialize and deserialize call. Generic and Type-based overloads cover
 * byte arrays and streams, so data must be read back with the same options, compression included,
 * that wrote it.
 */
using MessagePack;
using MessagePack.Resolvers;
using System;
using System.IO;

namespace GartaRix.Serialization
{
    public class MessagePackBinarySerializer : IBinarySerializer
    {
        private readonly MessagePackSerializerOptions _opts;

        public MessagePackBinarySerializer(MessagePackSerializerOptions serializationOptions = null)
        {
            // Null options fall back to standard options with the same contractless-then-standard
            // resolver chain as the LZ4 subclass, but without compression.
            this._opts = serializationOptions ?? MessagePackSerializerOptions.Standard.WithResolver(CompositeResolver.Create(ContractlessStandardResolverAllowPrivate.Instance, StandardResolverAllowPrivate.Instance)); 
        }

        public T Deserialize<T>(byte[] rawData)
        {
            return MessagePackSerializer.Deserialize<T>(rawData, this._opts);
        }

        public object Deserialize(Type type, byte[] rawData)
        {
            return MessagePackSerializer.Deserialize(type, rawData, this._opts);
        }

        public byte[] Serialize(Type type, object instance)
        {
            return MessagePackSerializer.Serialize(type, instance,this._opts);
        }

        public byte[] Serialize<T>(T instance)
        {
            return MessagePackSerializer.Serialize<T>(instance, this._opts);
        }
        /// <summary>
        /// Writes into the caller's stream; the library takes the stream before the instance,
        /// unlike the byte-array overloads.
        /// </summary>
        public void Serialize<T>(T instance, Stream destination)
        {
             MessagePackSerializer.Serialize<T>(destination, instance, this._opts);
        }

        public void Serialize(Type type, object instance, Stream destination)
        {
            MessagePackSerializer.Serialize(type, destination, instance, this._opts);
        }
    }
}
