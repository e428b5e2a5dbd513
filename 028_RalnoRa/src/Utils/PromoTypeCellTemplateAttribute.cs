/*
 * Names the cell_promoType template for a column while reporting IsCellTemplate as false. It sets
 * no parameters, so Parameters comes from CellTemplateAttribute.
 */
namespace RalnoRa.Utils
{
	public class PromoTypeCellTemplateAttribute : CellTemplateAttribute
	{
		#region Constructors

		public PromoTypeCellTemplateAttribute()
		{
		}



		#endregion

		#region Properties

		private const string _dataTemplate = "cell_promoType";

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
