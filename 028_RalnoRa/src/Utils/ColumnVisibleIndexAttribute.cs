/*
 * Sets a column's visible index without choosing a cell template. DataTemplate is null,
 * IsCellTemplate is false, and Parameters holds a ColumnVisibleIndexCellTemplateParameters built
 * from the constructor's index.
 */
namespace RalnoRa.Utils
{
    public class ColumnVisibleIndexAttribute : CellTemplateAttribute
    {
                /// <summary>Constructor for ColumnVisibleIndexAttribute</summary>
		public ColumnVisibleIndexAttribute(int visibleIndex)
		{
			_parameters = new ColumnVisibleIndexCellTemplateParameters() { VisibleIndex = visibleIndex };
		}

		private const string _dataTemplate = null;
        private ColumnVisibleIndexCellTemplateParameters _parameters;

		public override string DataTemplate
		{
			get
			{
				return null;
			}
		}

		public override bool IsCellTemplate
		{
			get
			{
				return false;
			}
		}

        public override object Parameters
        {
            get
            {
                return _parameters;
            }
        }
    }
}
