using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.CupponPrinting
{
    /// <summary>
    /// Builds a coupon layout (.dok) that prints tables: text and command lines, separators, and
    /// for each table a DBVAL block whose line holds the visible columns side by side in a coupon
    /// line of <see cref="LineWidth"/> characters (each column's share follows its relative width;
    /// numbers and right-aligned columns are aligned right). The column captions of a table's
    /// header are the layout variables HEADERn (see <see cref="Vars"/>).
    /// </summary>
    public class DynamicGridCuppon
    {
        public const int LineWidth = 40;

        private readonly StringBuilder _layout = new StringBuilder();

        /// <summary>The layout's variables, to be given to the printer with the layout.</summary>
        public Dictionary<string, string> Vars { get; } = new Dictionary<string, string>();

        /// <summary>A command line, e.g. FONTBOLD, TRUE gives &lt;&lt;FONTBOLD=TRUE&gt;&gt;.</summary>
        public void AddFunction(string function, string value)
        {
            _layout.Append("<<").Append(function).Append('=').Append(value).Append(">>\n");
        }

        public void AddLineText(string text)
        {
            _layout.Append(text).Append('\n');
        }

        /// <summary>A full line of '=' (double) or '-'.</summary>
        public void AddSeparator(bool doubleLine)
        {
            AddLineText(new string(doubleLine ? '=' : '-', LineWidth));
        }

        /// <summary>The table with a line of its column captions above it.</summary>
        public void AddTableWithHeader(List<BasicColumn> columns, Dictionary<string, string> columnsFormats, int tableIndex)
        {
            var header = new StringBuilder();
            foreach (var column in Layout(columns, columnsFormats))
            {
                string name = "HEADER" + Vars.Count;
                string caption = column.Item1.FieldCaption ?? column.Item1.FieldName ?? string.Empty;
                caption = caption.Length > column.Item2 ? caption.Substring(0, column.Item2) : caption;
                Vars[name] = column.Item3 == 'R' ? caption.PadLeft(column.Item2) : caption.PadRight(column.Item2);
                header.Append(header.Length > 0 ? " " : string.Empty).Append("[$").Append(name).Append(']');
            }
            AddLineText(header.ToString());
            AddSeparator(false);
            AddTable(columns, columnsFormats, tableIndex);
        }

        /// <summary>The rows of the printer's data table number <paramref name="tableIndex"/>.</summary>
        public void AddTable(List<BasicColumn> columns, Dictionary<string, string> columnsFormats, int tableIndex)
        {
            string row = string.Join(" ", Layout(columns, columnsFormats).Select(c => "[#" + c.Item1.FieldName + "," + c.Item2 + "," + c.Item3 + "]"));
            _layout.Append("<<DBVAL=BEGIN ").Append(tableIndex).Append(">>\n").Append(row).Append("\n<<DBVAL=END>>\n");
        }

        public void SaveFile(string fileName)
        {
            File.WriteAllText(fileName, _layout.ToString());
        }

        /// <summary>The visible columns in order, with their width in characters and alignment (L, C or R).</summary>
        private static List<Tuple<BasicColumn, int, char>> Layout(List<BasicColumn> columns, Dictionary<string, string> columnsFormats)
        {
            List<BasicColumn> visible = columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            double totalWidth = visible.Sum(c => c.Width > 0 ? c.Width : 1);
            int room = LineWidth - Math.Max(0, visible.Count - 1);
            return visible.Select(c =>
            {
                int width = Math.Max(1, (int)(room * (c.Width > 0 ? c.Width : 1) / totalWidth));
                char align = c.HorizontalAlignment == ColumnHorizontalContentAlignment.Right || (columnsFormats != null && columnsFormats.ContainsKey(c.FieldName)) ? 'R'
                    : c.HorizontalAlignment == ColumnHorizontalContentAlignment.Center ? 'C' : 'L';
                return Tuple.Create(c, width, align);
            }).ToList();
        }
    }
}
