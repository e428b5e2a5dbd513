/*
 * Each XConfigDocumentsPrinters row ties a print function and its parameter, such as a document
 * type, on a terminal to a printer and report, and an entry printing n copies is n rows. All
 * queries run through the DbUniversal given to the constructor, which is Db.CurrentDatabase by
 * default. GetDocumentsPrinters turns the rows returned by
 * XConfigDocumentsPrintersGetDocumentsPrinters into entries. EntryRows finds an entry's rows again
 * from its key fields and effective driver, and both GetSaveDocuments and DeletePrinterConfig
 * depend on it. GetDokDictionary loads each report's layout file, first refreshing it from its
 * JSON region file when one exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The printers each print function (and document type) uses on the terminals
    /// (XConfigDocumentsPrinters). It also builds the print layouts keyed by report file name.
    /// </summary>
    public class DocumentsPrintersProvider
    {
        private XConfigDocumentsPrintersBE _xConfigDocumentsPrinter;

        /// <summary>
        /// Database every query in this class runs on; the constructors set it once.
        /// </summary>
        DbUniversal _currentDb;

        public DocumentsPrintersProvider() : this(Db.CurrentDatabase)
        {
        }

        public DocumentsPrintersProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the stored printer works against
        /// Db.CurrentDatabase.
        /// </summary>
        public DocumentsPrintersProvider(XConfigDocumentsPrintersBE xConfigDocumentsPrinter) : this()
        {
            _xConfigDocumentsPrinter = xConfigDocumentsPrinter;
        }

        public XConfigDocumentsPrintersBE XConfigDocumentsPrinters
        {
            get { return _xConfigDocumentsPrinter; }
            set { _xConfigDocumentsPrinter = value; }
        }

        public int DbInsert(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            return _currentDb.XConfigDocumentsPrintersInsert(xConfigDocumentsPrinter);
        }

        public int DbUpdate(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            return _currentDb.XConfigDocumentsPrintersUpdate(xConfigDocumentsPrinter);
        }

        public int DbDelete(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            return _currentDb.XConfigDocumentsPrintersDelete(xConfigDocumentsPrinter);
        }

        public XConfigDocumentsPrintersBE DbSelect(int xConfigDocumentsPrinterId)
        {
            return _currentDb.XConfigDocumentsPrintersSelect(xConfigDocumentsPrinterId);
        }


        /// <summary>
        /// Maps every row configured for functionName. Any failure while querying or converting is
        /// logged, and the rows mapped before it are returned, possibly none.
        /// </summary>
        public List<XConfigDocumentsPrintersBE> GetFunctionConfig(string functionName)
        {
            List<XConfigDocumentsPrintersBE> list = new List<XConfigDocumentsPrintersBE>();
            XConfigDocumentsPrintersBE printer = new XConfigDocumentsPrintersBE();
            try
            {
                DataTable dt = _currentDb.XConfigDocumentsPrintersGetFunctionConfig(functionName);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    printer = new XConfigDocumentsPrintersBE();
                    printer.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                    printer.FunctionName = dt.Rows[i]["FunctionName"].ToString();
                    printer.PrinterId = Convert.ToInt32(dt.Rows[i]["PrinterId"].ToString());
                    printer.TerminalId = Convert.ToInt32(dt.Rows[i]["TerminalId"].ToString());
                    printer.Report = dt.Rows[i]["Report"].ToString();
                    printer.PrinterDriver = dt.Rows[i]["Driver"].ToString();
                    printer.PrinterDriverId = Convert.ToInt32(dt.Rows[i]["DriverId"].ToString());
                    printer.PrinterPort = dt.Rows[i]["Port"].ToString();
                    printer.FunctionParameter = dt.Rows[i]["FunctionParameter"].ToString();

                    list.Add(printer);
                }
            }
            catch(Exception ex) {
                Log.Write(ex);
            }

            return list;
        }

        public List<XConfigDocumentsPrintersBE> GetDocumentsPrinters(string functionName, string functionParameter, int terminalId)
        {
            List<XConfigDocumentsPrintersBE> list = new List<XConfigDocumentsPrintersBE>();
            XConfigDocumentsPrintersBE printer = new XConfigDocumentsPrintersBE();
            try
            {
                DataTable dt = _currentDb.XConfigDocumentsPrintersGetDocumentsPrinters(functionName, functionParameter,terminalId);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    printer = new XConfigDocumentsPrintersBE();
                    // Id stays 0 because an entry is not a single row; EntryRows finds its rows by
                    // function, parameter, printer, terminal, report and driver instead.
                    printer.Id = 0;
                    printer.FunctionName = dt.Rows[i]["FunctionName"].ToString();
                    printer.PrinterId = Convert.ToInt32(dt.Rows[i]["PrinterId"].ToString());
                    printer.TerminalId = Convert.ToInt32(dt.Rows[i]["TerminalId"].ToString());
                    printer.Report = dt.Rows[i]["Report"].ToString();
                    printer.PrinterDriver = dt.Rows[i]["Driver"].ToString();
                    printer.PrinterDriverId = Convert.ToInt32(dt.Rows[i]["DriverId"].ToString());
                    printer.PrinterPort = dt.Rows[i]["Port"].ToString();
                    printer.FunctionParameter = dt.Rows[i]["FunctionParameter"].ToString();
                    printer.NumberCopiesHolder = Convert.ToInt32(dt.Rows[i]["NumberCopies"].ToString());
                    // The driver number indexes GlobalVars.KitchenPrintersDriversList. A number
                    // the list does not cover throws, and the catch below then returns only the
                    // entries already built.
                    printer.PrinterDriverDescriptionHolder = GlobalVars.KitchenPrintersDriversList[printer.PrinterDriverId];
                    // Runs one further query per entry to read the SaveDocuments flags of its
                    // rows.
                    printer.SaveDocuments = GetSaveDocuments(printer);

                    list.Add(printer);
                }

            }catch(Exception ex){
                Log.Write(ex);
            }
            return list;
        }

        /// <summary>
        /// Whether the documents a printer entry prints are saved too (set on its rows).
        /// </summary>
        private bool GetSaveDocuments(XConfigDocumentsPrintersBE printer)
        {
            // Returns true when at least one of the entry's rows has SaveDocuments set, and false
            // when none has it or no row matches.
            return EntryRows(printer).Any(row => DbUtil.GetBoolean(row["SaveDocuments"]));
        }

        /// <summary>
        /// The rows (one per copy) of a printer entry: those of its function, document type,
        /// printer code, terminal and layout whose driver, port and driver number, once a row
        /// without a driver of its own takes its printer's (as GetDocumentsPrinters groups them),
        /// are the entry's. An entry without a driver (not read by GetDocumentsPrinters) takes
        /// every row of those keys.
        /// </summary>
        private List<DataRow> EntryRows(XConfigDocumentsPrintersBE printer)
        {
            // The left join keeps rows whose PrinterId has no XConfigPrinters row, giving them an
            // empty printer driver and port and driver number 0. A NULL FunctionParameter is
            // matched as empty text, the same value EntryParameters sends for a null one.
            DataTable rows = _currentDb.GetDataTable(@"select d.Id, ifnull(d.SaveDocuments, 0) as SaveDocuments,
                    ifnull(d.Driver, '') as OwnDriver, ifnull(d.Port, '') as OwnPort, ifnull(d.DriverId, 0) as OwnDriverId,
                    ifnull(p.Driver, '') as PrinterDriver, ifnull(p.Port, '') as PrinterPort, ifnull(p.DriverId, 0) as PrinterDriverId
                from XConfigDocumentsPrinters d left join XConfigPrinters p on d.PrinterId = p.Id
                where d.FunctionName = @p_functionName and ifnull(d.FunctionParameter, '') = @p_functionParameter and d.PrinterId = @p_printerId
                    and d.TerminalId = @p_terminalId and d.Report = @p_report
                order by d.Id;",
                EntryParameters(printer));
            var result = new List<DataRow>();
            // Ids already taken are skipped, so a row the join returns twice is counted once.
            var seen = new HashSet<int>();
            foreach (DataRow row in rows.Rows)
            {
                if (!seen.Add(Convert.ToInt32(row["Id"])))
                    continue;
                // An entry without a driver keeps every row of its keys; otherwise rows are
                // filtered on their effective driver.
                if (!string.IsNullOrEmpty(printer.PrinterDriver))
                {
                    // A row with a driver of its own is compared on its own driver, port and
                    // driver number, while a row without one takes all three from its printer. For
                    // example, a row with empty Driver whose printer has driver D and port COM1
                    // matches only an entry with driver D, port COM1 and that printer's driver
                    // number.
                    bool own = row["OwnDriver"].ToString() != string.Empty;
                    string driver = row[own ? "OwnDriver" : "PrinterDriver"].ToString();
                    string port = row[own ? "OwnPort" : "PrinterPort"].ToString();
                    int driverId = Convert.ToInt32(row[own ? "OwnDriverId" : "PrinterDriverId"]);
                    // A null PrinterPort on the entry is compared as empty text, matching the
                    // ifnull in the query.
                    if (driver != printer.PrinterDriver || port != (printer.PrinterPort ?? string.Empty) || driverId != printer.PrinterDriverId)
                        continue;
                }
                result.Add(row);
            }
            return result;
        }

        private System.Data.Common.DbParameter[] EntryParameters(XConfigDocumentsPrintersBE printer)
        {
            return new[]
            {
                _currentDb.CreateParameter("@p_functionName", printer.FunctionName), _currentDb.CreateParameter("@p_functionParameter", printer.FunctionParameter ?? string.Empty),
                _currentDb.CreateParameter("@p_printerId", printer.PrinterId), _currentDb.CreateParameter("@p_terminalId", printer.TerminalId),
                _currentDb.CreateParameter("@p_report", printer.Report)
            };
        }

        /// <summary>One row of a printer entry (an entry printing n copies has n rows).</summary>
        public int Insert(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
        {
            return DbInsert(xConfigDocumentsPrinter);
        }

        /// <summary>Removes a printer entry of a function and document type, all its copies.</summary>
        public int DeletePrinterConfig(XConfigDocumentsPrintersBE printer)
        {
            // Deletes the matched rows one at a time by Id and returns how many were removed, or 0
            // when none matched.
            int deleted = 0;
            foreach (DataRow row in EntryRows(printer))
            {
                deleted += _currentDb.ExecuteCommand("delete from XConfigDocumentsPrinters where Id = @p_id;",
                    new[] { _currentDb.CreateParameter("@p_id", Convert.ToInt32(row["Id"])) });
            }
            return deleted;
        }

        /// <summary>Removes every printer entry of a function and document type on one printer code.</summary>
        public int DeleteDocumentPrinterConfig(string functionName, int documentTypeId, int printerId)
        {
            // FunctionParameter must equal the document type number as text, for example 3 as '3';
            // rows where it is NULL do not match under SQL equality. Terminal, report and driver
            // are not filtered, so the entries of every terminal on that printer are removed.
            return _currentDb.ExecuteCommand("delete from XConfigDocumentsPrinters where FunctionName = @p_functionName and FunctionParameter = @p_functionParameter and PrinterId = @p_printerId;",
                new[] { _currentDb.CreateParameter("@p_functionName", functionName), _currentDb.CreateParameter("@p_functionParameter", documentTypeId.ToString()), _currentDb.CreateParameter("@p_printerId", printerId) });
        }

        /// <summary>
        /// Counts FCONTA_N rows whose printer uses one of the five listed drivers; a printer
        /// serving several terminals or copies counts once per row, not once per printer. Rows
        /// without a matching printer drop out because their NULL driver is not in the list.
        /// Returns 0 when no table comes back.
        /// </summary>
        public int CountInstalledFiscalPrinters()
        {
            String sql = @"select 
										1
									    from XConfigDocumentsPrinters
									    left join XConfigPrinters on
									        XConfigDocumentsPrinters.PrinterId = XConfigPrinters.Id
									    where
									        XConfigDocumentsPrinters.FunctionName = 'FCONTA_N' and
											XConfigPrinters.Driver in ('BEMATECHFB','EPSONFB','DARUMAFB','SWEDAFB','ELGINFB');";

            DataTable result = _currentDb.GetDataTable(sql);
            if (result == null){
                return 0;
            }
            return result.Rows.Count;
        }

        /// <summary>
        /// Returns the number of distinct calendar dates among DocumentsHeaders.osdate, or 0 when
        /// no table comes back.
        /// </summary>
        public int CountClosedDays()
        {
            String sql = "select distinct date(osdate) from DocumentsHeaders;";

            DataTable result = _currentDb.GetDataTable(sql);
            if (result == null)
            {
                return 0;
            }
            return result.Rows.Count;
        }

        /// <summary>
        /// Maps each lower-cased report name in XConfigDocumentsPrinters to its layout text. When
        /// several functions use one report, the first row read supplies the stored text, but every
        /// row still reads, refreshes and validates the file. A file that fails is logged and
        /// skipped, and a missing file is logged only when no debugger is attached.
        /// </summary>
        public Dictionary<string, string> GetDokDictionary()
        {
            Dictionary<String, String> dict = new Dictionary<String, String>();
            string sRead = "";

            DataTable result = _currentDb.GetDataTable(@"select distinct Report,FunctionName
								    from XConfigDocumentsPrinters;");

            if (result != null)
            {
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    // Report names are lower-cased before being appended to
                    // Constant.PathDocLayout, so on case-sensitive file systems the files must be
                    // stored under lower-case names.
                    if (File.Exists(Constant.PathDocLayout + result.Rows[i]["Report"].ToString().ToLower()))
                    {
                        try
                        {
                            StreamReader ifile = new StreamReader(Constant.PathDocLayout + result.Rows[i]["Report"].ToString().ToLower());
                            sRead = ifile.ReadToEnd();
                            ifile.Close();

                            List<DokRegionBE> list = null;
                            // A sibling file with the "_config" suffix holds the layout's regions
                            // as JSON. When it lists any regions, the text is rebuilt from them
                            // and written back through SaveDOK before use.
                            if (File.Exists(Constant.PathDocLayout + result.Rows[i]["Report"].ToString().ToLower() + "_config")){
                                using (StreamReader file = System.IO.File.OpenText(Constant.PathDocLayout + result.Rows[i]["Report"].ToString().ToLower() + "_config"))
                                {
                                    JsonSerializer ser = new JsonSerializer();
                                    list = (List<DokRegionBE>)ser.Deserialize(file, typeof(List<DokRegionBE>));
                                }

                                if (list != null && list.Count > 0)
                                {
                                    sRead = PrinterFixedBO.GetInstance().UpdateRegionList(sRead, list);
                                    PrinterFixedBO.GetInstance().SaveDOK(sRead, Constant.PathDocLayout + result.Rows[i]["Report"].ToString().ToLower(), list, true);
                                }
                                
                            }

                            if (sRead != ""){
                                // Headers showing series and number are switched to the document
                                // Id placeholder; only this exact text, spacing included, is
                                // replaced.
                                sRead = sRead.Replace("[$DOCUMENTDESCRIPTION]: [$SERIE]/[$DOCUMENTNUMBER]", "[$DOCUMENTDESCRIPTION]: [$DOCUMENTID]");
                                // Layouts used by FCONTA_N or SCONTA, compared case-insensitively,
                                // are also checked by PrinterFixedBO.ValidateDOK; an exception
                                // there skips the report through the catch.
                                if (result.Rows[i]["FunctionName"].ToString().ToUpper() == "FCONTA_N" || result.Rows[i]["FunctionName"].ToString().ToUpper() == "SCONTA")
                                    PrinterFixedBO.GetInstance().ValidateDOK(sRead);

                                // Column 0 is Report, so the key matches the lower-cased file
                                // name.
                                if (!dict.ContainsKey(result.Rows[i][0].ToString().ToLower()))
                                    dict.Add(result.Rows[i][0].ToString().ToLower(), sRead);
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                            sRead = "";
                        }
                    }
                    else
                    {
                        if (!Debugger.IsAttached)
                            Log.Write("File not found: " + Constant.PathDocLayout + result.Rows[i]["Report"].ToString().ToLower());
                    }
                }
            }
            return dict;
        }
    }
}
