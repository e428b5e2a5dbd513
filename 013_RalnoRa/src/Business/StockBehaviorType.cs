namespace RalnoRa.Business
{
    /// <summary>
    /// A document type's stock behaviour (the StockBehaviour column) as active or passive: orders
    /// (1) reserve stock without moving it. Same values as StockBehaviour.
    /// </summary>
    public enum StockBehaviorType
    {
        Active = 0,
        Passive = 1,
        Consignment = 2
    }
}
