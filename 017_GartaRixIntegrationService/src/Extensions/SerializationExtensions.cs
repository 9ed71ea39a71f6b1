using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GartaRix.Integration.Service.Extensions
{
    /// <summary>
    /// JSON (Newtonsoft) and XML serialization of status, receive and settings objects.
    /// </summary>
    public static class SerializationExtensions
    {
        /// <summary>
        /// Indented JSON.
        /// </summary>
        public static string SerializeObject(this object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        /// <summary>
        /// Writes the object to an XML file.
        /// </summary>
        public static void SerializeObject<T>(this T value, string fileName)
        {
            var serializer = new XmlSerializer(typeof(T));
            using var stream = File.Create(fileName);
            serializer.Serialize(stream, value);
        }

        /// <summary>
        /// Reads a JSON object from the stream; the stream stays open when leaveOpen is set.
        /// </summary>
        public static T DeserializeFromStream<T>(this Stream stream, bool leaveOpen = false)
        {
            using var reader = new StreamReader(stream, leaveOpen: leaveOpen);
            using var json = new JsonTextReader(reader) { CloseInput = !leaveOpen };
            return JsonSerializer.CreateDefault().Deserialize<T>(json);
        }
    }
}
