/*
 * Records who acknowledged a document by id and whether it was downloaded.
 */
namespace RalnoRa.Entities.B2B
{
    public class DocumentAcknowledgement
    {
        public string DocumentId { get; set; }
        public string AcknowledgedBy { get; set; }
        public bool Downloaded { get; set; }
    }
}
