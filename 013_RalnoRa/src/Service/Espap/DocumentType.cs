/*
 * Three document kinds with implicit values: Invoice 0, CreditNote 1, DebitNote 2.
 */
namespace RalnoRa.Service.Espap
{
    public enum DocumentType
    {
        Invoice,
        CreditNote,
        DebitNote,
    }
}
