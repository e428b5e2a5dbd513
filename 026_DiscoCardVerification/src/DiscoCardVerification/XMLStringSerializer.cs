using System.IO;
using System.Xml.Serialization;

namespace DiscoCardVerification
{
    /// <summary>Objects to XML text and back, through XmlSerializer; the text may live in a file.</summary>
    public static class XMLStringSerializer
    {
        /// <summary>The object written as XML; with a path, the text is written to that file too.</summary>
        public static string XmlSerializeToString(object value, string path = null)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                if (!string.IsNullOrEmpty(path))
                    File.WriteAllText(path, writer.ToString());
                return writer.ToString();
            }
        }

        /// <summary>The object the XML holds: the text itself, or (isXmlText false) the file of that name.</summary>
        public static T XmlDeserializeFromString<T>(string xml, bool isXmlText)
        {
            using (TextReader reader = isXmlText ? (TextReader)new StringReader(xml) : new StreamReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
