/*
 * Converts a value to an XML string and back through XmlSerializer, building a new serializer on
 * each call.
 */
using System.IO;
using System.Xml.Serialization;

namespace Garvanex.Infrastructure.Serialization
{
    public static class XmlSerialization
    {
        public static string SerializeXml<T>(this T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// T must match the type used when serializing, since the serializer is built from T.
        /// </summary>
        public static T DeserializeXml<T>(this string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
