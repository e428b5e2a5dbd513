/*
 * Column attribute for the right-aligned cell_quantity template. Parameters returns one
 * QuantityCellTemplateParameters object. The document-type constructor and the DocumentType and
 * DecimalPlaces properties all write into it, so values given as named attribute arguments reach
 * the template.
 */
namespace RalnoRa.Utils
{
    public class QuantityCellTemplateAttribute : CellTemplateAttribute
    {

		#region Constructors

		public QuantityCellTemplateAttribute()
		{
		}

		/// <summary>
		/// Field initializers run first, so _parameters is ready when the document type is stored.
		/// </summary>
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
		/// The document type whose quantity decimals the cell follows (purchase and stock documents
		/// have their own setting); written through to the parameters object.
		/// </summary>
		public RalnoRa.Entities.EDocumentType DocumentType
		{
			get
			{
				return _parameters.DocumentType;
			}
			set
			{
				_parameters.DocumentType = value;
			}
		}

		/// <summary>
		/// Keeps whatever QuantityCellTemplateParameters starts with, since neither constructor
		/// sets it.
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
