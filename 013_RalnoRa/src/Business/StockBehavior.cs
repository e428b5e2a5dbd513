using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>A line's stock behaviour by the names the tax point checks use (values of StockBehaviour).</summary>
    public static class StockBehavior
    {
        /// <summary>The line moves available stock.</summary>
        public const StockBehaviour Normal = StockBehaviour.Available;
        public const StockBehaviour Order = StockBehaviour.Order;
        public const StockBehaviour Consignment = StockBehaviour.Consignment;
    }
}
