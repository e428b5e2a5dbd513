/*
 * Holds a column's visible index for ColumnVisibleIndexAttribute. The value is -1 until set, and
 * the attribute's only constructor always sets it from its argument.
 */
namespace RalnoRa.Utils
{
    public class ColumnVisibleIndexCellTemplateParameters
    {
				#region Constructors

		public ColumnVisibleIndexCellTemplateParameters()
		{
		}

        #endregion

		#region Properties

		private int _visibleIndex = -1;

        #endregion

        #region Getters/Setters

        public int VisibleIndex
        {
            get
            {
                return _visibleIndex;
            }
            set
            {
                _visibleIndex = value;
            }
        }

        #endregion
    }
}
