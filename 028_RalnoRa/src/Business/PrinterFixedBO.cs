/*
 * Stores and reads a terminal's fixed printer setup in the XConfigPrinters and
 * XConfigDocumentsPrinters tables, and checks, translates and splits into regions the text of DOK
 * print templates. Printer ids are computed from terminal, user, table or delivery numbers plus a
 * printer code. SavePrintingInformation uses that code to choose which function names it links to
 * the printer: 1 the listSubTotals names, 2 the listTotals names, 3 the listOthers names. SQL is
 * built by replacing <<NAME>> placeholders in string templates and is run through CurrentDb. For
 * templates, GetRegionList reads <<REGION>> lines into DokRegionBE items, UpdateRegionList writes
 * their ResultLine values back into the text, and SaveDOK writes the text plus a JSON "_config"
 * file of the regions beside it.
 */
namespace RalnoRa.Business
{
    using Data;
    using Entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using Newtonsoft.Json;
    using System.Text.RegularExpressions;
    using Utils;
    using static Utils.Localization;

    /// <summary>
    /// Holds per-instance function lists that SavePrintingInformation reads, and it rewrites one of
    /// them, so changes made through the shared instance from GetInstance are seen by every later
    /// caller of that instance.
    /// </summary>
    public class PrinterFixedBO
    {
        #region Singleton Methods
        /// <summary>
        /// Shared instance created lazily by GetInstance; it is built with no context, so its
        /// queries go to Db.CurrentDatabase as it is at the time of each call.
        /// </summary>
        public static PrinterFixedBO _instance;
        #endregion

        #region Internal Variables

        /// <summary>
        /// Function names linked to a printer saved with printerCode 1; here only SCONTA, which
        /// GetPrinterCode(string) also maps to code 1.
        /// </summary>
        private List<string> listSubTotals;
        /// <summary>
        /// Function names linked for printerCode 2; FCONTA_N, which GetPrinterCode(string) maps to
        /// code 2 together with FCONTA.
        /// </summary>
        private List<string> listTotals;
        /// <summary>
        /// Function names linked for printerCode 3, matched by index with listOthersReports: entry
        /// i of one goes with entry i of the other, so both lists must keep the same length and
        /// order.
        /// </summary>
        private List<string> listOthers;
        /// <summary>
        /// Report file names written into the Report column for each listOthers entry;
        /// SavePrintingInformation case 3 overwrites all sixteen slots, putting the printer's own
        /// PrinterMap at index 0 (FDIA) and DOKCashierClosure at index 4 (CAIXAFECHO).
        /// </summary>
        private List<string> listOthersReports;

        /// <summary>
        /// The context given to the constructor; without one, the current database of the moment.
        /// </summary>
        private readonly DbUniversal _currentDb;
        private DbUniversal CurrentDb => _currentDb ?? Db.CurrentDatabase;

        #endregion
        /// <summary>
        /// Runs the parameterless constructor first so the function lists are filled, then keeps
        /// the context for every query of this instance.
        /// </summary>
        public PrinterFixedBO(DbUniversal dbContext) : this()
        {
            _currentDb = dbContext;
        }

        /// <summary>
        /// Fills the fixed function lists; listOthers and listOthersReports get sixteen entries
        /// each, so indexes 0 to 15 exist for the reassignments in SavePrintingInformation. CAIXA
        /// and CAIXAFECHO both start with DOKCashierOperation, and SERVTAX uses a literal file
        /// name.
        /// </summary>
        public PrinterFixedBO()
        {
            #region Initialize Variables
            listSubTotals = new List<string>();

            listSubTotals.Add("SCONTA");

            listTotals = new List<string>();

            listTotals.Add("FCONTA_N");

            listOthers = new List<string>();
            listOthersReports = new List<string>();

            // Each Add on listOthers is followed by the matching Add on listOthersReports; adding
            // one without the other would shift every later pair.
            listOthers.Add("FDIA");
            listOthersReports.Add(Constant.DOKDayClose);

            listOthers.Add("CDIA");
            listOthersReports.Add(Constant.DOKDayCloseConsult);

            listOthers.Add("MABERTAS");
            listOthersReports.Add(Constant.DOKTablesInfo);

            listOthers.Add("CAIXA");
            listOthersReports.Add(Constant.DOKCashierOperation);

            listOthers.Add("CAIXAFECHO");
            listOthersReports.Add(Constant.DOKCashierOperation);

            listOthers.Add("ITEMS");
            listOthersReports.Add(Constant.DOKItems);

            listOthers.Add("CONTABILIDADE");
            listOthersReports.Add(Constant.DOKAccounting);

            listOthers.Add("REPORTS");
            listOthersReports.Add(Constant.DOKReports);

            listOthers.Add("RECIBO");
            listOthersReports.Add(Constant.DOKReceiptManual);

            listOthers.Add("EXTRATO");
            listOthersReports.Add(Constant.DOKCustomerExtract);

            listOthers.Add("SERIESDISCOUNT");
            listOthersReports.Add(Constant.DOKSeriesList);

            listOthers.Add("PROFIT");
            listOthersReports.Add(Constant.DOKProfit);

            listOthers.Add("SERVTAX");
            listOthersReports.Add("SERVTAX.DOK");

            listOthers.Add("ITEMSBARCODES");
            listOthersReports.Add(Constant.DOKItemBarcodes);

            listOthers.Add("RECEIPT");
            listOthersReports.Add(Constant.DOKReceipt);

            listOthers.Add("USERCHECK");
            listOthersReports.Add(Constant.DOKUserCheck);
            #endregion
        }

