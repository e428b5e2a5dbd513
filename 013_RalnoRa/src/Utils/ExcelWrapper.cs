using System.Data;
using System.Linq;
using ClosedXML.Excel;

namespace RalnoRa.Utils
{
    /// <summary>
    /// An Excel workbook, new or read from a file.
    /// </summary>
    public class ExcelWrapper
    {
        public ExcelWrapper()
        {
            Workbook = new XLWorkbook();
        }

        public ExcelWrapper(string filePath)
        {
            Workbook = new XLWorkbook(filePath);
        }

        public XLWorkbook Workbook { get; private set; }

        public void SaveAs(string filePath)
        {
            Workbook.SaveAs(filePath);
        }

        /// <summary>
        /// The workbook's sheets as tables of text, one per sheet: the first used row gives the
        /// column names (a blank one "[BLANK&lt;i&gt;]", a repeated one "Column &lt;i&gt;", as pasted data
        /// is read), the other rows the values.
        /// </summary>
        public DataSet GetDataSet()
        {
            var dataSet = new DataSet();
            foreach (IXLWorksheet sheet in Workbook.Worksheets)
            {
                var table = new DataTable(sheet.Name);
                IXLRange range = sheet.RangeUsed();
                if (range != null)
                {
                    int columns = range.ColumnCount();
                    var header = range.FirstRow();
                    for (int i = 0; i < columns; i++)
                    {
                        string name = header.Cell(i + 1).GetFormattedString().Trim();
                        table.Columns.Add(string.IsNullOrWhiteSpace(name) ? string.Format("[BLANK{0}]", i) : table.Columns.Contains(name) ? string.Format("Column {0}", i) : name);
                    }
                    foreach (var row in range.Rows().Skip(1))
                    {
                        table.Rows.Add(Enumerable.Range(1, columns).Select(i => (object)row.Cell(i).GetFormattedString()).ToArray());
                    }
                }
                dataSet.Tables.Add(table);
            }
            return dataSet;
        }
    }
}
