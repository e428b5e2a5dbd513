/*
 * Handles spreadsheet import and export, starts external tools, and fills the sale screen's
 * information area. ReadXls turns each result of a binary XLS file into a DataTable whose first
 * row supplies the column names. BuildStockListFromXls maps those tables into Stock entities by
 * column position 0 to 10. SaveInventoryXls writes a DataTable out as a styled XLS sheet with date
 * text in the layout that BuildStockListFromXls can parse back. The scheduler methods start
 * processes only when SchedulerUtil allows it. The SetInformation overloads share labelMessage,
 * labelA1 to labelA10 and labelTime: each clears the amounts table, fills its own labels, and then
 * lets RestoreClock decide whether the clock shows.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using RalnoRa.Entities.SAFT;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Stock = RalnoRa.Entities.SAFT.Stock;

namespace XRest
{
    using GemBox.Spreadsheet;

    /// <summary>
    /// Static functions
    /// </summary>
    public static partial class Function
    {
        /// <summary>
        /// Save an DataTable 
        /// </summary>
        /// <param name="fullPath">The path to save the file</param>
        /// <param name="dt">DataTable to save</param>
        /// <returns></returns>
        public static bool SaveInventoryXls(string fullPath, DataTable dt)
        {
            // Any exception is logged and turned into false, including one from a bad date in
            // column 10; since SaveXls is the last step, a failure before it writes nothing at
            // fullPath.
            try
            {
                // The workbook is built in memory and only reaches disk through SaveXls at the
                // end.
                var df = new ExcelFile();

                //insert worksheet
                ExcelWorksheet ws = df.Worksheets.Add("Inventario");

                //insert DataTable data
                ws.InsertDataTable(dt, "A1", true);

                //Style
                for (int i = 0; i <= 10; i++)
                {
                    //Style Worksheet (Box lines)
                    ws.Columns[i].Style.Borders.SetBorders(MultipleBorders.Outside, SpreadsheetColor.FromName(ColorName.Black), LineStyle.Thin);

                    //EXCEL AUTOFIT (NOT ALL COLUMNS HAVE AUTOFIT)
                    try
                    {
                        // AutoFit can throw for some columns, and the empty catch keeps that
                        // column's width so one column does not abort the export.
                        ws.Columns[i].AutoFit();
                    }
                    catch (Exception) { }

                    //COLOR COLUMNS
                    switch (i)
                    {
                        // Columns 1, 4, 5, 6, 8, 9 and 10 get a light green fill and columns 0, 2,
                        // 3 and 7 get light salmon.
                        case 1:
                        case 4:
                        case 5:
                        case 6:
                        case 8:
                        case 9:
                        case 10:
                            // The fill is set on the whole column, so the header cell in row 0
                            // gets the same colour.
                            ws.Columns[i].Style.FillPattern.SetPattern(FillPatternStyle.Solid, System.Drawing.Color.LightGreen, System.Drawing.Color.LightGreen);
                            break;
                        default:
                            ws.Columns[i].Style.FillPattern.SetPattern(FillPatternStyle.Solid, System.Drawing.Color.LightSalmon, System.Drawing.Color.LightSalmon);
                            break;
                    }
                }

                //BOLD HEADERS
                for (int i = 0; i < 10; i++)
                {
                    // Covers columns 0 to 9, so the header of column 10 keeps its normal weight.
                    ws.Columns[i].Cells[0].Style.Font.Weight = ExcelFont.BoldWeight;
                }

                //EXCLE FORMAT DATE TIME TO STRING easy view
                for (int i = 1; i <= dt.Rows.Count; i++)
                {
                    // Sheet row i holds data row i - 1 because InsertDataTable put the headers in
                    // row 0. The value is parsed from its text and rewritten as a fixed
                    // 19-character string with separators at positions 4, 7, 10, 13 and 16, which
                    // is the layout the Substring fallback in BuildStockListFromXls reads. The
                    // DataTable must have at least 11 columns.
                    ws.Columns[10].Cells[i].SetValue(Convert.ToDateTime(dt.Rows[i - 1][10].ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
                    // The data cells of column 8 are made bold, while the header row was handled
                    // above.
                    ws.Columns[8].Cells[i].Style.Font.Weight = ExcelFont.BoldWeight;
                }

                //SAVE AS XLS
                df.SaveXls(fullPath);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        ///		<para>Convert a DataTableList to a StockList<para/>
		/// </summary>
		/// <param name="dataTableList">DataTableList</param>
		/// <param name="lineError">returns -1 or a numeric value with the error line</param>
		/// <returns>Return the StockList or null </returns>
        public static List<Stock> BuildStockListFromXls(List<DataTable> dataTableList, out int lineError)
        {
            // Declared outside the try so the catch can report it. It is the zero-based row index
            // within the current table and restarts at 0 for each table, so on its own it does not
            // say which table failed.
            var currentLineNumber = 0;
            var decimalValue = decimal.Zero;
            var currentStringValue = string.Empty;
            var dateTimeXls = DateTime.MinValue;

            try
            {
                // The out parameter has to be assigned before any return, so it is set to -1 first
                // and stays -1 on success.
                lineError = -1;

                var stockDataTableList = new List<Stock>();
                Stock currentStock;

                // Rows from every table are appended to one list, in table order and then row
                // order.
                foreach (var currentDataTable in dataTableList)
                {
                    currentLineNumber = 0;

                    for (currentLineNumber = 0; currentLineNumber < currentDataTable.Rows.Count; currentLineNumber++)
                    {
                        currentStock = new Stock();

                        //Group Id
                        currentStock.GroupId = Convert.ToInt32(currentDataTable.Rows[currentLineNumber].ItemArray[0].ToString());

                        //Category Id
                        switch (currentDataTable.Rows[currentLineNumber].ItemArray[1].ToString())
                        {
                            // Matching is case-sensitive, and any other text, including an empty
                            // cell, falls back to M.
                            case "M": currentStock.ProductCategory = ProductCategory.M; break;
                            case "P": currentStock.ProductCategory = ProductCategory.P; break;
                            case "A": currentStock.ProductCategory = ProductCategory.A; break;
                            case "S": currentStock.ProductCategory = ProductCategory.S; break;
                            case "T": currentStock.ProductCategory = ProductCategory.T; break;
                            default: currentStock.ProductCategory = ProductCategory.M; break;
                        }

                        //* PLU
                        currentStock.ProductCode = currentDataTable.Rows[currentLineNumber].ItemArray[2].ToString();

                        //* Designation
                        currentStock.ProductDescription = currentDataTable.Rows[currentLineNumber].ItemArray[3].ToString();

                        //EAN 
                        currentStock.ProductNumberCode = currentDataTable.Rows[currentLineNumber].ItemArray[4].ToString();

                        //Unit of measure
                        currentStock.UnitOfMeasure = currentDataTable.Rows[currentLineNumber].ItemArray[5].ToString();

                        //Price 
                        decimalValue = decimal.Zero;
                        // The bool result is not used, so the price is whatever TryGetDecimal
                        // leaves in decimalValue. The same pattern applies to the two quantities
                        // below.
                        StringUtils.TryGetDecimal(currentDataTable.Rows[currentLineNumber].ItemArray[6].ToString(), out decimalValue);
                        currentStock.PurchaseNetPrice = decimalValue;

                        //Quantity 
                        decimalValue = decimal.Zero;
                        StringUtils.TryGetDecimal(currentDataTable.Rows[currentLineNumber].ItemArray[7].ToString(), out decimalValue);
                        currentStock.ClosingStockQuantity = decimalValue;

                        //Quantity To Add
                        decimalValue = decimal.Zero;
                        StringUtils.TryGetDecimal(currentDataTable.Rows[currentLineNumber].ItemArray[8].ToString(), out decimalValue);
                        currentStock.Quantity = decimalValue;

                        //Discontinued 
                        currentStringValue = currentDataTable.Rows[currentLineNumber].ItemArray[9].ToString();
                        // An empty cell or DBNull gives an empty string here. Any text starting
                        // with "S" or "s" marks the item discontinued, and all other values leave
                        // it active.
                        if (currentStringValue != null && currentStringValue.ToUpper().StartsWith("S"))
                        {
                            currentStock.Discontinued = true;
                        }
                        else
                        {
                            currentStock.Discontinued = false;
                        }

                        //last Date
                        try
                        {
                            // The first attempt reads column 10 as an OLE Automation date number,
                            // the numeric form spreadsheets use for dates, where the fractional
                            // part is the time of day (.5 is noon). If the parse or the conversion
                            // throws, the text layout below is tried next.
                            currentStock.CheckDate = DateTime.FromOADate(StringUtils.StringToDouble(currentDataTable.Rows[currentLineNumber].ItemArray[10].ToString()));
                        }
                        catch
                        {
                            try
                            {
                                currentStringValue = currentDataTable.Rows[currentLineNumber].ItemArray[10].ToString();
                                // This reads fixed positions of the "yyyy-MM-dd HH:mm:ss" text
                                // that SaveInventoryXls writes: year at 0-3, month at 5-6, day at
                                // 8-9, hour at 11-12, minute at 14-15 and second at 17-18. Shorter
                                // or non-numeric text throws into the catch below.
                                dateTimeXls = new DateTime(
                                                        Convert.ToInt32(currentStringValue.Substring(0, 4)),
                                                        Convert.ToInt32(currentStringValue.Substring(5, 2)),
                                                        Convert.ToInt32(currentStringValue.Substring(8, 2)),
                                                        Convert.ToInt32(currentStringValue.Substring(11, 2)),
                                                        Convert.ToInt32(currentStringValue.Substring(14, 2)),
                                                        Convert.ToInt32(currentStringValue.Substring(17, 2)));
                                currentStock.CheckDate = dateTimeXls;
                            }
                            catch
                            {
                                // An unreadable date does not reject the row: the row is logged
                                // and kept with DateTime.MinValue as its check date.
                                Log.Write("Error date convert:" + currentStringValue);
                                currentStock.CheckDate = DateTime.MinValue;
                            }
                        }
                        stockDataTableList.Add(currentStock);
                    }
                }

                lineError = -1;
                return stockDataTableList;
            }
            catch (Exception ex)
            {
                // The index counts data rows only, because ReadXls already consumed the header row
                // as column names.
                lineError = currentLineNumber;
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
		/// read one xls files
		/// </summary>
		/// <param name="fullPath">xls file full path</param>
		/// <param name="columnsType">All colunm type to should be readed</param>
		/// <returns>return a list of datatables of a xls (excel) file, returns null if an error ocurred</returns>
        public static List<DataTable> ReadXls(string fullPath, Type[] columnsType = null)
        {
            // These are kept outside the try so the catch can report where reading stopped and
            // close whatever was opened.
            int rowCount = 0;
            string currentStringValue = string.Empty;
            bool isNull = false;
            int countColumn = 0;
            int currentColumn = -1;
            FileStream stream = null;
            Excel.IExcelDataReader excelDataTable = null;

            try
            {
                // A missing file is thrown into this method's own catch, where currentColumn is
                // still -1, so the caller gets null and no exception.
                if (!File.Exists(fullPath))
                {
                    throw new FileNotFoundException("The file not exists. ", fullPath);
                }

                stream = File.Open(fullPath, FileMode.Open, FileAccess.Read);

                // Binary Excel files (2.0-2004 & 5.0-95)
                excelDataTable = Excel.ExcelReaderFactory.CreateBinaryReader(stream);

                var dataTableList = new List<DataTable>();
                DataTable dsTable;
                DataRow currentDataRow;
                var dataColumnList = new List<DataColumn>();

                // Each result of the reader, meaning each worksheet, becomes its own DataTable,
                // and every one of them is named "INVENTORY".
                for (int resultCount = 0; resultCount < excelDataTable.ResultsCount; resultCount++)
                {
                    rowCount = 0;
                    currentDataRow = null;
                    dataColumnList = new List<DataColumn>();
                    dsTable = new DataTable("INVENTORY");

                    while (excelDataTable.Read())
                    {
                        //Build DataTable columns
                        if (rowCount == 0)
                        {
                            // The first row is the header. countColumn starts at FieldCount and is
                            // cut at the first empty header cell, and the later columns are
                            // ignored for every row of this sheet. For example, headers "A", "B",
                            // empty, "D" set countColumn to 2 at column 2, and the loop ends with
                            // two columns.
                            countColumn = excelDataTable.FieldCount;

                            for (currentColumn = 0; currentColumn < excelDataTable.FieldCount && currentColumn < countColumn; currentColumn++)
                            {
                                isNull = excelDataTable.IsDBNull(currentColumn);

                                if (isNull)
                                {
                                    countColumn = currentColumn;
                                    continue;
                                }
                                currentStringValue = isNull ? currentColumn.ToString() : excelDataTable.GetString(currentColumn);
                                // Only these three characters are replaced in header names; other
                                // accented letters are kept as they are.
                                currentStringValue = currentStringValue.Replace("º", "o");
                                currentStringValue = currentStringValue.Replace("ã", "a");
                                currentStringValue = currentStringValue.Replace("ç", "c");

                                if (dataColumnList != null)
                                {
                                    if (dataColumnList.Any(o => o.ColumnName == currentStringValue))
                                    {
                                        // Repeated header names get the lowest numeric suffix from 2
                                        // not already taken, so three "Qty" headers become "Qty",
                                        // "Qty2" and "Qty3".
                                        var suffix = dataColumnList.Count(x => x.ColumnName == currentStringValue) + 1;
                                        while (dataColumnList.Any(x => x.ColumnName == currentStringValue + suffix)) suffix++;
                                        currentStringValue += suffix.ToString();
                                    }
                                }
                                // Columns are collected here but only added to the table when the
                                // first data row arrives, because their types come from that row.
                                dataColumnList.Add(new DataColumn(currentStringValue));

                            }

                            rowCount++;
                        }
                        else
                        {
                            //Add Columns To DataTable
                            if (rowCount == 1)
                            {
                                // Types are fixed from the first data row. columnsType is used by
                                // position when it is long enough; otherwise the runtime type of
                                // that row's value is used, or string when the reader gives null.
                                // A later value that cannot be stored in that type throws.
                                for (var count = 0; count < dataColumnList.Count; count++)
                                {
                                    if (columnsType != null && columnsType.Length > count)
                                    {
                                        dataColumnList[count].DataType = columnsType[count];
                                    }
                                    else
                                    {
                                        dataColumnList[count].DataType = excelDataTable[count] != null ? excelDataTable[count].GetType() : typeof(string);
                                    }
                                }

                                // A sheet that has only a header row never reaches this point, so
                                // its table ends up with no columns.
                                dsTable.Columns.AddRange(dataColumnList.ToArray());
                            }
                            currentDataRow = dsTable.NewRow();

                            //Add Rows To DataTable
                            for (currentColumn = 0; currentColumn < excelDataTable.FieldCount && currentColumn < countColumn; currentColumn++)
                            {
                                isNull = excelDataTable.IsDBNull(currentColumn);
                                currentStringValue = isNull ? "null" : excelDataTable.GetString(currentColumn);
                                // The raw reader value is stored, not its text. An incompatible
                                // value throws here with rowCount and currentColumn pointing at
                                // the cell, which the catch turns into the line and column
                                // message.
                                currentDataRow[currentColumn] = isNull ? DBNull.Value : excelDataTable[currentColumn];
                            }
                            // rowCount counts every row read, including the header.
                            rowCount++;

                            if (currentDataRow != null)
                            {
                                // A row whose values all have empty text ends the sheet. It is not
                                // added, and any rows after the first blank row are not read.
                                if (!currentDataRow.ItemArray.Any(x => x.ToString() != string.Empty))
                                {
                                    break;
                                }

                                dsTable.Rows.Add(currentDataRow);
                            }
                            currentDataRow = dsTable.NewRow();
                        }
                    }
                    dataTableList.Add(dsTable);
                    // This moves the reader to the next worksheet, so the next Read calls return
                    // rows from that sheet.
                    excelDataTable.NextResult();
                }
                excelDataTable.Close();
                Console.WriteLine("Finalizou");
                return dataTableList;
            }
            catch (Exception ex)
            {
                try
                {
                    // Cleanup runs in its own try because the reader or the stream may still be
                    // null when the failure came early, such as with a missing file.
                    excelDataTable.Close();
                    excelDataTable.Dispose();
                    stream.Dispose();
                }
                catch { }

                Console.WriteLine(rowCount);
                Console.WriteLine(countColumn);
                Console.WriteLine(currentColumn);

                Log.Write(ex);

                if (currentColumn > 0 && rowCount > 0)
                {
                    throw new Exception($"Erro na importação do ficheiro excel.\n Por favor verifique os valores na Linha {rowCount + 1} Coluna {currentColumn + 1}.");
                }

                return null;
            }
        }

        /// <summary>
        /// Start or Stop (or Open ) SelteNor for intensive works 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="command">XDOPEN,XDCLOSE</param>
        /// <param name="parameter"></param>
        public static void XDSpaScheduler(Window parent, string command, string parameter = null)
        {
            string infoMessage;
            // If SchedulerUtil refuses, the method returns without showing anything, and
            // infoMessage is not used.
            if (!SchedulerUtil.CanExecuteSync(out infoMessage))
            {
                return;
            }

            bool started = false;
            // The executable is looked for under the application path, not the current directory.
            string dir = Path.Combine(Constant.GetApplicationPath(), "bin", "SelteNor");
            if (Directory.Exists(dir))
            {
                string file = Path.Combine(dir, "SelteNor.exe");
                if (File.Exists(file))
                {
                    // started becomes true as soon as the executable exists, so the not-found
                    // message below appears only when the directory or the file is missing, even
                    // if the launch itself fails.
                    started = true;
                    // XDOPEN starts and XDCLOSE stops the sync service's server before the process
                    // is launched; any other command only launches it.
                    if (command == "XDOPEN")
                    {
                        MainWindow.SchedulerSyncService.StartServer();
                    }
                    else if (command == "XDCLOSE")
                    {
                        MainWindow.SchedulerSyncService.StopServer();
                    }

                    try
                    {
                        // With no parameter, only the command is passed. With one, the ini and
                        // licence file switches are added too; for example, command "XDOPEN" with
                        // parameter "X" gives "XDOPEN X /IniFile=... /LicFile=...".
                        string fullCommand = string.IsNullOrEmpty(parameter) ? command : command + " " + parameter + " /IniFile=" + Constant.IniFile + " /LicFile=" + Constant.LicFile;
                        System.Diagnostics.Process.Start(new ProcessStartInfo(file, fullCommand) { WindowStyle = ProcessWindowStyle.Maximized });
                        // The spinner is shown and the pending GTK events are processed so it can
                        // draw before Sleep blocks the UI thread for 200 ms; after that the dialog
                        // is destroyed.
                        ItemsSelectionWT.GetInstance().ShowSpin();

                        // wait 200ms
                        while (Application.EventsPending())
                        {
                            Application.RunIteration();
                        }
                        System.Threading.Thread.Sleep(200);
                        ItemsSelectionWT.GetInstance().DialogDestroy();

                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        // A failed launch is logged and reported with a translated error message.
                        MessageDG.ShowError(parent, Constant.ApplicationName, Language.Translate(20329));
                    }
                }
            }

            // A missing executable is reported only for XDOPEN; any other command does nothing in
            // that case.
            if (!started && command == "XDOPEN")
            {
                Log.Write("SelteNor not found at: " + dir);
                MessageDG.ShowExclamation(parent, Constant.ApplicationName, Language.Translate(20330));
            }
        }
        /// <summary>
        /// Refresh Saas Data
        /// </summary>
        public static void XDSpaRefresh()
        {
            string infoMessage;
            if (!SchedulerUtil.CanExecuteSync(out infoMessage))
            {
                return;
            }

            try
            {
                // SyncScheduler runs once for each SchedulerRefresh value in the order
                // Enum.GetValues returns them. The first exception skips the remaining values and
                // is only written to the console.
                foreach (SchedulerRefresh refresh in Enum.GetValues(typeof(SchedulerRefresh)))
                {
                    SchedulerUtil.SyncScheduler(refresh);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("SPAREFRESH ERROR:" + ex.Message);
            }
        }

        /// <summary>
        /// Open Importation Windows ItemsSelection , (Importation of Products)
        /// </summary>
        /// <param name="xlsFile"></param>
        public static void XLS2XD(string xlsFile = "")
        {
            // An existing file is first opened with its default handler. A failure there is only
            // logged, and the converter is launched anyway. Relative paths resolve against the
            // current working directory.
            if (!string.IsNullOrEmpty(xlsFile) && File.Exists(Path.GetFullPath(xlsFile)))
            {
                try
                {
                    System.Diagnostics.Process.Start(Path.GetFullPath(xlsFile));

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            try
            {
                // The converter is looked for in the current working directory, not in the
                // application path.
                string xlsApp = Path.GetFullPath("XLS2XD.exe");
                if (!File.Exists(xlsApp))
                {
                    throw new Exception("XLS2XD not found!");
                }

                // Quotes are removed from the path before it is wrapped in quotes, so a path with
                // spaces stays one argument. A null path gives an empty /FilePath="".
                string fileArgument = "/FilePath=\"" + (xlsFile ?? string.Empty).Replace("\"", string.Empty) + "\"";

                ProcessStartInfo start;
                // On other platforms the converter runs through mono by its bare name, which
                // resolves because WorkingDirectory is set to the executable's folder below.
                if (Platform.IsWindows)
                {
                    start = new ProcessStartInfo(xlsApp, fileArgument);
                }
                else
                {
                    start = new ProcessStartInfo("mono", "XLS2XD.exe " + fileArgument);
                }

                start.WorkingDirectory = Path.GetDirectoryName(xlsApp);
                start.WindowStyle = ProcessWindowStyle.Normal;
                System.Diagnostics.Process.Start(start);
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                // A missing converter or a failed start is logged and shown with a translated
                // error message.
                MessageDG.ShowError(Constant.ApplicationName, Language.Translate(14392));
            }
        }
    }
}

namespace XRest
{
    using RalnoRa.Entities;

    public static partial class Function
    {
        /// <summary>
        /// Shows a message in the sale screen's information area (the label under the order), hiding the
        /// amounts table. An empty message clears the whole area and gives the place back to the clock.
        /// </summary>
        public static void SetInformation(string message)
        {
            // Every information method does nothing when the screen or the label it checks is
            // null.
            ItemsSelectionWT screen = ItemsSelectionWT.GetInstance();
            if (screen == null || screen.labelMessage == null)
                return;

            // The amounts table is cleared before the message is written, and the clock then shows
            // only when the message is empty.
            ClearInformationTable(screen);
            screen.labelMessage.Text = message ?? string.Empty;
            RestoreClock(screen, string.IsNullOrEmpty(message));
        }

        /// <summary>
        /// Shows one caption and its value in the first row of the information area (the value is
        /// right-aligned), e.g. the change to give back after a payment.
        /// </summary>
        public static void SetInformation(string caption, string value)
        {
            ItemsSelectionWT screen = ItemsSelectionWT.GetInstance();
            if (screen == null || screen.labelA1 == null)
                return;

            screen.labelMessage.Text = string.Empty;
            ClearInformationTable(screen);
            screen.labelA1.Text = caption ?? string.Empty;
            screen.labelA2.Text = value ?? string.Empty;
            // The clock shows only when both the caption and the value are empty.
            RestoreClock(screen, string.IsNullOrEmpty(caption) && string.IsNullOrEmpty(value));
        }

        /// <summary>
        /// Shows the order's amounts in the information area, one caption and amount per row: subtotal,
        /// taxes, discount (with its percentage), service tax (with its rate) and, on the last row, the
        /// item count and what is missing to reach the table's minimum consumption. Rows whose amount is
        /// zero (discount, service tax, minimum consumption) stay empty.
        /// </summary>
        public static void SetInformation(decimal subtotal, decimal taxes, decimal discount, decimal discountPercentage,
            decimal missingToMinConsumption, decimal minConsumption, decimal serviceTaxRate, decimal serviceTaxValue,
            decimal itemCount)
        {
            ItemsSelectionWT screen = ItemsSelectionWT.GetInstance();
            if (screen == null || screen.labelA1 == null)
                return;

            screen.labelMessage.Text = string.Empty;
            ClearInformationTable(screen);

            screen.labelA1.Text = Language.Translate(8657); // Subtotal
            screen.labelA2.Text = FormatInformationAmount(subtotal);
            screen.labelA3.Text = Language.Translate(1053); // Taxes
            screen.labelA4.Text = FormatInformationAmount(taxes);
            // The discount row also shows when the discount is zero but a percentage is set; for
            // example, 0 with 10 shows "[10.00%]" and an amount of 0.
            if (discount != 0 || discountPercentage > 0)
            {
                screen.labelA5.Text = Language.Translate(4287) + " [" + discountPercentage.ToString("0.00") + "%]";
                screen.labelA6.Text = FormatInformationAmount(discount);
            }
            if (serviceTaxValue != 0)
            {
                screen.labelA7.Text = Language.Translate(12256) + " [" + serviceTaxRate.ToString("0.00") + "%]";
                screen.labelA8.Text = FormatInformationAmount(serviceTaxValue);
            }
            // "0.###" drops trailing zeros, so 3 shows as "3" and 2.5000 as "2.5".
            screen.labelA9.Text = Language.Translate(60) + ": " + itemCount.ToString("0.###");
            if (minConsumption > 0)
            {
                // Minimum consumption: what is still missing of it.
                screen.labelA10.Text = Language.Translate(10377) + " " + FormatInformationAmount(missingToMinConsumption)
                    + " / " + FormatInformationAmount(minConsumption);
            }
            // When amounts are shown, the clock is always hidden.
            RestoreClock(screen, false);
        }

        /// <summary>
        /// Shows the amounts of an order that was changed outside the sale screen (a copied document, a
        /// menu) for a table: its minimum consumption and service tax come from the table. When the
        /// table's series has a minimum consumption that the order does not reach, the total is raised to
        /// it (the lines exempt from the minimum do not count towards it).
        /// </summary>
        public static void SetExtraInformation(List<DocumentBodyBE> list, int boardNumber, ref decimal total, ref decimal totalTaxes)
        {
            // A null list is treated as an empty order.
            list = list ?? new List<DocumentBodyBE>();

            SeriesDiscountBE serie = new SeriesDiscountBE();
            // VerifyMinimumPrice fills serie for this table, and only its MinConsumption is used
            // below.
            VerifyMinimumPrice(boardNumber, ref serie);
            decimal counted = total - GetTotalNotMinimum(list);
            decimal missing = serie.MinConsumption > counted ? serie.MinConsumption - counted : 0;

            decimal serviceTaxRate = 0;
            SaleZoneAreaObjectBE board = GlobalVars.GlobalListBoardsBD?.FirstOrDefault(o => o.Id == boardNumber);
            // A service tax rate is shown only when the global calculation is on and the table is
            // unknown or neither cancelled nor suspended. A ForcedServiceTax of -1 selects the
            // global rate.
            if (GlobalVars.GlobalCalculateServiceTax && (board == null || !(board.ServiceTxCanceled || board.ServiceTxSuspended)))
                serviceTaxRate = GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax;
            // Lines keyed "9017" provide the service tax amount and are left out of the item count
            // below.
            decimal serviceTaxValue = list.Where(x => x.ItemKeyId == "9017").Sum(x => x.Total);

            // Only lines with SortLevel 1 are counted, and they are counted by quantity, not by
            // line.
            decimal itemCount = list.Where(x => x.SortLevel == 1 && x.ItemKeyId != "9017").Sum(x => x.Quantity);
            // Each line adds its Total times DiscountValue percent; for example, a Total of 20 at
            // 10 adds 2.
            decimal discount = list.Sum(x => x.Total * x.DiscountValue / 100);

            // The subtotal and the amounts shown use the total before it is raised, and the
            // missing amount is shown on its own row.
            SetInformation(total - totalTaxes, totalTaxes, discount, GlobalVars.GlobalDiscountPercentage,
                missing, serie.MinConsumption, serviceTaxRate, serviceTaxValue, itemCount);

            // total is raised only after the display, so the caller gets the raised total while
            // totalTaxes stays unchanged. In the example above, total becomes 45.
            if (missing > 0)
                total += missing;
        }

        private static void ClearInformationTable(ItemsSelectionWT screen)
        {
            foreach (Label label in new[] { screen.labelA1, screen.labelA2, screen.labelA3, screen.labelA4, screen.labelA5,
                                            screen.labelA6, screen.labelA7, screen.labelA8, screen.labelA9, screen.labelA10 })
            {
                // Labels that are null are skipped, so a partly built screen does not throw.
                if (label != null)
                    label.Text = string.Empty;
            }
        }

        // The clock shares the information area: it shows only while the area is empty (the clock timer
        // also refreshes it only while labelA2 is empty).
        private static void RestoreClock(ItemsSelectionWT screen, bool areaEmpty)
        {
            if (screen.labelTime == null)
                return;
            // The clock shows HH:mm only when the area is empty and the clock is enabled;
            // otherwise the label is blanked.
            screen.labelTime.Text = areaEmpty && MainWindow.IsClockVisible ? DateTime.Now.ToString("HH:mm") : string.Empty;
        }

        private static string FormatInformationAmount(decimal value)
        {
            // Without a currency or a mask, amounts use N2 in the current culture, so 1234.5 shows
            // as "1,234.50" under en-US. Otherwise the mask becomes the custom format inside
            // {0:...}.
            string mask = GlobalVars.GlobalActualCurrency?.MaskCurrency(false, true);
            return string.IsNullOrEmpty(mask) ? value.ToString("N2") : string.Format("{0:" + mask + "}", value);
        }
    }
}
