/*
 * Holds a column's visible index for a cell template. It starts at -1 until a caller sets it, and
 * the setter accepts any value.
 */
namespace RalnoRa.Utils
{
    public class ColumnVisibleIndexCellTemplateParameters
    {
        private int _visibleIndex = -1;
        public int VisibleIndex
        {
            get => _visibleIndex;
            set => _visibleIndex = value;
        }
    }
}
