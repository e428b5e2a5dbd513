namespace RalnoRa.Entities
{
    /// <summary>
    /// Status of a document at the tax authority (AGT): P pending, V valid, I invalid, A cancelled, D not sent, H on hold.
    /// </summary>
    public enum FiscalDocumentStatus
    {
        I,
        V,
        P,
        A,
        D,
        H,
        /// <summary>The names the AGT screens give the final states: invalid, and valid (approved and issued).</summary>
        Invalid = I,
        Approved = V,
        Issued = V
    }

    /// <summary>The contingency indicator of a series (XConfigDocumentsSeriesBE.ContingencyIndicator): 1 normal, 2 contingency.</summary>
    public enum ContigenceIndicatorType
    {
        NotApplicable = 0,
        Normal = 1,
        Contigence = 2
    }

    /// <summary>The filter of the AGT documents by communication (AgtTransactionHistoryProvider.GetInvoiceStatusList).</summary>
    public enum AgtInvoiceStatusFilterOptions
    {
        All = 0,
        ByCommunicated = 1,
        NotCommunicated = 2
    }
}
