/*
 * Groups a document's issuer entity, its identifier and the transaction document itself.
 */
namespace RalnoRa.Entities.B2B
{
    public class B2BDocumentInfo
    {
        public Entity Issuer { get; set; }
        public string DocumentId { get; set; }
        public ItemTransactionDocument Document { get; set; }
    }
}
