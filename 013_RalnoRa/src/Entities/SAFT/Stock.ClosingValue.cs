namespace RalnoRa.Entities.SAFT
{
    public partial class Stock
    {
        /// <summary>
        /// Value of the closing stock, at the last or the average cost price.
        /// </summary>
        public decimal ClosingStockValue { get; set; }
    }
}
