/*
 * Column attribute for the cell_text template, reported as a cell template, with an optional
 * maximum text length. MaxLength is 0 unless the int constructor or a named argument sets it.
 */
namespace RalnoRa.Utils
{
  public  class TextCellTemplateAttribute : CellTemplateAttribute
    {
		#region Constructors

		public TextCellTemplateAttribute()
		{
		}

		public TextCellTemplateAttribute(int textMaxLength)
		{
			MaxLength = textMaxLength;
		}

		#endregion

		#region Properties

		private const string _dataTemplate = "cell_text";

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
				return true;
			}
		}

		public int MaxLength {get;set;}

		#endregion
	}
}
