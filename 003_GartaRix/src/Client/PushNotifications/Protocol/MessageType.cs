/*
 * Wraps a push message's type name as a value compared by ordinal string equality. It converts to
 * and from a bare JSON string, so every serializer reads and writes it that way.
 */
using System;
using Newtonsoft.Json;

namespace GartaRix.Client.PushNotifications.Protocol
{
    /// <summary>
    /// The "type" name of a push message; written to JSON as a plain string.
    /// </summary>
    [JsonConverter(typeof(MessageTypeConverter))]
    internal struct MessageType : IEquatable<MessageType>
    {
        /// <summary>
        /// Null in a default instance; two default instances are equal, hash to 0 and are written
        /// as JSON null.
        /// </summary>
        private readonly string _name;

        public MessageType(string name)
        {
            _name = name;
        }

        public static explicit operator MessageType(string name)
        {
            return new MessageType(name);
        }

        public static bool operator ==(MessageType a, MessageType b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MessageType a, MessageType b)
        {
            return !a.Equals(b);
        }

        public bool Equals(MessageType other)
        {
            // Case matters, so "Data" does not equal MessageTypes.Data ("data").
            return string.Equals(_name, other._name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is MessageType && Equals((MessageType)obj);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }

        public override string ToString()
        {
            return _name;
        }
    }

    internal class MessageTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MessageType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives an instance equal to the default; a non-string token makes the
            // cast throw.
            return new MessageType((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
