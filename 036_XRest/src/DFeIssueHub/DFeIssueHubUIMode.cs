namespace XRest.DFeIssueHub
{
    /// <summary>
    /// What the Brazilian fiscal document screen is opened to issue: a sale document, a goods
    /// return, a credit or debit note on an earlier document, or the NF-e of a contract.
    /// </summary>
    public enum DFeIssueHubUIMode
    {
        Standard,
        GoodsReturn,
        CreditNote,
        DebitNote,
        ContractNFe
    }
}
