using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A column of a table as printed or exported (coupon, PDF, file): the field it shows, its
    /// caption, place, relative width, alignment and value format.
    /// </summary>
    public class BasicColumn
    {
        public string FieldName { get; set; }

        public string FieldCaption { get; set; }

        public bool Visible { get; set; } = true;

        public int VisibleIndex { get; set; }

        /// <summary>Relative width among the table's columns; 0 or less for the default.</summary>
        public double Width { get; set; }

        public ColumnHorizontalContentAlignment HorizontalAlignment { get; set; }

        /// <summary>Format of the values (a .NET format string), empty for their plain text.</summary>
        public string Format { get; set; }

        /// <summary>The column of a data table, in its place, with its caption.</summary>
        public static explicit operator BasicColumn(DataColumn column)
        {
            return new BasicColumn
            {
                FieldName = column.ColumnName,
                FieldCaption = column.Caption,
                VisibleIndex = column.Ordinal
            };
        }
    }
}
