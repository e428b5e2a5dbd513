// Stand-in for XLSExport (found nowhere): a one-sheet .xls document of cells with values, fonts, colours, formats and
// alignments, written through the served NPOI.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace XLSExport
{
    public enum Alignment
    {
        General = 0,
        Left = 1,
        Centered = 2,
        Right = 3
    }

    public class ExcelColor
    {
        public ExcelColor(System.Drawing.Color color, int index)
        {
            Color = color;
            Index = index;
        }

        internal System.Drawing.Color Color { get; }

        internal int Index { get; }

        public static ExcelColor Black => new ExcelColor(System.Drawing.Color.Black, 0);
    }

    /// <summary>A cell of the document; made with its row and column (from 0), it belongs to the document.</summary>
    public class Cell
    {
        public Cell(int row, int column, ExcelDocument document)
        {
            Row = row;
            Column = column;
            document.Cells[(row, column)] = this;
        }

        public int Row { get; }

        public int Column { get; }

        public object Value { get; set; }

        public System.Drawing.Font Font { get; set; }

        public ExcelColor ForeColor { get; set; }

        public Alignment Alignment { get; set; }

        /// <summary>The number format of the value, e.g. "0.00".</summary>
        public string Format { get; set; }
    }

    public class ExcelDocument
    {
        private readonly Dictionary<int, int> _widths = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _outlineLevels = new Dictionary<int, int>();

        internal Dictionary<(int, int), Cell> Cells { get; } = new Dictionary<(int, int), Cell>();

        public string UserName { get; set; }

        public int CodePage { get; set; }

        /// <summary>The font of cells that name none.</summary>
        public System.Drawing.Font DefaultFont { get; set; } = new System.Drawing.Font("Arial", 10);

        /// <summary>The width of a column in pixels.</summary>
        public void ColumnWidth(int column, int width)
        {
            _widths[column] = width;
        }

        /// <summary>Writes the table from the first row: its column names first when header.</summary>
        public void WriteDataTabel(DataTable table, bool header)
        {
            int row = 0;
            if (header)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                    new Cell(row, c, this) { Value = string.IsNullOrEmpty(table.Columns[c].Caption) ? table.Columns[c].ColumnName : table.Columns[c].Caption };
                row++;
            }
            foreach (DataRow data in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                    new Cell(row, c, this) { Value = data.IsNull(c) ? null : data[c], Alignment = IsNumber(data[c]) ? Alignment.Right : Alignment.General };
                row++;
            }
        }

        /// <summary>
        /// Groups the rows written by WriteDataTabel as a tree: a row whose column parentColumn holds the value of
        /// column idColumn of another row is an outline level below that row.
        /// </summary>
        public void WriteTreeTabel(DataTable table, bool header, int idColumn, int parentColumn)
        {
            var parents = new Dictionary<string, string>();
            foreach (DataRow data in table.Rows)
                parents[Convert.ToString(data[idColumn], CultureInfo.InvariantCulture)] = Convert.ToString(data[parentColumn], CultureInfo.InvariantCulture);
            for (int r = 0; r < table.Rows.Count; r++)
            {
                int level = 0;
                string parent = Convert.ToString(table.Rows[r][parentColumn], CultureInfo.InvariantCulture);
                var seen = new HashSet<string>();
                while (!string.IsNullOrEmpty(parent) && parents.ContainsKey(parent) && seen.Add(parent))
                {
                    level++;
                    parent = parents[parent];
                }
                if (level > 0)
                    _outlineLevels[r + (header ? 1 : 0)] = Math.Min(level, 7);
            }
        }

        public void Save(string path, FileMode mode)
        {
            IWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            var styles = new Dictionary<string, ICellStyle>();
            foreach (Cell cell in Cells.Values)
            {
                IRow row = sheet.GetRow(cell.Row) ?? sheet.CreateRow(cell.Row);
                ICell target = row.CreateCell(cell.Column);
                if (IsNumber(cell.Value))
                    target.SetCellValue(Convert.ToDouble(cell.Value, CultureInfo.InvariantCulture));
                else if (cell.Value is DateTime date)
                    target.SetCellValue(date);
                else if (cell.Value is bool flag)
                    target.SetCellValue(flag);
                else if (cell.Value != null)
                    target.SetCellValue(Convert.ToString(cell.Value, CultureInfo.CurrentCulture));
                target.CellStyle = Style(workbook, styles, cell);
            }
            foreach (var width in _widths)
                sheet.SetColumnWidth(width.Key, Math.Min(255 * 256, width.Value * 256 / 7));
            foreach (var level in _outlineLevels)
            {
                for (int i = 0; i < level.Value; i++)
                    sheet.GroupRow(level.Key, level.Key);
            }
            using (var stream = new FileStream(path, mode == FileMode.OpenOrCreate ? FileMode.Create : mode))
                workbook.Write(stream);
        }

        private static bool IsNumber(object value)
        {
            return value is IConvertible number && number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal;
        }

        private static ICellStyle Style(IWorkbook workbook, Dictionary<string, ICellStyle> styles, Cell cell)
        {
            string format = cell.Format ?? (cell.Value is DateTime ? "yyyy-mm-dd hh:mm:ss" : null);
            string key = string.Join("|", cell.Alignment, format, cell.Font?.Name, cell.Font?.Size, cell.Font?.Bold, cell.ForeColor?.Color.ToArgb());
            if (styles.TryGetValue(key, out ICellStyle style))
                return style;
            style = workbook.CreateCellStyle();
            style.Alignment = cell.Alignment == Alignment.Left ? HorizontalAlignment.Left : cell.Alignment == Alignment.Centered ? HorizontalAlignment.Center
                : cell.Alignment == Alignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.General;
            if (format != null)
                style.DataFormat = workbook.CreateDataFormat().GetFormat(format);
            if (cell.Font != null || cell.ForeColor != null)
            {
                IFont font = workbook.CreateFont();
                if (cell.Font != null)
                {
                    font.FontName = cell.Font.Name;
                    font.FontHeightInPoints = cell.Font.SizeInPoints;
                    font.IsBold = cell.Font.Bold;
                }
                if (cell.ForeColor != null)
                {
                    System.Drawing.Color color = cell.ForeColor.Color;
                    font.Color = ((HSSFWorkbook)workbook).GetCustomPalette().FindSimilarColor(color.R, color.G, color.B).Indexed;
                }
                style.SetFont(font);
            }
            styles[key] = style;
            return style;
        }
    }
}
