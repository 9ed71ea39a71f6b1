/*
 * Converts objects to XML strings and back with XmlSerializer, building a new serializer for the
 * runtime type on each call. Serialize writes through a Utf8StringWriter, and both Deserialize
 * overloads read from an in-memory string.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace GartaRix.IM
{
    public class DataSerializer
    {
        public static string Serialize(object o)
        {
            string xml;
            // Uses the object's runtime type, not its declared type, so a derived instance
            // serializes with its own members. A null argument throws here.
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            using (StringWriter writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, o);
                xml = writer.ToString();
            }
            return xml;
        }
        public static T Deserialize<T>(string xml)
        {
            // The cast always holds, because the serializer is built for typeof(T).
            return (T)Deserialize(xml, typeof(T));
        }
        public static object Deserialize(string xml, Type type)
        {
            object o;
            XmlSerializer serializer = new XmlSerializer(type);
            using (TextReader reader = new StringReader(xml))
            {
                o = serializer.Deserialize(reader);
            }
            return o;
        }
    }
}
