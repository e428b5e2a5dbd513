namespace RalnoRa.Entities
{
    /// <summary>
    /// Status of a document at the tax authority (AGT): P pending, V valid, I invalid, A cancelled, D not sent, H on hold.
    /// </summary>
    public enum FiscalDocumentStatus
    {
        P,
        V,
        I,
        A,
        D,
        H
    }
}
