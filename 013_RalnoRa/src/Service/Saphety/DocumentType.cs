/*
 * Five document kinds with implicit values, from Invoice 0 to SimplifiedInvoice 4.
 */
namespace RalnoRa.Service.Saphety
{
    public enum DocumentType
    {
        Invoice,
        CreditNote,
        DebitNote,
        InvoiceReceipt,
        SimplifiedInvoice,
    }
}
