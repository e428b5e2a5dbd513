namespace RalnoRa.Utils
{
    /// <summary>
    /// Quantity column; its decimal places live in the parameters object the grid reads.
    /// </summary>
    public class QuantityCellTemplateAttribute : CellTemplateAttribute
    {

		#region Constructors

		public QuantityCellTemplateAttribute()
		{
		}

		public QuantityCellTemplateAttribute(RalnoRa.Entities.EDocumentType documentType)
		{
			_parameters.DocumentType = documentType;
		}

		#endregion

		#region Properties

		private const string _dataTemplate = "cell_quantity";
		private QuantityCellTemplateParameters _parameters = new QuantityCellTemplateParameters();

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

		/// <summary>
		/// Writes through to the parameters object, so the grid sees whatever value is set here.
		/// </summary>
		public int DecimalPlaces
		{
			get
			{
				return _parameters.DecimalPlaces;
			}
			set
			{
				_parameters.DecimalPlaces = value;
			}
		}

		#endregion
	}
}
