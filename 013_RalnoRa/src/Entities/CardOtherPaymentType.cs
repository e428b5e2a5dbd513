namespace RalnoRa.Entities
{
    /// <summary>
    /// Holds a value associated with a "Other" for Card payment.
    /// </summary>
    public class CardOtherPaymentType : Framework.BindableBase
    {
        private decimal _amount;

        /// <summary>
        /// Instantianates a new CardOtherPaymentType
        /// </summary>
        public CardOtherPaymentType()
        {
        }

        /// <summary>
        /// For the "Other" entry holds the payment type.
        /// </summary>
        public PaymentTypeBE PaymentType { get; set; }

        /// <summary>
        /// The value related with the "Other" entry.
        /// </summary>
        public decimal Amount
        {
            get { return _amount; }
            set
            {
                // Every assignment raises the change notification, even when the value is
                // unchanged, so bound views refresh each time.
                _amount = value;
                RaisePropertyChanged("Amount");
            }
        }

        /// <summary>
        /// Changes the amount associated with this "Other" value.
        /// </summary>
        /// <param name="newAmount">New amount</param>
        public void ChangeAmount(decimal newAmount)
        {
            // Goes through the Amount setter so its notification fires as well.
            Amount = newAmount;
            RaisePropertyChanged("Amount");
        }
    }
}
