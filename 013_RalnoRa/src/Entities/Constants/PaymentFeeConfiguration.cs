namespace RalnoRa.Entities.Constants
{
    /// <summary>
    /// The fee settings charged on a card payment: a flat amount plus a percentage of the total
    /// (the percentage part kept between a minimum and, when not 0, a maximum, in the fee's
    /// currency), charged as a line of the item ProductSku.
    /// </summary>
    public class PaymentFeeConfiguration
    {
        public string ProductSku { get; set; }
        public int CurrencyId { get; set; }

        /// <summary>
        /// The fee's currency as the card payment service names it (ISO 4217).
        /// </summary>
        public string CurrencyISO4217Code { get; set; }

        public decimal FeeFlatAmount { get; set; }
        public decimal FeeRatio { get; set; }
        public decimal FeeRatioMinimumAmount { get; set; }
        public decimal FeeRatioMaximumAmount { get; set; }

        /// <summary>
        /// A fee is charged when it has an item to charge it as and some amount or percentage.
        /// </summary>
        public bool IsActive()
        {
            return !string.IsNullOrWhiteSpace(ProductSku) && (FeeFlatAmount > 0 || FeeRatio > 0 || FeeRatioMinimumAmount > 0);
        }

        public PaymentFeeConfiguration Clone()
        {
            return (PaymentFeeConfiguration)MemberwiseClone();
        }

        /// <summary>
        /// Takes the other configuration's settings, keeping this instance (its owner keeps the
        /// reference).
        /// </summary>
        public void CopyFrom(PaymentFeeConfiguration other)
        {
            ProductSku = other.ProductSku;
            CurrencyId = other.CurrencyId;
            CurrencyISO4217Code = other.CurrencyISO4217Code;
            FeeFlatAmount = other.FeeFlatAmount;
            FeeRatio = other.FeeRatio;
            FeeRatioMinimumAmount = other.FeeRatioMinimumAmount;
            FeeRatioMaximumAmount = other.FeeRatioMaximumAmount;
        }
    }

    /// <summary>
    /// The fees of one payment: the business's own (local) and the card payment service's, the
    /// latter charged on the total with the local fee.
    /// </summary>
    public class PaymentFeeConfigurations
    {
        public PaymentFeeConfigurations(PaymentFeeConfiguration localFees, PaymentFeeConfiguration torleDorFees)
        {
            LocalFees = localFees;
            TorleDorFees = torleDorFees;
        }

        public PaymentFeeConfiguration LocalFees { get; }
        public PaymentFeeConfiguration TorleDorFees { get; }

        public bool IsActive()
        {
            return (LocalFees?.IsActive() ?? false) || (TorleDorFees?.IsActive() ?? false);
        }
    }
}
