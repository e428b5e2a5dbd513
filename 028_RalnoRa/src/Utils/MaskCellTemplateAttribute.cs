/*
 * Column attribute for the cell_mask template. The mask string given to the constructor becomes
 * Parameters unchanged. Alignment is right unless the caller passes another
 * ColumnHorizontalContentAlignment.
 */
namespace RalnoRa.Utils
{
    public class MaskCellTemplateAttribute : CellTemplateAttribute
    {
		#region Properties

		private const string _dataTemplate = "cell_mask";
		private string _parameters;
		private ColumnHorizontalContentAlignment _horizontalContentAlignment;

		#endregion

		#region Constructors

		/// <summary>
		/// The mask is required; only the alignment has a default.
		/// </summary>
		public MaskCellTemplateAttribute(string mask, ColumnHorizontalContentAlignment horizontalContentAlignment = ColumnHorizontalContentAlignment.Right)
		{
			_parameters = mask;
			_horizontalContentAlignment = horizontalContentAlignment;
		}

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
				return _horizontalContentAlignment;
			}
		}

		#endregion
	}

}
