namespace RalnoRa.Business
{
    /// <summary>Kinds of documents the mobile collector sends, as document type categories (EDocumentType values).</summary>
    public enum XDPDocumentType
    {
        Invoice = 0,
        DeliveryDocument = 3
    }
}
