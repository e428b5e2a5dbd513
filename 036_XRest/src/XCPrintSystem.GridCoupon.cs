/*
 * Renders a DataTable as a printable coupon and sends it to the report printers. DynamicGridCuppon
 * collects an optional bold title, a header table of the main rows and an optional summary table.
 * The result is saved as a layout file under a fixed name in the layout folder. Each configured
 * report printer then gets its own XCPrinter that refers to that file by name and receives print
 * variables, including those gathered while building the layout. It prints the data tables and
 * falls back to a second print mode when the printer test fails or throws.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.CupponPrinting;

namespace XRest
{
    public static partial class XCPrintSystem
    {
        /// <summary>
        /// Builds a coupon layout file from a DataTable and sends it to every report printer
        /// configured in GlobalVars. Null column lists and format maps are filled from the table's own columns. Every failure
        /// is swallowed, so a caller gets no exception and no result.
        /// </summary>
        public static void GridToCuppon(DataTable dataTable, List<BasicColumn> columns = null, Dictionary<string, string> columnsFormats = null, DataTable dataTableSummary = null, List<BasicColumn> summaryColumns = null, Dictionary<string, string> summaryColumnsFormats = null)
        { 
            try
            { 
                // An empty table, a table without columns, or a missing or empty printer list ends
                // the call with nothing built, saved or printed.
                if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Columns.Count > 0 && GlobalVars.GlobalListPrintersREPORTS != null && GlobalVars.GlobalListPrintersREPORTS.Count > 0)
                {
                    string documentName = "dynamic_cuppon.dok";
                    // The terminal id is read once and passed to every print call.
                    int TerminalId = IniFile.Terminal;

                    DynamicGridCuppon dynamicGridCuppon = new DynamicGridCuppon();

                    // The title block is added only when the table has a name: bold on, the name,
                    // bold off, a blank line, then a separator.
                    if (!string.IsNullOrEmpty(dataTable.TableName))
                    { 
                        dynamicGridCuppon.AddFunction("FONTBOLD", "TRUE");
                        dynamicGridCuppon.AddLineText(dataTable.TableName);
                        dynamicGridCuppon.AddFunction("FONTBOLD", "FALSE");
                        dynamicGridCuppon.AddLineText(""); 
                        dynamicGridCuppon.AddSeparator(true);
                    }

                    // Default columns come from casting each DataColumn to BasicColumn, in table
                    // order.
                    if (columns == null)
                    {
                        columns = new List<BasicColumn>(); 
                        foreach (DataColumn column in dataTable.Columns)
                        {
                            columns.Add((BasicColumn)column);
                        }
                    }

                    // Default formats hold an entry, the string "2", only for decimal columns;
                    // other columns get no entry.
                    if (columnsFormats == null)
                    {
                        columnsFormats = new Dictionary<string, string>(); 
                        foreach (DataColumn column in dataTable.Columns)
                        {
                            if (typeof(decimal).Equals(column.DataType))
                                columnsFormats[column.ColumnName] = "2"; 
                        }
                    }                    

                    dynamicGridCuppon.AddTableWithHeader(columns, columnsFormats, 0);
                    dynamicGridCuppon.AddSeparator(false);

                    // The summary block is optional and needs both rows and columns; its columns
                    // and formats default the same way as the main table's.
                    if (dataTableSummary != null && dataTableSummary.Rows.Count > 0 && dataTableSummary.Columns.Count > 0)
                    {
                        if (summaryColumns == null)
                        {
                            summaryColumns = new List<BasicColumn>();
                            foreach (DataColumn column in dataTableSummary.Columns)
                            {
                                summaryColumns.Add((BasicColumn)column);
                            }
                        }

                        if (summaryColumnsFormats == null)
                        {
                            summaryColumnsFormats = new Dictionary<string, string>();
                            foreach (DataColumn column in dataTableSummary.Columns)
                            {
                                if (typeof(decimal).Equals(column.DataType))
                                    summaryColumnsFormats[column.ColumnName] = "2";
                            }
                        }

                        dynamicGridCuppon.AddTable(summaryColumns, summaryColumnsFormats, 1);
                    }

                    // The file is saved before the printer loop because each printer is given only
                    // documentName, not the builder.
                    dynamicGridCuppon.SaveFile(Constant.PathDocLayout + documentName);

                    for (int i = 0; i < GlobalVars.GlobalListPrintersREPORTS.Count; i++)
                    {
                        XCPrinter printerX = new XCPrinter(GlobalVars.GlobalListPrintersREPORTS[i].TerminalId, GlobalVars.GlobalListPrintersREPORTS[i].PrinterId,
                           GlobalVars.GlobalListPrintersREPORTS[i].PrinterDriver, GlobalVars.GlobalListPrintersREPORTS[i].PrinterDriverId, GlobalVars.GlobalListPrintersREPORTS[i].PrinterPort, documentName);

                        // A port starting with "XCOM" (case-insensitive) skips only this printer's
                        // turn; the remaining printers still print.
                        if (printerX.PrinterPort.Trim() != "" && printerX.PrinterPort.ToUpper().StartsWith("XCOM"))
                        {
                            // Disposed here because continue skips the Dispose at the end of the
                            // loop body.
                            printerX.Dispose();
                            continue;
                        }

                        // Fixed variables go in first, then every variable gathered by the layout
                        // builder.
                        printerX.PrintingVars.Add(new PrinterVars("APPNAME", Constant.ApplicationName));
                        printerX.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", GlobalVars.GlobalListPrintersREPORTS[i].PrinterDriver));
                        printerX.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", GlobalVars.GlobalListPrintersREPORTS[i].PrinterDriverId.ToString()));

                        foreach (var item in dynamicGridCuppon.Vars)
                        {
                            printerX.PrintingVars.Add(new PrinterVars(item.Key, item.Value));
                        } 

                        try
                        {
                            // A passing test prints with the last argument false. A failing test
                            // prints with true only if PrintToPrinter is set; otherwise it shows a
                            // message and prints nothing for this printer.
                            if (printerX.TestPrinter())
                            {
                                printerX.PrintFunctionREPORTS(TerminalId, string.Empty, dataTable, dataTableSummary, string.Empty, string.Empty, documentName, false);
                            }
                            else if (printerX.PrintToPrinter)
                            {
                                printerX.PrintFunctionREPORTS(TerminalId, string.Empty, dataTable, dataTableSummary, string.Empty, string.Empty, documentName, true);
                            }
                            else
                            {
                                MessageDispatcher.Show(Language.Translate(44422), Language.Translate(32275));
                            }
                        }
                        catch (Exception e)
                        {
                            // The error is logged, and printing is retried with true when
                            // PrintToPrinter is set. An exception from that retry reaches the
                            // outer catch, which ends the loop, so the remaining printers are
                            // skipped and this one is not disposed.
                            Log.Write(e);
                            if (printerX.PrintToPrinter)
                            {
                                printerX.PrintFunctionREPORTS(TerminalId, string.Empty, dataTable, dataTableSummary, string.Empty, string.Empty, documentName, true);
                            }
                        }
                        printerX.Dispose();
                    }
                }
            }
            catch
            { 
            } 
        }
    }
}
