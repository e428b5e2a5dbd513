/*
 * Carries a document id together with source and destination VAT numbers.
 */
namespace RalnoRa.Entities.B2B;

public class B2BDocumentInfoResponse
{
    /// <summary>
    /// Allows creation without arguments, with the properties assigned later.
    /// </summary>
    public B2BDocumentInfoResponse()
    {
            
    }
        
    public B2BDocumentInfoResponse(string vat, string destinationVat, string documentId)
    {
        Vat = vat;
        DestinationVat = destinationVat;
        DocumentId = documentId;
    }
        
    public string DestinationVat { get; set; }
    public string DocumentId { get; set; }
    public string Vat { get; set; }
}
