/*
 * Column attribute for the right-aligned cell_amount_w_currencyField template. The only
 * constructor requires a currency field name and stores it in an AmountCellTemplateParameters
 * object that Parameters returns. CurrencyField and IsPrice read and write that same object, so
 * setting them as named attribute arguments changes what the template receives.
 */
namespace RalnoRa.Utils {
    public class AmountWithCurrencyFieldCellTemplateAttribute : CellTemplateAttribute {
        #region Constructors

        public AmountWithCurrencyFieldCellTemplateAttribute(string currencyField)
            : base(true)
        {
            _parameters.CurrencyField = currencyField;
        }

        #endregion

        #region Properties

        private const string _dataTemplate = "cell_amount_w_currencyField";
        /// <summary>
        /// Created by its initializer before the constructor body runs, so the constructor can
        /// write to it.
        /// </summary>
        private AmountCellTemplateParameters _parameters = new AmountCellTemplateParameters();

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
        #endregion
    }
}