        /// <summary>
        /// Returns the shared instance, creating it on the first call; later calls return the same
        /// object, including any list changes made by SavePrintingInformation.
        /// </summary>
        public static PrinterFixedBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PrinterFixedBO();
            }

            return _instance;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s. A null value stays null, and string.Replace with a null replacement
        /// removes the placeholder, leaving an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rewrites one printer row and its document rows. printerCode picks the function list: 1
        /// listSubTotals, 2 listTotals, 3 listOthers; any other value leaves only the deletion
        /// done. Requires printer.Port not null when the database is MySQL. On return printer.Id
        /// may hold a different id found by PrinterManagerBO, or 0 when TerminalId is 0.
        /// </summary>
        public void SavePrintingInformation(PrinterFixedBE printer, int printerCode)
        {
            // Deletes the printer row for this ConfigId and its document rows that have no
            // FunctionParameter; document rows with a FunctionParameter are kept.
            string commandString = "delete from XConfigDocumentsPrinters where printerId = " + printer.Id + " and ifnull(FunctionParameter,'') = ''; delete from XConfigPrinters where Id = " + printer.Id + " and ConfigId = " + IniFile.ConfigID + ";";

            // Counts sale-zone area objects and users whose scontaPrinterId or fcontaPrinterId is
            // this printer; union all keeps rows from both tables, so a reference from each table
            // counts separately.
            string countQuery = " select       count(id) as count  from      (select           id, scontaPrinterId, fcontaPrinterId      from          xconfigsalezonesareaobjects  \t\tunion all   \tselect           id, scontaPrinterId, fcontaPrinterId      from          users) as v  where      v.scontaPrinterId = <<SCONTAPRINTERID>>          or v.fcontaPrinterId = <<FCONTAPRINTERID>>; ".Replace("<<SCONTAPRINTERID>>", printer.Id.ToString()).Replace("<<FCONTAPRINTERID>>", printer.Id.ToString());
            var countRow = CurrentDb.GetDataRow(countQuery);

            if (countRow != null)
            {
                // The rows are deleted only when at most one reference exists: a count of 0 or 1
                // deletes and 2 keeps them. When they are kept, the existence check below finds
                // the row and the update templates are used. With no count row at all the delete
                // runs.
                if (Convert.ToInt32(countRow["count"].ToString()) <= 1)
                {
                    CurrentDb.ExecuteCommand(commandString);
                }
            }
            else
            {
                CurrentDb.ExecuteCommand(commandString);
            }

            int printerObjectID;
            var pm = new PrinterManagerBO();
            // When PrinterManagerBO reports the printer as already existing, refresh is true and
            // the id it returns replaces printer.Id. For codes 1 and 2 this also skips every write
            // below, while code 3 still writes.
            var refresh = pm.CheckIfPrinterExists(printer, IniFile.ConfigID, out printerObjectID);
            if (refresh)
            {
                printer.Id = printerObjectID;
            }

            string printInsert = string.Empty;
            string printDocumentInsert = string.Empty;

            // The existence check matches Id in any ConfigId and chooses between update templates,
            // which also set ConfigId, and insert templates. Both share the same placeholders, so
            // one fill sequence serves either.
            if (CheckIfPrinterIdExists(printer.Id))
            {
                printInsert = "Update XConfigPrinters Set ConfigId = <<CONFIGID>>, Driver = '<<DRIVER>>', Port = '<<PORT>>', UsePrinter = 1, Terminal = <<TERMINAL>>, ReportConfiguration = '<<REPORT>>',InvertPrinting = 0, DriverId = <<DRIVERID>>, NumberCopies = <<NUMBERCOPIES>> Where Id = <<PRINTERID>>;";
                // The update targets only the row with the same PrinterID and FunctionName and an
                // empty FunctionParameter, the same rows the earlier delete removes.
                printDocumentInsert = "Update XConfigDocumentsPrinters Set FunctionName = '<<FUNCTIONNAME>>', PrinterID = <<PRINTERID>>, TerminalId = <<TERMINALID>>, Report = '<<REPORT>>' Where PrinterID = <<PRINTERID>> and FunctionName = '<<FUNCTIONNAME>>' and ifnull(FunctionParameter,'') = '';";
            }
            else
            {
                printInsert = "insert into XConfigPrinters(Id,ConfigId, Driver, Port, UsePrinter, Terminal, ReportConfiguration,InvertPrinting, DriverId, NumberCopies) values (<<PRINTERID>>,<<CONFIGID>>,'<<DRIVER>>','<<PORT>>',1,<<TERMINAL>>,'<<REPORT>>',0,<<DRIVERID>>, <<NUMBERCOPIES>>);";
                printDocumentInsert = "insert into XConfigDocumentsPrinters (FunctionName, PrinterID, TerminalId, Report) values('<<FUNCTIONNAME>>',<<PRINTERID>>, <<TERMINALID>>, '<<REPORT>>');";
            }

            // A terminal id of 0 ends the save after the deletion, with printer.Id reset to 0.
            if (printer.TerminalId == 0)
            {
                printer.Id = 0;
                return;
            }

            string insertValue;

            switch (printerCode)
            {
                // Code 1 fills the printer template and, unless refresh is set, writes it and one
                // document row per listSubTotals name, reporting printer.PrinterMap.
                case 1:
                    insertValue = printInsert;
                    insertValue = insertValue.Replace("<<PRINTERID>>", printer.Id.ToString());
                    insertValue = insertValue.Replace("<<CONFIGID>>", IniFile.ConfigID.ToString());
                    insertValue = insertValue.Replace("<<DRIVER>>", EscapeSql(printer.Driver));
                    // For MySQL, backslashes in the port are doubled before quotes are escaped,
                    // since MySQL string literals treat backslash as an escape by default. A port
                    // \\srv\lp is therefore written into the SQL as \\\\srv\\lp.
                    if (IniFile.DbType == (int)Constant.DbType.MySql)
                    {
                        insertValue = insertValue.Replace("<<PORT>>", EscapeSql(printer.Port.Replace(@"\", @"\\")));
                    }
                    else
                    {
                        insertValue = insertValue.Replace("<<PORT>>", EscapeSql(printer.Port));
                    }
                    insertValue = insertValue.Replace("<<TERMINAL>>", printer.TerminalId.ToString());
                    insertValue = insertValue.Replace("<<REPORT>>", EscapeSql(printer.PrinterMap));
                    insertValue = insertValue.Replace("<<DRIVERID>>", printer.DriverId.ToString());
                    insertValue = insertValue.Replace("<<NUMBERCOPIES>>", printer.NumberCopies.ToString());
                    if (!refresh)
                    {
                        CurrentDb.ExecuteCommand(insertValue);
                        for (int i = 0; i < listSubTotals.Count; i++)
                        {
                            insertValue = printDocumentInsert;
                            insertValue = insertValue.Replace("<<FUNCTIONNAME>>", listSubTotals[i]);
                            insertValue = insertValue.Replace("<<PRINTERID>>", printer.Id.ToString());
                            insertValue = insertValue.Replace("<<TERMINALID>>", printer.TerminalId.ToString());
                            insertValue = insertValue.Replace("<<REPORT>>", EscapeSql(printer.PrinterMap));
                            // The same document statement runs NumberCopies times. Two copies give
                            // two identical document rows on insert, or the same update run twice;
                            // 0 or less writes none.
                            for (int j = 0; j < printer.NumberCopies; j++)
                            {
                                CurrentDb.ExecuteCommand(insertValue);
                            }
                        }
                    }

                    break;
                // Code 2 takes the same steps as code 1 but links the listTotals names.
                case 2:

                    insertValue = printInsert;
                    insertValue = insertValue.Replace("<<PRINTERID>>", printer.Id.ToString());
                    insertValue = insertValue.Replace("<<CONFIGID>>", IniFile.ConfigID.ToString());
                    insertValue = insertValue.Replace("<<DRIVER>>", EscapeSql(printer.Driver));
                    if (IniFile.DbType == (int)Constant.DbType.MySql)
                    {
                        insertValue = insertValue.Replace("<<PORT>>", EscapeSql(printer.Port.Replace(@"\", @"\\")));
                    }
                    else
                    {
                        insertValue = insertValue.Replace("<<PORT>>", EscapeSql(printer.Port));
                    }
                    insertValue = insertValue.Replace("<<TERMINAL>>", printer.TerminalId.ToString());
                    insertValue = insertValue.Replace("<<REPORT>>", EscapeSql(printer.PrinterMap));
                    insertValue = insertValue.Replace("<<DRIVERID>>", printer.DriverId.ToString());
                    insertValue = insertValue.Replace("<<NUMBERCOPIES>>", printer.NumberCopies.ToString());
                    if (!refresh)
                    {
                        CurrentDb.ExecuteCommand(insertValue);
                        for (int i = 0; i < listTotals.Count; i++)
                        {
                            insertValue = printDocumentInsert;
                            insertValue = insertValue.Replace("<<FUNCTIONNAME>>", listTotals[i]);
                            insertValue = insertValue.Replace("<<PRINTERID>>", printer.Id.ToString());
                            insertValue = insertValue.Replace("<<TERMINALID>>", printer.TerminalId.ToString());
                            insertValue = insertValue.Replace("<<REPORT>>", EscapeSql(printer.PrinterMap));
                            for (int j = 0; j < printer.NumberCopies; j++)
                            {
                                CurrentDb.ExecuteCommand(insertValue);
                            }
                        }
                    }
                    break;
                case 3:

                    // Code 3 resets the report names on each call, and index 0 (FDIA) takes the
                    // printer's own PrinterMap. These assignments stay in the lists for later
                    // calls on this instance.
                    listOthersReports[1] = Constant.DOKDayCloseConsult;
                    listOthersReports[2] = Constant.DOKTablesInfo;
                    listOthersReports[3] = Constant.DOKCashierOperation;
                    listOthersReports[4] = Constant.DOKCashierClosure;
                    listOthersReports[5] = Constant.DOKItems;
                    listOthersReports[6] = Constant.DOKAccounting;
                    listOthersReports[7] = Constant.DOKReports;
                    listOthersReports[8] = Constant.DOKReceiptManual;
                    listOthersReports[9] = Constant.DOKCustomerExtract;
                    listOthersReports[10] = Constant.DOKSeriesList;
                    listOthersReports[11] = Constant.DOKProfit;
                    listOthersReports[12] = "SERVTAX.DOK";
                    listOthersReports[13] = Constant.DOKItemBarcodes;
                    listOthersReports[14] = Constant.DOKReceipt;
                    listOthersReports[15] = Constant.DOKUserCheck;
                    listOthersReports[0] = printer.PrinterMap;

                    insertValue = printInsert;
                    insertValue = insertValue.Replace("<<PRINTERID>>", printer.Id.ToString());
                    insertValue = insertValue.Replace("<<CONFIGID>>", IniFile.ConfigID.ToString());
                    insertValue = insertValue.Replace("<<DRIVER>>", EscapeSql(printer.Driver));
                    if (IniFile.DbType == (int)Constant.DbType.MySql)
                    {
                        insertValue = insertValue.Replace("<<PORT>>", EscapeSql(printer.Port.Replace(@"\", @"\\")));
                    }
                    else
                    {
                        insertValue = insertValue.Replace("<<PORT>>", EscapeSql(printer.Port));
                    }
                    insertValue = insertValue.Replace("<<TERMINAL>>", printer.TerminalId.ToString());
                    insertValue = insertValue.Replace("<<REPORT>>", EscapeSql(printer.PrinterMap));
                    insertValue = insertValue.Replace("<<DRIVERID>>", printer.DriverId.ToString());
                    insertValue = insertValue.Replace("<<NUMBERCOPIES>>", printer.NumberCopies.ToString());
                    // Unlike codes 1 and 2, code 3 writes the printer row and document rows even
                    // when refresh is set.
                    CurrentDb.ExecuteCommand(insertValue);
                    for (int i = 0; i < listOthers.Count; i++)
                    {
                        insertValue = printDocumentInsert;
                        insertValue = insertValue.Replace("<<FUNCTIONNAME>>", listOthers[i]);
                        insertValue = insertValue.Replace("<<PRINTERID>>", printer.Id.ToString());
                        insertValue = insertValue.Replace("<<TERMINALID>>", printer.TerminalId.ToString());
                        // Each document row reports the file name at the same index as its
                        // function name; MABERTAS at index 2, for example, gets DOKTablesInfo.
                        insertValue = insertValue.Replace("<<REPORT>>", EscapeSql(listOthersReports[i]));
                        for (int j = 0; j < printer.NumberCopies; j++)
                        {
                            CurrentDb.ExecuteCommand(insertValue);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns a PrinterFixedBE for the id in the current ConfigId. When no row exists, the
        /// defaults set here come back: TerminalId 0, empty strings, DriverId 0 and NumberCopies 1.
        /// </summary>
        public PrinterFixedBE LoadPrintingInformation(int printId)
        {
            PrinterFixedBE result = new PrinterFixedBE();
            result.Id = printId;
            result.TerminalId = 0;
            result.Port = "";
            result.Driver = "";
            result.DriverId = 0;
            result.PrinterMap = "";
            result.NumberCopies = 1;

            // DriverId and NumberCopies fall back in SQL to 0 and 1 when NULL. Terminal has no
            // fallback, so a NULL there becomes an empty string that Convert.ToInt32 rejects with
            // a FormatException.
            string selectString = "select " +
                                  "	Port, ReportConfiguration, Terminal, Driver, ifnull(DriverId,0) as DriverId, ifnull(NumberCopies,1) as NumberCopies " +
                                  "	from XConfigPrinters " +
                                  "	where " +
                                  "		Id = <<PRINTERID>> and " +
                                  "		ConfigId = <<CONFIGID>>; ";
            selectString = selectString.Replace("<<PRINTERID>>", printId.ToString());
            selectString = selectString.Replace("<<CONFIGID>>", IniFile.ConfigID.ToString());

            var val = CurrentDb.GetDataRow(selectString);

            if (val != null)
            {
                result.TerminalId = Convert.ToInt32(val["Terminal"].ToString());
                result.Port = val["Port"].ToString();
                result.Driver = val["Driver"].ToString();
                result.DriverId = Convert.ToInt32(val["DriverId"].ToString());
                result.PrinterMap = val["ReportConfiguration"].ToString();
                result.NumberCopies = Convert.ToInt32(val["NumberCopies"].ToString());

            }
            return result;

        }

        /// <summary>
        /// True when any XConfigPrinters row has this Id, whatever its ConfigId; a failing query is
        /// treated as no row and returns false.
        /// </summary>
        public bool CheckIfPrinterIdExists(int printerId)
        {
            try
            {
                var commandString = "Select Id from XConfigPrinters where Id = <<PRINTERID>>";
                commandString = commandString.Replace("<<PRINTERID>>", printerId.ToString());

                var val = CurrentDb.GetDataRow(commandString);

                if (val != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates three OS-printer entries for the terminal in IniFile.Terminal, one per printer
        /// code, linked to the listSubTotals, listTotals and listOthers functions; terminal 1 gets
        /// ids 21, 22 and 23. The third entry's PrinterMap, DOKDayClose, becomes FDIA's report in
        /// case 3. With IniFile.Terminal at 0, each save only deletes and returns.
        /// </summary>
        public void CreateDefaultOsPrinter()
        {
            PrinterFixedBE printMain = new PrinterFixedBE();
            printMain.Id = GetPrinterCode(IniFile.Terminal, 1);
            printMain.TerminalId = IniFile.Terminal;
            printMain.Port = "";
            printMain.PrinterMap = Constant.DOKSubtotal;
            printMain.Driver = GetPrinterDriverString(1);
            printMain.DriverId = (int)RalnoRa.Utils.Constant.DriversId.OSPRINTER;
            printMain.NumberCopies = 1;
            SavePrintingInformation(printMain, 1);

            printMain = new PrinterFixedBE();

            printMain.Id = GetPrinterCode(IniFile.Terminal, 2);
            printMain.TerminalId = IniFile.Terminal;
            printMain.Port = "";
            printMain.PrinterMap = Constant.DOKInvoice;
            printMain.Driver = GetPrinterDriverString(1);
            printMain.DriverId = (int)RalnoRa.Utils.Constant.DriversId.OSPRINTER;
            printMain.NumberCopies = 1;
            SavePrintingInformation(printMain, 2);


            printMain = new PrinterFixedBE();

            printMain.Id = GetPrinterCode(IniFile.Terminal, 3);
            printMain.TerminalId = IniFile.Terminal;
            printMain.Port = "";
            printMain.PrinterMap = Constant.DOKDayClose;
            printMain.Driver = GetPrinterDriverString(1);
            printMain.DriverId = (int)RalnoRa.Utils.Constant.DriversId.OSPRINTER;
            printMain.NumberCopies = 1;
            SavePrintingInformation(printMain, 3);

        }

        /// <summary>
        /// Id block of a terminal's fixed printers: 20, plus ten for each terminal after the first,
        /// plus the code. Terminal 3 with code 2 gives 20 + 20 + 2 = 42. Codes 1 to 9 keep each
        /// terminal inside its own block of ten.
        /// </summary>
        public int GetPrinterCode(int terminalId, int printerCode)
        {
            return 20 + (((terminalId - 1) * 10) + printerCode);
        }

        /// <summary>
        /// Maps a function name to a fixed printer id, ignoring case and surrounding spaces. ENVIA
        /// gives 0, SCONTA code 1, FCONTA and FCONTA_N code 2, and any other name code 3; ' fconta
        /// ' on terminal 1 gives 22. A null name throws.
        /// </summary>
        public int GetPrinterCode(int terminalId, string functionName)
        {
            switch (functionName.Trim().ToUpper())
            {
                case "ENVIA":
                    return 0;
                case "SCONTA":
                    return GetPrinterCode(terminalId, 1);
                case "FCONTA_N":
                case "FCONTA":
                    return GetPrinterCode(terminalId, 2);
                default:
                    return GetPrinterCode(terminalId, 3);
            }
        }

        /// <summary>
        /// Table printer ids use the block for terminal 0, so the code part is 10 + printerCode;
        /// 2000000 is added plus a thousand per table. Table 5 with code 1 gives 11 + 2000000 +
        /// 5000 = 2005011. terminalId does not enter the result.
        /// </summary>
        public int GetTablePrinterId(int terminalId, int printerCode, int tableId)
        {
            return GetPrinterCode(0, printerCode) + 2000000 + (tableId * 1000);
        }

        /// <summary>
        /// Text stored in the Driver column for a driver id: 0 gives an empty string, each listed
        /// DriversId value its name, and any other id EPSONTM.
        /// </summary>
        public string GetPrinterDriverString(int driverId)
        {
            switch (driverId)
            {
                case 0:
                    return "";
                case (int)RalnoRa.Utils.Constant.DriversId.OSPRINTER:
                    return "OSPRINTER";
                case (int)RalnoRa.Utils.Constant.DriversId.EPSONFB:
                    return "EPSONFB";
                case (int)RalnoRa.Utils.Constant.DriversId.BEMATECHFB:
                    return "BEMATECHFB";
                case (int)RalnoRa.Utils.Constant.DriversId.DARUMAFB:
                    return "DARUMAFB";
                case (int)RalnoRa.Utils.Constant.DriversId.ZEBRATLP:
                    return "ZEBRATLP";
                case (int)RalnoRa.Utils.Constant.DriversId.SWEDAFB:
                    return "SWEDAFB";
                case (int)RalnoRa.Utils.Constant.DriversId.ELGINFB:
                    return "ELGINFB";
                case (int)RalnoRa.Utils.Constant.DriversId.EPSONFIT:
                    return "EPSONFIT";
                default:
                    return "EPSONTM";
            }
        }

        /// <summary>
        /// The delivery screen's printers of a terminal (subtotal 1, total 2), in a block of their
        /// own above one million: terminal 1 code 2 is 1000022.
        /// </summary>
        public int GetDeliveryPrinterId(int terminalId, int printerCode)
        {
            return 1000000 + GetPrinterCode(terminalId, printerCode);
        }

        /// <summary>
        /// User printer ids start at 10000, then add ten for each user after the first, the
        /// function number and 20. User 2 with function 1 gives 10000 + 10 + 1 + 20 = 10031.
        /// </summary>
        public int GetUserPrinter(int userId, int functionNumber)
        {
            return 10000 + ((userId - 1) * 10) + functionNumber + 20;
        }

        #region DOK Methods
        /// <summary>
        /// Throws with a translated message unless the global business data is valid and each
        /// mandatory token is present, at the start of its line and outside any open block.
        /// [$BUSINESS_DATA_GLOBAL] is always required; for Portugal clients [$FISCAL_DATA],
        /// [$DOCUMENTID] and [$COPYINFO] are required too. Only the first occurrence of each token
        /// is checked.
        /// </summary>
        public void ValidateDOK(string printText)
        {
            if (!FunctionValidation.ValidateBusinessDataGlobal(GlobalVars.BusinessDataGlobal))
            {
                throw new Exception(Language.Translate(14103));
            }

            List<string> mandatoryParameters = new List<string>();
            mandatoryParameters.Add("[$BUSINESS_DATA_GLOBAL]");
            if (SolroMex.ClientCountryCode == (int)Constant.Country.Portugal)
            {
                mandatoryParameters.Add("[$FISCAL_DATA]");
                mandatoryParameters.Add("[$DOCUMENTID]");
                mandatoryParameters.Add("[$COPYINFO]");
            }
            // First pass: every token must occur somewhere, else message 14105 naming it is
            // thrown.
            for (int i = 0; i < mandatoryParameters.Count; i++)
            {
                if (!printText.Contains(mandatoryParameters[i]))
                {
                    throw new Exception(string.Format(Language.Translate(14105), mandatoryParameters[i]));
                }
            }
            for (int i = 0; i < mandatoryParameters.Count; i++)
            {
                var index = printText.IndexOf(mandatoryParameters[i]);
                string prevLines = "";
                // An index of 0 means the token opens the text, where it starts its line and no
                // block can be open, so only later positions are walked.
                if (index > 0)
                {
                    // The text up to the end of the first occurrence is split so that its last
                    // line holds the token and the lines before it show which blocks are still
                    // open there.
                    prevLines = printText.Substring(0, index + mandatoryParameters[i].Length);
                    string[] lines = prevLines.Split('\n');
                    int validationIf = 0;
                    int validationDbVal = 0;
                    int validationRegion = 0;
                    // Each line is checked before the counters are updated, so the token's line is
                    // judged only against blocks opened by earlier lines. StartsWith is not
                    // trimmed, so even leading spaces before a token raise 14106, and 14107
                    // follows when any counter is above zero.
                    for (int j = 0; j < lines.Length; j++)
                    {
                        //Mandatory parameters must be alone, otherwise they do not appear correctly
                        if (lines[j].Contains(mandatoryParameters[i]) && !lines[j].StartsWith(mandatoryParameters[i]))
                        {
                            Console.WriteLine("IF:" + validationIf);
                            Console.WriteLine("DBVAL:" + validationDbVal);
                            throw new Exception(string.Format(Language.Translate(14106), mandatoryParameters[i]));
                        }

                        //Mandatory parameters can not be inside conditions
                        if (lines[j].Contains(mandatoryParameters[i]))
                        {
                            if (validationIf > 0 || validationDbVal > 0 || validationRegion > 0)
                            {
                                Console.WriteLine("IF:" + validationIf);
                                Console.WriteLine("DBVAL:" + validationDbVal);
                                throw new Exception(string.Format(Language.Translate(14107), mandatoryParameters[i]));
                            }
                        }

                        // Counts open blocks. IF lines are matched after trimming and
                        // upper-casing, and DBVAL and REGION lines also with every space removed,
                        // so '<< dbval = begin' counts. A closer with no open block leaves its
                        // counter at zero.
                        if (lines[j].ToUpper().Trim().StartsWith("<<IF"))
                        {
                            validationIf++;
                        }
                        else if (lines[j].ToUpper().Trim().StartsWith("<<ENDIF"))
                        {
                            if (validationIf > 0)
                            {
                                validationIf--;
                            }
                        }
                        else if (lines[j].ToUpper().Trim().Replace(" ", "").StartsWith("<<DBVAL=BEGIN"))
                        {
                            validationDbVal++;
                        }
                        else if (lines[j].ToUpper().Trim().Replace(" ", "").StartsWith("<<DBVAL=END"))
                        {
                            if (validationDbVal > 0)
                            {
                                validationDbVal--;
                            }
                        }
                        else if (lines[j].ToUpper().Trim().Replace(" ", "").StartsWith("<<REGION"))
                        {
                            validationRegion++;
                        }
                        else if (lines[j].ToUpper().Trim().Replace(" ", "").StartsWith("<<ENDREGION"))
                        {
                            if (validationRegion > 0)
                            {
                                validationRegion--;
                            }
                        }
                    }

                }
            }
        }

        // $TRANSLATE behaviour
        // [$TRANSLATE:translationId,Alignment,PaddingSize] with Alignment LEFT, RIGHT or MIDDLE
        // [$TRANSLATE:translationId]
        public string TranslateDOK(string _lineToTranlate)
        {
            // The padded form is handled first, because the plain pattern needs ']' straight after
            // the digits and so never matches a padded token.
            string paddingExp = @"\[\$(TRANSLATE|translate):(?<translationId>\d+),(?<alignment>LEFT|RIGHT|MIDDLE),(?<padding>\d+)]";
            string expTranslate = @"\[\$(TRANSLATE|translate):(?<translationId>\d+)]";

            var exp = new Regex(paddingExp, RegexOptions.IgnoreCase);

            // Matches come from the text as it was on entry, while Replace swaps every identical
            // token in the working copy. A repeated token is therefore replaced at its first
            // match, and its later matches change nothing.
            for (var match = exp.Match(_lineToTranlate); match.Success; match = match.NextMatch())
            {
                var alignment = match.Groups["alignment"].Value;

                int paddingSize;
                // A value that does not parse leaves 0; the groups hold digits only, so only
                // numbers too large for int fail.
                int.TryParse(match.Groups["padding"].Value, out paddingSize);

                int translationId;
                int.TryParse(match.Groups["translationId"].Value, out translationId);

                string translationString = Language.Translate(translationId);


                // Translations longer than the width are cut to it, so each padded token is
                // replaced by exactly paddingSize characters; width 5 turns a 7-letter word into
                // its first 5 letters.
                if (translationString.Length > paddingSize)
                {
                    // truncate it
                    translationString = translationString.Substring(0, paddingSize);
                }


                switch (alignment)
                {
                    // padd the right side
                    case "LEFT":
                        _lineToTranlate = _lineToTranlate.Replace(match.Value, translationString.PadRight(paddingSize, ' '));
                        break;

                    // padd the left side
                    case "RIGHT":
                        _lineToTranlate = _lineToTranlate.Replace(match.Value, translationString.PadLeft(paddingSize, ' '));
                        break;

                    // padd both sides (LEFT biased)
                    case "MIDDLE":

                        // 14 & 10 : (14 + 10) / 2 = 12
                        int middlePaddingSize = (translationString.Length + paddingSize) / 2;

                        // Padding left
                        translationString = translationString.PadLeft(middlePaddingSize, ' ');

                        // After left padding the string is middlePaddingSize long, so this equals
                        // paddingSize and the right side takes the rest. A 4-letter word in width
                        // 10 gets (4 + 10) / 2 = 7, so 3 spaces on each side; with odd slack the
                        // extra space goes right.
                        int paddingRight = translationString.Length + paddingSize - middlePaddingSize;

                        // padding right
                        translationString = translationString.PadRight(paddingRight, ' ');

                        _lineToTranlate = _lineToTranlate.Replace(match.Value, translationString);
                        break;
                }
            }

            // The second pass runs on the updated text and replaces plain tokens with the full
            // translation, with no width applied.
            exp = new Regex(expTranslate, RegexOptions.IgnoreCase);

            for (var match = exp.Match(_lineToTranlate); match.Success; match = match.NextMatch())
            {
                int translationId;
                int.TryParse(match.Groups["translationId"].Value, out translationId);

                string translationString = Language.Translate(translationId);

                _lineToTranlate = _lineToTranlate.Replace(match.Value, translationString);
            }

            return _lineToTranlate;
        }

        /// <summary>
        /// Reads each line that starts with &lt;&lt;REGION (any case, no leading spaces) into a
        /// DokRegionBE holding its line index and text, in text order; a null or empty text gives
        /// an empty list. A line it cannot split gets the translated NewRegion string plus the
        /// region's 1-based count, and is active.
        /// </summary>
        public List<DokRegionBE> GetRegionList(string text)
        {
            DokRegionBE regionBE;
            int totalRegionNumber = 0;
            List<DokRegionBE> regionList = new List<DokRegionBE>();
            if (string.IsNullOrEmpty(text))
            {
                return regionList;
            }

            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (!lines[i].StartsWith("<<REGION", StringComparison.CurrentCultureIgnoreCase))
                {
                    //<<REGION:[Description]=[Active]>>
                    continue;
                }
                int variableNumber = 0;
                totalRegionNumber++;

                regionBE = new DokRegionBE();
                regionBE.LineNumber = i;
                regionBE.FullLine = lines[i];

                string[] splitString = lines[i].Split(':');
                // A [$TRANSLATE:n] description adds its own colon, giving three parts, so the last
                // two are joined again. '<<REGION:[$TRANSLATE:120]=OFF>>' becomes '<<REGION' and
                // '[$TRANSLATE:120]=OFF>>'.
                if (((splitString.Length == 3) && (regionBE.FullLine.Contains("[$TRANSLATE",
                    StringComparison.InvariantCultureIgnoreCase))))
                {
                    string sendP1 = splitString[0];
                    string sendP2 = splitString[1] + ":" + splitString[2];
                    splitString = new string[2];
                    splitString[0] = sendP1;
                    splitString[1] = sendP2;
                }

                // Any other count of parts, such as a line with no colon, makes an active region
                // with the default name.
                if (splitString.Length != 2)
                {
                    regionBE.IsActive = true;
                    regionBE.Description = Language.Translate((int)StringCodes.NewRegion) + " " +
                        totalRegionNumber; ;
                    regionList.Add(regionBE);
                    continue;
                }

                string[] splitDescription;
                splitDescription = splitString[1].Split('=');

                string description;
                string activeString;

                // Without exactly one '=', the default name is used and the region is active;
                // 'A=B=ON>>', for example, splits into three.
                if (((splitDescription.Length != 2)))
                {
                    description = Language.Translate((int)StringCodes.NewRegion) + " " +
                        totalRegionNumber; ;
                    activeString = "ON";
                }
                else
                {
                    description = splitDescription[0];
                    activeString = splitDescription[1];
                }
                // A translated description is reduced with StringUtils.GetDigitsFromString and
                // parsed. A positive number becomes both the shown text, through
                // Language.Translate, and IsTranslatedWithNumber; anything else gives the default
                // name.
                if (description.StartsWith("[$TRANSLATE:", StringComparison.InvariantCultureIgnoreCase))
                {
                    description = StringUtils.GetDigitsFromString(description);
                    if (!int.TryParse(description, out variableNumber))
                    {
                        variableNumber = 0;
                    }
                    if (variableNumber > 0)
                    {
                        regionBE.Description = Language.Translate(variableNumber);
                        regionBE.IsTranslatedWithNumber = variableNumber;
                    }
                    else
                    {
                        regionBE.Description = Language.Translate((int)StringCodes.NewRegion) + " " +
                            totalRegionNumber;
                    }

                }
                else
                {
                    regionBE.Description = description;
                }
                // The state text still carries '>>', so the test is whether it contains OFF in any
                // case; anything else, ON included, is active.
                if (((activeString.Contains("OFF", StringComparison.InvariantCultureIgnoreCase))))
                {
                    regionBE.IsActive = false;
                }
                else
                {
                    regionBE.IsActive = true;
                }
                regionList.Add(regionBE);
            }
            return regionList;
        }

        /// <summary>
        /// Writes each region's ResultLine over its line and returns the rebuilt text, joined with
        /// '\n' and no trailing newline. A region is found by its FullLine with 'ON&gt;&gt;' or
        /// 'OFF&gt;&gt;' removed, so '&lt;&lt;REGION:Head=ON&gt;&gt;' also matches a line starting
        /// '&lt;&lt;REGION:Head='. The list passed in is changed: LineNumber values are updated and
        /// regions that no longer match are removed.
        /// </summary>
        public string UpdateRegionList(string text, List<DokRegionBE> list)
        {
            string[] lines = text.Split('\n');
            foreach (DokRegionBE itemRegionBE in list)
            {
                // The stored LineNumber must lie within the text's lines, or the index throws.
                // When that line still matches, it is replaced and no search is needed.
                if ((lines[itemRegionBE.LineNumber].StartsWith(itemRegionBE.FullLine.Replace("ON>>", ""))) ||
                     (lines[itemRegionBE.LineNumber].StartsWith(itemRegionBE.FullLine.Replace("OFF>>", ""))))
                {
                    lines[itemRegionBE.LineNumber] = itemRegionBE.ResultLine;
                    continue;
                }
                //If the line with the index stored doesn't match our items 
                //we search for a new index, else we remove it 
                bool isFindLine = false;
                // Otherwise the first line anywhere in the text with the same prefix takes the
                // region and gives it its LineNumber; with no such line, the region is marked -1.
                for (int i = 0; i < lines.Length; i++)
                {
                    if ((lines[i].StartsWith(itemRegionBE.FullLine.Replace("ON>>", ""))) ||
                  (lines[i].StartsWith(itemRegionBE.FullLine.Replace("OFF>>", ""))))
                    {
                        isFindLine = true;
                        itemRegionBE.LineNumber = i;
                        lines[i] = itemRegionBE.ResultLine;
                        break;
                    }
                }
                if (!isFindLine)
                {
                    itemRegionBE.LineNumber = -1;
                }
            }
            text = "";
            for (int i = 0; i < lines.Length; i++)
            {
                text += lines[i];
                if (i < lines.Length - 1)
                {
                    text += "\n";
                }
            }
            // Marked regions are removed from the end backwards, so RemoveAt does not shift
            // entries still to be checked.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].LineNumber < 0)
                {
                    list.RemoveAt(i);
                }
            }
            return text;
        }

        /// <summary>
        /// Overwrites the template file with text using StreamWriter's default UTF-8 encoding. When
        /// saveRegionList is set, the _config sidecar is deleted and rewritten as a JSON array only
        /// for a non-empty list, so null or empty leaves no sidecar. With saveRegionList false, an
        /// existing sidecar is left as it was. Errors are logged and rethrown.
        /// </summary>
        public void SaveDOK(string text, string completeDOKPath, List<DokRegionBE> regionList, bool saveRegionList = true)
        {
            try
            {
                StreamWriter sw = new StreamWriter(completeDOKPath);
                sw.Write(text);
                sw.Close();
                if (saveRegionList)
                {
                    if (File.Exists(completeDOKPath + "_config"))
                    {
                        File.Delete(completeDOKPath + "_config");
                    }
                    if (regionList != null && regionList.Count > 0)
                    {
                        using (StreamWriter file = File.CreateText(completeDOKPath + "_config"))
                        {
                            JsonSerializer serializer = new JsonSerializer();
                            serializer.Serialize(file, regionList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
        #endregion
    }
}
