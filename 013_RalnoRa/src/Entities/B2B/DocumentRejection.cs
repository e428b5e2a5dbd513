/*
 * Records who rejected a document and the reason given.
 */
namespace RalnoRa.Entities.B2B
{
    public class DocumentRejection
    {
        public string RejectedBy { get; set; }
        public string Reason { get; set; }
    }
}
