namespace RalnoRa.Business
{
    /// <summary>A document type's stock flow (the StockFlow column) by the names the batch checks use; same values as StockFlow.</summary>
    public enum StockFlowType
    {
        Ignore = 0,
        Ingoing = 1,
        Outgoing = 2,
        Transfer = 3,
        Count = 4
    }
}
