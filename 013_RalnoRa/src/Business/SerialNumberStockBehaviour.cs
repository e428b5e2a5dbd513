using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>Stock behaviours that matter to serial numbers (compared with the document type's StockBehaviour column).</summary>
    public static class SerialNumberStockBehaviour
    {
        /// <summary>Reservations (orders): serial numbers are only given when the stock really moves.</summary>
        public const int StockEntryOnReservations = (int)StockBehaviour.Order;
    }
}
