/*
 * Writes objects to files and reads them back, either through any IFormatter type chosen by a type
 * argument or through XmlSerializer. Each method handles the whole file in one call and closes it
 * through using blocks or explicit Close calls; writes create or overwrite the target.
 * DeserializeFromXmlUtf8 re-encodes a file whose detected encoding is not UTF-8 and rewrites it in
 * place before parsing, so the file on disk changes. A base64 decoder and a length-prefixed byte
 * reader complete the set.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class Serialize
    {
        /// <summary>
        /// Public fields, which XmlSerializer writes as elements just as it does public properties.
        /// </summary>
        public class ControlBE
        {
            public string Date;
            public string Password;
            public string Content;
        }

        #region Generic methods

        /// <summary>
        /// A null obj throws before the file is touched, so an existing file is left as it was. A
        /// fresh formatter is created for each call.
        /// </summary>
        public static void SerializeToFormatter<F>(object obj, string path) where F : IFormatter, new()
        {
            if ((object)obj == null)
            {
                throw new NullReferenceException("obj Cannot be Null.");
            }
            IFormatter formatter = (IFormatter)Activator.CreateInstance(typeof(F));
            SerializeToFormatter(obj, path, formatter);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the file holds another type; a missing file
        /// throws from OpenRead.
        /// </summary>
        public static T DeserializeFromFormatter<T, F>(string path) where F : IFormatter, new()
        {
            T result;

            IFormatter formatter = (IFormatter)Activator.CreateInstance(typeof(F));
            using (FileStream fs = File.OpenRead(path))
            {
                result = (T)formatter.Deserialize(fs);
            }

            return result;
        }

        /// <summary>
        /// T selects the serializer's type while obj is any object; XmlSerializer throws
        /// InvalidOperationException when obj is not a T. File.Create truncates first, so a failed
        /// serialize leaves a partial file.
        /// </summary>
        public static void SerializeToXML<T>(string path, object obj)
        {

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            try
            {
                using (FileStream fs = File.Create(path))
                {
                    serializer.Serialize(fs, obj);
                    fs.Close();
                }
            }

            catch (UnauthorizedAccessException)
            {
                // Only access denial is caught and turned into an error message; other I/O and
                // serialization errors propagate.
                EventDispatcher.getDataLayerEvents().SendMessage(Constant.ApplicationName, "O XD não tem acesso à pasta para efectuar a gravação", MessageType.Error);
            }
        }

        public static T DeserializeFromXML<T>(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using (FileStream fs = File.OpenRead(path))
            {
                T result = (T)serializer.Deserialize(fs);
                fs.Close();
                return result;
            }
        }

        /// <summary>
        /// StreamWriter with Encoding.UTF8 writes a byte order mark and overwrites any existing
        /// file, since append is false.
        /// </summary>
        public static void SerializeToXmlUft8<T>(string path, object obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
            {
                serializer.Serialize(sw, obj);
            }
        }

        public static T DeserializeFromXmlUtf8<T>(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            string contents = string.Empty;
            string content;
            Encoding encode = Localization.DetectTextEncoding(path, out contents, 1000);
            var lineArray = new System.Collections.Generic.List<string>();

            if (encode != Encoding.UTF8)
            {
                // Any file not detected as UTF-8 is read as code page 1252, whatever encoding was
                // detected.
                StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1252));
                while ((content = sr.ReadLine()) != null)
                {
                    Encoding srcEncodingFormat = Encoding.GetEncoding(1252);
                    Encoding dstEncodingFormat = Encoding.UTF8;
                    // Each line's text is encoded to 1252 bytes, converted to UTF-8 bytes and
                    // decoded back to a string.
                    byte[] originalByteString = srcEncodingFormat.GetBytes(content);
                    byte[] convertedByteString = Encoding.Convert
                                          (srcEncodingFormat,
                                           dstEncodingFormat,
                                           originalByteString);

                    var resultString = Encoding.UTF8.GetString(convertedByteString);

                    // Rewrites an XML declaration naming Windows-1252 so it matches the UTF-8
                    // bytes written below. The match is case-sensitive, so "windows-1252" is left
                    // unchanged.
                    if (resultString.Contains("Windows-1252"))
                    {
                        resultString = resultString.Replace("Windows-1252", "utf-8");
                    }
                    
                    lineArray.Add(resultString);
                }
                sr.Close();

                // Writes each line followed by a newline, so original line endings become
                // Environment.NewLine and the file ends with one.
                StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8);
                foreach (var line in lineArray)
                {
                    writer.Write(line);
                    writer.WriteLine(); // go to next line
                }
                writer.Close();
            }

            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {

                return (T)serializer.Deserialize(sr);
            }

        }

        #endregion
        #region Private methods

        /// <summary>
        /// File.Create truncates an existing file before the formatter writes.
        /// </summary>
        private static void SerializeToFormatter(object obj, string path, IFormatter formatter)
        {
            using (FileStream fs = File.Create(path))
            {
                formatter.Serialize(fs, obj);
            }    
        }

        #endregion

        #region Binary and string methods

        /// <summary>
        /// Only reverses base64: the text is decoded to bytes and read as UTF-8, with no key or
        /// cipher involved. Invalid base64 throws FormatException.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            byte[] bytes = Convert.FromBase64String(cipherText);
            return Encoding.UTF8.GetString(bytes);
        }


        /// <summary>
        /// Expects a 4-byte length in machine byte order followed by that many bytes; on
        /// little-endian, 03 00 00 00 41 42 43 yields three bytes. Each part must arrive in a
        /// single Read call, or it throws.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }


        #endregion
    }    
}
