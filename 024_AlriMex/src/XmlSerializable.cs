/*
 * Writes an object to an XML file and reads one back with XmlSerializer, both keyed on the type
 * argument T.
 */
using System.IO;
using System.Xml.Serialization;

namespace AlriMex
{
    public class XmlSerializable
    {
        public static void SerializeToXML<T>(string path, object obj)
        {
            // The serializer uses T, not the object's runtime type, and File.Create overwrites any
            // existing file.
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (FileStream stream = File.Create(path))
            {
                ser.Serialize(stream, obj);
            }
        }

        public static T DeserializeFromXML<T>(string path)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)ser.Deserialize(stream);
            }
        }
    }
}
