/*
 * Turns an NFC-e element into its schema object T through ToBasic, then writes it as XML to a file
 * or to a compact string, or validates an XML file against the XSD files chosen by T. During
 * validation a reader walks the whole file while a handler appends one line per problem to an
 * instance field, which the check clears first and returns at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;
using System.Xml.Serialization;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Elements
{
    public abstract class NFCeElement<T>
    {

        /// <summary>
        /// Builds a new schema object from the current property values; each serializer calls it on
        /// every run.
        /// </summary>
        public abstract T ToBasic();

        /// <summary>
        /// Metodo que serializa a classe instanciada em objeto XML.
        /// </summary>
        /// <param name="xmlLocation"></param>
        /// <returns></returns>
        public bool ToXML(string xmlLocation)
        {

            // Sits outside the try, so an exception from ToBasic reaches the caller instead of
            // becoming false.
            var objeto = this.ToBasic();
            try
            {
                // A path with no parent makes GetParent return null, which lands in the catch and
                // returns false.
                Directory.GetParent(xmlLocation).Create();

                var serializer = new XmlSerializer(objeto.GetType());

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

                var xws = new XmlWriterSettings();
                xws.OmitXmlDeclaration = true;
                xws.Indent = false;
                xws.Encoding = Encoding.UTF8;
                // Output is one unindented UTF-8 line with no declaration; invalid XML characters
                // are written without being rejected.
                xws.CheckCharacters = false;

                using (var xmlWriter = XmlWriter.Create(xmlLocation, xws))
                {
                    serializer.Serialize(xmlWriter, objeto, ns);
                    xmlWriter.Close();
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure while creating the folder, serializing or writing is reported only
                // as false.
                return false;
            }
        }

        /// <summary>
        /// Metodo que serializa a classe instanciada em uma string.
        /// </summary>
        /// <returns>Retorna string que serializa o XML</returns>
        public string ToXMLString()
        {

            var objeto = this.ToBasic();
            XElement element;

            var serializer = new XmlSerializer(typeof(T));
            using (var memoryStream = new MemoryStream())
            using (TextReader reader = new StreamReader(memoryStream, Encoding.UTF8))
            {
                serializer.Serialize(memoryStream, objeto);
                // Rewinds after writing so the reader starts at the first byte; otherwise the load
                // finds no root element and throws.
                memoryStream.Position = 0;

                element = XElement.Load(reader);

                // Drops the xmlns:xsd and xmlns:xsi declarations on the root, whose local names
                // are xsd and xsi.
                element.Attributes().Where(x => x.Name.LocalName.Equals("xsd") || x.Name.LocalName.Equals("xsi")).Remove();
            }
            return XElement.Parse(element.ToString()).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Metodo que checa toda a integridade do XML e monta o string de erro se houver.
        /// </summary>
        /// <param name="schemaFolderPath"></param>
        /// <param name="xmlLocation"></param>
        /// <returns></returns>
        public string CheckXMLIntegrity(string schemaFolderPath, string xmlLocation)
        {
            // For a T other than these two, no file is added here, so only inline or
            // schemaLocation schemas in the document apply.
            var xsdMarkup = new XmlSchemaSet();

            if (typeof(T) == typeof(TEnviNFe))
            {
                xsdMarkup.Add(null, XmlReader.Create(Path.Combine(schemaFolderPath, "enviNFe_v4.00.xsd")));
                xsdMarkup.Add(null, XmlReader.Create(Path.Combine(schemaFolderPath, "leiauteNFe_v4.00.xsd")));
                xsdMarkup.Add(null, XmlReader.Create(Path.Combine(schemaFolderPath, "xmldsig-core-schema_v1.01.xsd")));
            }
            else if (typeof(T) == typeof(TEnvEvento))
            {
                xsdMarkup.Add(null, XmlReader.Create(Path.Combine(schemaFolderPath, "envEventoCancNFe_v1.00.xsd")));
                xsdMarkup.Add(null, XmlReader.Create(Path.Combine(schemaFolderPath, "eventoCancNFe_v1.00.xsd")));
                xsdMarkup.Add(null, XmlReader.Create(Path.Combine(schemaFolderPath, "leiauteEventoCancNFe_v1.00.xsd")));
                xsdMarkup.Add(null, XmlReader.Create(Path.Combine(schemaFolderPath, "xmldsig-core-schema_v1.01.xsd")));
            }

            var rs = new XmlReaderSettings();
            rs.ValidationType = ValidationType.Schema;
            rs.ConformanceLevel = ConformanceLevel.Document;
            rs.ValidationFlags = rs.ValidationFlags | XmlSchemaValidationFlags.ProcessInlineSchema |
                XmlSchemaValidationFlags.ProcessSchemaLocation;
            // Schema errors go to the handler instead of being thrown; malformed XML still throws
            // from Read.
            rs.ValidationEventHandler += new ValidationEventHandler(rs_ValidationEventHandler);

            rs.Schemas = xsdMarkup;

            strErrorMsg = null;

            using (var r = XmlReader.Create(xmlLocation, rs))
            {
                // The handler fires inside Read, before this assignment, so PreviousRead shows the
                // previous node's Value, which is empty for element nodes.
                while (r.Read())
                {
                    lastElement = r.Value;
                }
            }

            // Null when validation raised nothing; the text is reset at the start of each call.
            return strErrorMsg;
        }

        /// <summary>
        /// Layout version text written in the versao attributes ("4.00" for v400).
        /// </summary>
        public static string GetVersionName(NFCeVersion version)
        {
            return EnumHelper.GetXmlValueAs<string>(version);
        }

        public static NFCeVersion GetVersionEnum(string version)
        {
            return EnumHelper.FromXmlValue<NFCeVersion>(version);
        }

        #region Métodos Internos

        private string lastElement;
        private string strErrorMsg;

        /// <summary>
        /// Appending to the null left by CheckXMLIntegrity gives just the new text; each event adds
        /// a line like ERROR|ElementName:vPag|PreviousRead:|LineNumber:1|message followed by CRLF.
        /// </summary>
        private void rs_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Warning)
                this.strErrorMsg += "WARNING|";
            else
                this.strErrorMsg += "ERROR|";

            this.strErrorMsg += "ElementName:" + ((XmlReader)sender).Name + "|" + "PreviousRead:" + lastElement + "|" + "LineNumber:" + e.Exception.LineNumber + "|" +
                e.Exception.Message + "\r\n";
        }

        #endregion

    }
}
