namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// A total with the fees the payment adds: TorleDor's and the local one, in a currency.
    /// </summary>
    public class TotalWithFeesData
    {
        public decimal Total { get; set; }

        public decimal TorleDorFeeAmount { get; set; }

        public decimal LocalFeeAmount { get; set; }

        public string CurrencyISO4217Code { get; set; }

        /// <summary>
        /// Both fees together (the service's and the local one), without the total.
        /// </summary>
        public decimal GetTotalFees()
        {
            return TorleDorFeeAmount + LocalFeeAmount;
        }
    }
}
