using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// The tax free file of a sale, as uploaded to the tax free operator: seller, traveller, refund
    /// and invoice. Written as XML.
    /// </summary>
    public class TaxFreeFileUpload
    {
        public Seller Seller { get; set; }

        public Buyer Buyer { get; set; }

        public Refund Refund { get; set; }

        public Invoice Invoice { get; set; }

        /// <summary>Writes <paramref name="data"/> to <paramref name="path"/> as UTF-8 XML, creating the folder when missing.</summary>
        public void GenerateXML(string path, TaxFreeFileUpload data)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            var serializer = new XmlSerializer(typeof(TaxFreeFileUpload));
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var writer = XmlWriter.Create(path, settings))
            {
                var names = new XmlSerializerNamespaces();
                names.Add(string.Empty, string.Empty);
                serializer.Serialize(writer, data, names);
            }
        }
    }
}
