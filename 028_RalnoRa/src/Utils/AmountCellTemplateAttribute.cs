/*
 * Marks a column for the right-aligned cell_amount template. Parameters exposes one
 * AmountCellTemplateParameters object, and the CurrencyField and IsPrice properties write through
 * to it. Decimal places are held apart from that object.
 */
namespace RalnoRa.Utils
{
    public class AmountCellTemplateAttribute : CellTemplateAttribute
    {
		#region Constructors

		public AmountCellTemplateAttribute()
		{
		}

		/// <summary>
		/// Field initializers run before the constructor body, so _parameters already exists here.
		/// </summary>
		public AmountCellTemplateAttribute(bool isPrice)
		{
			_parameters.IsPrice = isPrice;
		}

        public AmountCellTemplateAttribute(int decimalPlaces)
		{
			_decimalPlaces = decimalPlaces;
		}

		#endregion

		#region Properties

		private const string _dataTemplate = "cell_amount";
		private AmountCellTemplateParameters _parameters = new AmountCellTemplateParameters();
		/// <summary>
		/// Stays -1 unless the int constructor sets it; it is read-only afterwards and Parameters
		/// does not carry it.
		/// </summary>
		private int _decimalPlaces = -1;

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

		public int DecimalPlaces
		{
			get
			{
				return _decimalPlaces;
			}

		}


		#endregion

    }
}
