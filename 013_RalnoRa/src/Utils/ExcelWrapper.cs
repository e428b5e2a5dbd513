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
    }
}
