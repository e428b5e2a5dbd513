using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Easy way to add money to an amount of Cash.
    /// </summary>
    public class CurrencyPaymentType : Framework.BindableBase
    {
        private int _quantity;
        private decimal _value;

        /// <summary>
        /// Instantianates a new CurrencyPaymentType.
        /// </summary>
        public CurrencyPaymentType()
        {
        }

        /// <summary>
        /// The Picture associated with the money denomination. If available
        /// will be displayed, if not a bubble will be displayed with the 
        /// denomination value instead.
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// The quantity of money associated with this register (12 x 1 €)
        /// </summary>
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                // Total and CanDecreaseOne both derive from the quantity, so they are notified
                // together with it to keep bound views consistent.
                _quantity = value;
                RaisePropertyChanged("Quantity");
                RaisePropertyChanged("CanDecreaseOne");
                RaisePropertyChanged("Total");
            }
        }

        /// <summary>
        /// The value associated with this money denomination. (1 x 1€)
        /// </summary>
        public decimal CurrencyValue
        {
            get { return _value; }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Returns the total.
        /// </summary>
        public decimal Total
        {
            get
            {
                // The int converts to decimal exactly, so no rounding occurs; for example 12 x
                // 1.00 gives 12.00.
                return (decimal)_quantity * _value;
            }
        }

        /// <summary>
        /// Increases the quantity by one.
        /// </summary>
        public DelegateCommand<Framework.CommandParameter> AddCommand
        {
            get
            {
                // A new command is built on every read; the increment goes through the Quantity
                // setter so all dependent notifications fire.
                return new DelegateCommand<CommandParameter>("AddCommand", (_) => Quantity++);
            }
        }

        /// <summary>
        /// Decreases the quantity by one.
        /// </summary>
        public DelegateCommand<CommandParameter> DecreaseCommand
        {
            get
            {
                // The decrement also goes through the setter, refreshing Total and CanDecreaseOne.
                return new DelegateCommand<CommandParameter>("DecreaseCommand", (_) => Quantity--);
            }
        }

        /// <summary>
        /// Returns if the quantity can be decreased by one.
        /// </summary>
        public bool CanDecreaseOne
        {
            get
            {
                // Zero is the threshold: decreasing is offered only while at least one unit is
                // counted.
                return _quantity > 0;
            }
        }

        /// <summary>
        /// Changes quantity to the corresponding value.
        /// </summary>
        /// <param name="newQuantity">New Quantity.</param>
        public void ChangeQuantity(int newQuantity)
        {
            // Assigning through the property raises Quantity, CanDecreaseOne and Total.
            Quantity = newQuantity;
            RaisePropertyChanged("Quantity");
            RaisePropertyChanged("Total");
        }
    }
}
