using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Reads and writes objects as XML through XmlSerializer, to and from files and strings.
    /// </summary>
    public static class XMLStringSerializer
    {
        /// <summary>
        /// Writes the object to the file as UTF-8 XML, creating the folder when missing. Also
        /// callable as value.ToXML(fileName).
        /// </summary>
        public static void ToXML(this object value, string fileName)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);

            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = false };
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
            }
        }

        /// <summary>
        /// Reads an object of type T from an XML file; when deleteFile is set the file is removed
        /// once read.
        /// </summary>
        public static T FromXML<T>(this string fileName, bool deleteFile = false)
        {
            T value;
            using (var reader = new StreamReader(fileName, Encoding.UTF8))
            {
                value = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            if (deleteFile)
            {
                File.Delete(fileName);
            }
            return value;
        }

        public static T FromString<T>(this string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Same as ToXML: serializes the object into the file.
        /// </summary>
        public static void XmlSerializeToString(this object value, string fileName)
        {
            ToXML(value, fileName);
        }

        /// <summary>
        /// Same as FromXML: reads the object back from the file.
        /// </summary>
        public static T XmlDeserializeFromString<T>(string fileName, bool deleteFile = false)
        {
            return FromXML<T>(fileName, deleteFile);
        }
    }
}
