/*
 * Column attribute for the right-aligned cell_amount_with_credit_debit template, which holds
 * labels for a positive and a negative balance. Parameters returns an
 * AmountWithDebitCreditCellTemplateParameters object, and every property here reads or writes that
 * object.
 */
namespace RalnoRa.Utils
{
    public class AmountWithDebitCreditCellTemplateAttribute : CellTemplateAttribute
    {
		#region Constructors

                /// <summary>
                /// With no arguments the labels are "D" for positive and "C" for negative; p and n
                /// replace them in that order.
                /// </summary>
                public AmountWithDebitCreditCellTemplateAttribute(string p = "D",string n = "C")
			: base(true)
		{
			_parameters.PositiveBalanceLabel = p;
			_parameters.NegativeBalanceLabel = n;
		}

		/// <summary>
		/// Chosen only when the bool is passed: ("Dr", "Cr", true) sets both labels and sets
		/// IsPrice to true. Two strings alone resolve to the constructor above.
		/// </summary>
		public AmountWithDebitCreditCellTemplateAttribute(string p, string n, bool isPrice)
			: base(true)
		{
			_parameters.IsPrice = isPrice;
			_parameters.PositiveBalanceLabel = p;
			_parameters.NegativeBalanceLabel = n;
		}

		#endregion

		#region Properties

		private const string _dataTemplate = "cell_amount_with_credit_debit";
		private AmountWithDebitCreditCellTemplateParameters _parameters = new AmountWithDebitCreditCellTemplateParameters();

		#endregion

		#region Getters / Setters

		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}

		public override object Parameters
		{
			get
			{
				return _parameters;
			}
		}

		public override ColumnHorizontalContentAlignment HorizontalContentAlignment
		{
			get
			{
				return ColumnHorizontalContentAlignment.Right;
			}
		}

		public string CurrencyField
		{
			get
			{
				return _parameters.CurrencyField;
			}
			set
			{
				_parameters.CurrencyField = value;
			}
		}

		public bool IsPrice
		{
			get
			{
				return _parameters.IsPrice;
			}
			set
			{
				_parameters.IsPrice = value;
			}
		}

        public string PositiveBalanceLabel
        {
            get
            {
                return _parameters.PositiveBalanceLabel;
            }
            set
            {
                _parameters.PositiveBalanceLabel = value;
            }
        }

		public string NegativeBalanceLabel
		{
			get
			{
				return _parameters.NegativeBalanceLabel;
			}
			set
			{
				_parameters.NegativeBalanceLabel = value;
			}
		}

		#endregion
    }
}
