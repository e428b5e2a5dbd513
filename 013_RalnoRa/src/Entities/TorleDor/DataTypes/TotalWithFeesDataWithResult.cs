namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// The answer to blocking a card for payment: the total with fees and whether the block
    /// succeeded (false, with zeros, when the card's total changed since the app showed it).
    /// </summary>
    public class TotalWithFeesDataWithResult : TotalWithFeesData
    {
        public bool Result { get; set; }

        public TotalWithFeesDataWithResult()
        {
        }

        public TotalWithFeesDataWithResult(decimal total, decimal torleDorFeeAmount, decimal localFeeAmount, DocumentCurrencyBE currency, bool result)
            : this(total, torleDorFeeAmount, localFeeAmount, currency?.KeyId, result)
        {
        }

        public TotalWithFeesDataWithResult(decimal total, decimal torleDorFeeAmount, decimal localFeeAmount, string currencyISO4217Code, bool result)
        {
            Total = total;
            TorleDorFeeAmount = torleDorFeeAmount;
            LocalFeeAmount = localFeeAmount;
            CurrencyISO4217Code = currencyISO4217Code;
            Result = result;
        }
    }
}
