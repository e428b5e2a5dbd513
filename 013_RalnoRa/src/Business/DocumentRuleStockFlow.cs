namespace RalnoRa.Business
{
    /// <summary>Stock directions a document rule accepts; same values as StockFlow.</summary>
    public enum DocumentRuleStockFlow
    {
        None = 0,
        Input = 1,
        Output = 2
    }
}
