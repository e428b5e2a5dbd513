namespace RalnoRa.Entities
{
    public partial class CXLogBE
    {
        /// <summary>
        /// Cashier account session the logged operation belongs to.
        /// </summary>
        public int CashierAccountSessionId { get; set; }
    }
}
