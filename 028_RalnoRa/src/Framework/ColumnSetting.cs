/*
 * A plain holder for one column's field name, visibility, position and width.
 */
namespace RalnoRa.Framework
{
    public class ColumnSetting
    {
        public ColumnSetting()
        {

        }

        public string FieldName { get; set; }

        public bool Visible { get; set; }

        public int VisibleIndex { get; set; }

        public double Width { get; set; }
    }
}
