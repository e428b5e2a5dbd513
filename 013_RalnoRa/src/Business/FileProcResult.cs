using System.Xml.Serialization;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// The tax authority's answer to a transport documents file (fileProcessingResult): the code
    /// given to each document and the errors by line.
    /// </summary>
    [XmlRoot("FileProcResult")]
    public class FileProcResult
    {
        [XmlElement("DocumentInfo")]
        public AtDocumentInfo[] DocumentInfo { get; set; } = new AtDocumentInfo[0];

        [XmlElement("Error")]
        public ATErrorBE[] Error { get; set; } = new ATErrorBE[0];
    }
}
