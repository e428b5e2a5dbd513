/*
 * Plain data describing a Cloudware document series: document type, prefix, description and two
 * registration flags.
 */
namespace RalnoRa.Cloudware
{
    public class CloudwareDocumentSeries
    {
        public string DocumentType { get; set; }
        public string Prefix { get; set; }
        public string Description { get; set; }
        public bool ExternalRegistration { get; set; }
        public bool ManualRegistration { get; set; }
    }
}
