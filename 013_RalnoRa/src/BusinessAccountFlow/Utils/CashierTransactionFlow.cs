namespace RalnoRa.BusinessAccountFlow.Utils
{
    /// <summary>
    /// Who receives a document's payment (the document type's CashierFlow column): the cashier's
    /// drawer or the business account (bank).
    /// </summary>
    public enum CashierTransactionFlow
    {
        None = 0,
        CashierReceivesValue = 1,
        BusinessReceivesValue = 2
    }
}
