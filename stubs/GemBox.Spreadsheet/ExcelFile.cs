// Stand-in for GemBox.Spreadsheet (commercial, not served): the workbook, sheets, cells and styles that the POS (036)
// and XLS2XD (008) use. The workbook is kept in memory and read from or written to .xls/.xlsx files by the served NPOI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        /// <summary>The library's own key; this stand-in keeps it and needs none.</summary>
        public static string LicenseKey { get; private set; }

        public static void SetLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }

    public sealed class SaveOptions
    {
        private SaveOptions(bool xlsx)
        {
            Xlsx = xlsx;
        }

        internal bool Xlsx { get; }

        public static SaveOptions XlsDefault { get; } = new SaveOptions(false);

        public static SaveOptions XlsxDefault { get; } = new SaveOptions(true);
    }

    /// <summary>A workbook.</summary>
    public class ExcelFile
    {
        public ExcelWorksheetCollection Worksheets { get; } = new ExcelWorksheetCollection();

        /// <summary>Reads an .xls or .xlsx file (the values of its cells).</summary>
        public static ExcelFile Load(string path)
        {
            var file = new ExcelFile();
            using (var stream = File.OpenRead(path))
            {
                IWorkbook workbook = WorkbookFactory.Create(stream);
                for (int s = 0; s < workbook.NumberOfSheets; s++)
                {
                    ISheet sheet = workbook.GetSheetAt(s);
                    ExcelWorksheet worksheet = file.Worksheets.Add(sheet.SheetName);
                    for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        if (row == null)
                            continue;
                        foreach (ICell cell in row.Cells)
                            worksheet.Cell(r, cell.ColumnIndex).Value = ReadValue(cell, cell.CellType);
                    }
                }
            }
            return file;
        }

        private static object ReadValue(ICell cell, CellType type)
        {
            switch (type)
            {
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.String: return cell.StringCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                case CellType.Formula: return ReadValue(cell, cell.CachedFormulaResultType);
                default: return null;
            }
        }

        public void SaveXls(string path)
        {
            Save(path, SaveOptions.XlsDefault);
        }

        public void Save(string path)
        {
            Save(path, string.Equals(Path.GetExtension(path), ".xlsx", StringComparison.OrdinalIgnoreCase) ? SaveOptions.XlsxDefault : SaveOptions.XlsDefault);
        }

        public void Save(string path, SaveOptions options)
        {
            IWorkbook workbook = options.Xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            var styles = new Dictionary<string, ICellStyle>();
            foreach (ExcelWorksheet worksheet in Worksheets)
                worksheet.WriteTo(workbook.CreateSheet(worksheet.Name), styles);
            using (var stream = File.Create(path))
                workbook.Write(stream);
        }
    }

    public class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly List<ExcelWorksheet> _sheets = new List<ExcelWorksheet>();

        public ExcelWorksheet Add(string name)
        {
            var sheet = new ExcelWorksheet(name);
            _sheets.Add(sheet);
            return sheet;
        }

        public int Count => _sheets.Count;

        public ExcelWorksheet this[int index] => _sheets[index];

        public ExcelWorksheet this[string name] => _sheets.FirstOrDefault(s => s.Name == name);

        public IEnumerator<ExcelWorksheet> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InsertDataTableOptions
    {
        public bool ColumnHeaders { get; set; }

        public int StartRow { get; set; }

        public int StartColumn { get; set; }
    }

    public enum ExtractDataOptions
    {
        None,
        StopAtFirstEmptyRow,
        SkipEmptyRows
    }

    public enum ColumnTypeResolution
    {
        Auto,
        AutoPreferStringCurrentCulture,
        String
    }

    public class CreateDataTableOptions
    {
        public bool ColumnHeaders { get; set; }

        public int StartRow { get; set; }

        public int StartColumn { get; set; }

        public int NumberOfColumns { get; set; }

        public int NumberOfRows { get; set; }

        public ColumnTypeResolution Resolution { get; set; }

        public ExtractDataOptions ExtractDataOptions { get; set; }
    }

    /// <summary>A sheet: its cells by row and column (both from 0), and the styles of whole columns.</summary>
    public class ExcelWorksheet
    {
        private readonly SortedDictionary<int, SortedDictionary<int, ExcelCell>> _rows = new SortedDictionary<int, SortedDictionary<int, ExcelCell>>();
        private readonly Dictionary<int, ExcelColumn> _columns = new Dictionary<int, ExcelColumn>();

        internal ExcelWorksheet(string name)
        {
            Name = name;
            Cells = new CellRange(this);
            Columns = new ExcelColumnCollection(this);
            Rows = new ExcelRowCollection(this);
        }

        public string Name { get; set; }

        public CellRange Cells { get; }

        public ExcelColumnCollection Columns { get; }

        public ExcelRowCollection Rows { get; }

        internal int RowCount => _rows.Count == 0 ? 0 : _rows.Keys.Last() + 1;

        internal ExcelCell Cell(int row, int column)
        {
            if (!_rows.TryGetValue(row, out var cells))
                _rows[row] = cells = new SortedDictionary<int, ExcelCell>();
            if (!cells.TryGetValue(column, out var cell))
                cells[column] = cell = new ExcelCell(Column(column));
            return cell;
        }

        internal ExcelColumn Column(int index)
        {
            if (!_columns.TryGetValue(index, out var column))
                _columns[index] = column = new ExcelColumn(this, index);
            return column;
        }

        private object ValueAt(int row, int column)
        {
            return _rows.TryGetValue(row, out var cells) && cells.TryGetValue(column, out var cell) ? cell.Value : null;
        }

        /// <summary>Writes the table from the cell named by startCell (e.g. "A1"), its column names first when columnHeaders.</summary>
        public void InsertDataTable(DataTable table, string startCell, bool columnHeaders)
        {
            var address = new CellReference(startCell);
            InsertDataTable(table, new InsertDataTableOptions { ColumnHeaders = columnHeaders, StartRow = address.Row, StartColumn = address.Col });
        }

        public void InsertDataTable(DataTable table, InsertDataTableOptions options)
        {
            int row = options.StartRow;
            if (options.ColumnHeaders)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                    Cell(row, options.StartColumn + c).Value = table.Columns[c].ColumnName;
                row++;
            }
            foreach (DataRow data in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                    Cell(row, options.StartColumn + c).Value = data.IsNull(c) ? null : data[c];
                row++;
            }
        }

        /// <summary>Reads NumberOfColumns columns of NumberOfRows rows into a table, the first row as column names when ColumnHeaders.</summary>
        public DataTable CreateDataTable(CreateDataTableOptions options)
        {
            var table = new DataTable(Name);
            int row = options.StartRow;
            for (int c = 0; c < options.NumberOfColumns; c++)
            {
                string name = options.ColumnHeaders ? Convert.ToString(ValueAt(row, options.StartColumn + c), CultureInfo.CurrentCulture) : null;
                table.Columns.Add(string.IsNullOrEmpty(name) || table.Columns.Contains(name) ? "Column" + (c + 1) : name,
                    options.Resolution == ColumnTypeResolution.Auto ? typeof(object) : typeof(string));
            }
            if (options.ColumnHeaders)
                row++;
            int end = options.NumberOfRows > 0 ? Math.Min(options.StartRow + options.NumberOfRows, RowCount) : RowCount;
            for (; row < end; row++)
            {
                object[] values = Enumerable.Range(options.StartColumn, options.NumberOfColumns).Select(c => ValueAt(row, c)).ToArray();
                if (values.All(v => v == null || v is string s && s.Length == 0))
                {
                    if (options.ExtractDataOptions == ExtractDataOptions.StopAtFirstEmptyRow)
                        break;
                    if (options.ExtractDataOptions == ExtractDataOptions.SkipEmptyRows)
                        continue;
                }
                table.Rows.Add(options.Resolution == ColumnTypeResolution.Auto ? values
                    : values.Select(v => v == null ? (object)DBNull.Value : Convert.ToString(v, CultureInfo.CurrentCulture)).ToArray());
            }
            return table;
        }

        internal void WriteTo(ISheet sheet, Dictionary<string, ICellStyle> styles)
        {
            foreach (var rowCells in _rows)
            {
                IRow row = sheet.CreateRow(rowCells.Key);
                foreach (var entry in rowCells.Value)
                {
                    ICell cell = row.CreateCell(entry.Key);
                    switch (entry.Value.Value)
                    {
                        case null: break;
                        case bool b: cell.SetCellValue(b); break;
                        case DateTime d: cell.SetCellValue(d); break;
                        case string s: cell.SetCellValue(s); break;
                        case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal:
                            cell.SetCellValue(Convert.ToDouble(n, CultureInfo.InvariantCulture)); break;
                        default: cell.SetCellValue(Convert.ToString(entry.Value.Value, CultureInfo.CurrentCulture)); break;
                    }
                    CellStyle style = CellStyle.Merge(entry.Value.Column.Style, entry.Value.Style);
                    if (!style.IsEmpty || entry.Value.Value is DateTime)
                        cell.CellStyle = style.ToNpoi(sheet.Workbook, styles, entry.Value.Value is DateTime);
                }
            }
            foreach (ExcelColumn column in _columns.Values.Where(c => c.AutoFitted))
                sheet.AutoSizeColumn(column.Index);
        }
    }

    /// <summary>The cells of a sheet by name ("B3").</summary>
    public class CellRange
    {
        private readonly ExcelWorksheet _sheet;

        internal CellRange(ExcelWorksheet sheet)
        {
            _sheet = sheet;
        }

        public ExcelCell this[string name]
        {
            get
            {
                var address = new CellReference(name);
                return _sheet.Cell(address.Row, address.Col);
            }
        }

        public ExcelCell this[int row, int column] => _sheet.Cell(row, column);
    }

    public class ExcelRowCollection
    {
        private readonly ExcelWorksheet _sheet;

        internal ExcelRowCollection(ExcelWorksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>The rows up to the last one that holds a cell.</summary>
        public int Count => _sheet.RowCount;
    }

    public class ExcelColumnCollection
    {
        private readonly ExcelWorksheet _sheet;

        internal ExcelColumnCollection(ExcelWorksheet sheet)
        {
            _sheet = sheet;
        }

        public ExcelColumn this[int index] => _sheet.Column(index);

        /// <summary>The column by its letters ("D").</summary>
        public ExcelColumn this[string name] => _sheet.Column(CellReference.ConvertColStringToIndex(name));
    }

    /// <summary>A column: its cells, and a style that its cells take where their own style says nothing.</summary>
    public class ExcelColumn
    {
        private readonly ExcelWorksheet _sheet;

        internal ExcelColumn(ExcelWorksheet sheet, int index)
        {
            _sheet = sheet;
            Index = index;
            Cells = new ColumnCells(this);
        }

        public int Index { get; }

        public CellStyle Style { get; } = new CellStyle();

        public ColumnCells Cells { get; }

        internal bool AutoFitted { get; private set; }

        /// <summary>The column's width is fitted to its contents when the file is saved.</summary>
        public void AutoFit()
        {
            AutoFitted = true;
        }

        public class ColumnCells
        {
            private readonly ExcelColumn _column;

            internal ColumnCells(ExcelColumn column)
            {
                _column = column;
            }

            public ExcelCell this[int row] => _column._sheet.Cell(row, _column.Index);
        }
    }

    public class ExcelCell
    {
        internal ExcelCell(ExcelColumn column)
        {
            Column = column;
        }

        internal ExcelColumn Column { get; }

        public object Value { get; set; }

        public CellStyle Style { get; } = new CellStyle();

        public void SetValue(object value)
        {
            Value = value;
        }
    }
}
