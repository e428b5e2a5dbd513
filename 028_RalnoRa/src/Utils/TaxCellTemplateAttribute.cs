/*
 * Names the cell_taxItem template for a column and reports IsCellTemplate as false. Parameters and
 * alignment are inherited from CellTemplateAttribute.
 */
namespace RalnoRa.Utils
{
    public class TaxCellTemplateAttribute : CellTemplateAttribute
    {
		#region Constructors

		public TaxCellTemplateAttribute()
		{
		}


		#endregion

		#region Properties

		private const string _dataTemplate = "cell_taxItem";

		#endregion

		#region Getters / Setters

		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}

		public override bool IsCellTemplate
		{
			get
			{
				return false;
			}
		}

		#endregion
	}
}
