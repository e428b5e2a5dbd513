namespace RalnoRa.Entities
{
    public partial class WarehouseBE
    {
        /// <summary>
        /// Outgoing lines take their batches automatically from this warehouse's stock.
        /// </summary>
        public bool AutoFillBatches { get; set; }
    }
}
