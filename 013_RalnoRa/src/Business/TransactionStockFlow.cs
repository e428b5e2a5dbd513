using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>A line's stock flow by the names the import uses (values of StockFlow).</summary>
    public static class TransactionStockFlow
    {
        public const StockFlow None = StockFlow.none;
        public const StockFlow Ingoing = StockFlow.ingoing;
        public const StockFlow Outgoing = StockFlow.outgoing;
    }
}
