/*
 * Loads a spreadsheet file with GemBox.Spreadsheet and turns a named worksheet into a DataTable;
 * Open must be called first, because GetDataTable reads the loaded _excelfile.
 */
using System;
using System.Data;
using GemBox.Spreadsheet;

namespace XLS2XD
{
    public class ExcelDA
    {
        private string _filename;
        private ExcelFile _excelfile;

        public ExcelDA(string filename)
		{
            _filename = filename;
            SpreadsheetInfo.SetLicense("YOUR-LICENSE-KEY");
		}

        /// <summary>
        /// Returns true on success; a load failure is rethrown instead of returning false.
        /// </summary>
        public bool Open()
        {
            try {
                _excelfile = ExcelFile.Load(_filename);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetDataTable(string spreadSheetName, int numberOfColumns)
        {
            ExcelWorksheet worksheet = null;
            
            // Each matching sheet replaces the one found before it, so the last match wins; if
            // nothing matches, the method returns null.
            foreach (var ws in _excelfile.Worksheets)
                if (ws.Name == spreadSheetName)
                    worksheet = ws;

            if (worksheet != null)
            {
                // The first row becomes the column headers, and reading stops at the first empty
                // row, so any data after a blank row is left out.
                return worksheet.CreateDataTable(new CreateDataTableOptions()
                {
                    ColumnHeaders = true,
                    StartRow = 0,
                    NumberOfColumns = numberOfColumns,
                    NumberOfRows = worksheet.Rows.Count,
                    Resolution = ColumnTypeResolution.AutoPreferStringCurrentCulture,
                    ExtractDataOptions = ExtractDataOptions.StopAtFirstEmptyRow
                });
            }
            else
                return null;
        }
    }
}
