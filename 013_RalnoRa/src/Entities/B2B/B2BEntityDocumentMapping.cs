/*
 * Links a document nature, with optional origin key and series, to a target document type and
 * series.
 */
namespace RalnoRa.Entities.B2B
{
    public class B2BEntityDocumentMapping
    {
        public string DocumentNature { get; set; }
        public string OriginDocKeyId { get; set; }
        public int? OriginSerieId { get; set; }
        public int DocumentTypeId { get; set; }
        public int Serie { get; set; }
    }
}
