using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Intel.EVLEVIA.Utils
{
    /// <summary>
    /// XML text to object and back, through XmlSerializer.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// The object of the given type that the XML text describes. The text comes from other
        /// processes, so DTDs and external references are refused.
        /// </summary>
        public static object DeserializeObject(string xml, Type type)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var text = new StringReader(xml))
            using (var reader = XmlReader.Create(text, settings))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static string SerializeObject(object value)
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
