using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.CupponPrinting;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.PosDevices;
using RalnoRa.PosDevices.MobilePrinter;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// One configured printer of a print function, with the driver its driver name selects:
    /// EPSONTM (ESC/POS, Epson TM), ESCPOS (ESC/POS, the Birch QR code form), ZEBRATLP (labels) or
    /// any other name the OS printer (a mobile device's printer when a printing module is given,
    /// the image export for the port "ImageOSPrinter"). Each print function starts a job
    /// (PrinterOrder), fills the layout's variables and tables and prints it: straight to the
    /// device when the printer belongs to this terminal (or to none) and the spooler is off, else
    /// into the print queue for the terminal that prints it.
    /// </summary>
    public partial class XCPrinter : IDisposable
    {
        private readonly DbUniversal _currentDb;
        private readonly PrinterOrderProvider _printerOrderControl;
        private PrinterOrderBE _printerOrder;
        private readonly int _printerTerminal;
        private readonly int _printerId;
        private readonly string _printerDriver;
        private readonly int _printerDriverId;
        private readonly string _printerPort;
        /// <summary>The layout of the printer's configuration, printed when a function is given none.</summary>
        private readonly string _report;

        private readonly DCPrinterEpsonTm _dcEpsonTm;
        private readonly DCPrinterZebraTlp _dcZebraTlp;
        private readonly OSPrinterBase _osPrinter;

        public XCPrinter(XConfigDocumentsPrintersBE printer) : this(printer, printer.Report)
        {
        }

        public XCPrinter(XConfigDocumentsPrintersBE printer, string report)
            : this(DbContexts.PrinterOrder, printer.TerminalId, printer.PrinterId, printer.PrinterDriver, printer.PrinterDriverId, printer.PrinterPort, report, MobilePrintingModule.None)
        {
        }

        public XCPrinter(int terminalId, int printerId, string printerDriver, int printerDriverId, string printerPort, string report)
            : this(DbContexts.PrinterOrder, terminalId, printerId, printerDriver, printerDriverId, printerPort, report, MobilePrintingModule.None)
        {
        }

        public XCPrinter(DbUniversal currentDb, int terminalId, int printerId, string printerDriver, int printerDriverId, string printerPort, string report, MobilePrintingModule mobilePrintingModule = MobilePrintingModule.None)
        {
            _currentDb = currentDb;
            _printerOrderControl = new PrinterOrderProvider(currentDb);
            _printerTerminal = terminalId;
            _printerId = printerId;
            _printerDriver = printerDriver ?? string.Empty;
            _printerDriverId = printerDriverId;
            _printerPort = printerPort ?? string.Empty;
            _report = report;
            _printerOrder = new PrinterOrderBE { PrinterId = printerId, TerminalId = terminalId };

            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                    _dcEpsonTm = new DCPrinterEpsonTm(_printerOrder);
                    break;
                case "ESCPOS":
                    _dcEpsonTm = new DCBirch(_printerOrder);
                    break;
                case "ZEBRATLP":
                    _dcZebraTlp = new DCPrinterZebraTlp(_printerOrder);
                    break;
                default:
                    if (mobilePrintingModule != MobilePrintingModule.None)
                        _osPrinter = MobilePrinterFactory.Create(mobilePrintingModule, _printerOrder, _printerPort);
                    else if (_printerPort.Equals("ImageOSPrinter", StringComparison.InvariantCultureIgnoreCase))
                        _osPrinter = new ImageOSPrinter(_printerOrder, _printerPort);
                    else
                        _osPrinter = new OSPrinter(_printerOrder, _printerPort);
                    break;
            }
            Driver.PrinterPort = _printerPort;
        }

        private PrinterBase Driver
        {
            get { return (PrinterBase)_dcEpsonTm ?? (PrinterBase)_dcZebraTlp ?? _osPrinter; }
        }

        public string PrinterPort
        {
            get { return _printerPort; }
        }

        public string PrinterDriver
        {
            get { return _printerDriver; }
        }

        public int PrinterDriverId
        {
            get { return _printerDriverId; }
        }

        /// <summary>The printer's layout (the report of its configuration).</summary>
        public string PrinterMap
        {
            get { return _report; }
        }

        /// <summary>The layout variables of the job, besides those each print function fills.</summary>
        public List<PrinterVars> PrintingVars
        {
            get { return Driver.PrintingVars; }
        }

        /// <summary>
        /// The printer's jobs go straight to the device: it belongs to this terminal, or to none,
        /// and the spooler is off.
        /// </summary>
        public bool PrintToPrinter
        {
            get { return (IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !IniFile.PrintSpooler; }
        }

        /// <summary>
        /// False when the job should reach the device now and the device is not there; a job that
        /// goes to the print queue needs no device.
        /// </summary>
        public bool TestPrinter()
        {
            return !PrintToPrinter || Driver.IsValid();
        }

        /// <summary>A table for the next DBVAL block of the layout.</summary>
        public void AddDatatable(DataTable dataTable)
        {
            Driver.AddDataTable(dataTable);
        }

        /// <summary>Prints a text already laid out (a queued job) on the device.</summary>
        public void Print(string textToPrint)
        {
            Driver.PrinterOrder = _printerOrder;
            Driver.PrintToDb = false;
            Driver.PrintToPrinter = true;
            Driver.Print(textToPrint);
        }

        /// <summary>Prints the text queued for the job on the device.</summary>
        public void Print(PrinterOrderBE printerOrder)
        {
            _printerOrder = printerOrder;
            Print(new PrinterManagerProvider(_currentDb).GetQueueText(printerOrder.Id));
        }

        public void Dispose()
        {
            Driver.Dispose();
        }

        /// <summary>
        /// Prints a layout with the job's variables and tables, straight to the device or into the
        /// print queue; the job is then removed, or kept marked to print.
        /// </summary>
        private void PrintLayout(string report, List<PrinterVars> printingVars, IEnumerable<DataTable> dataTables, bool forcePrintSpoolerTrue = false)
        {
            bool printSpooler = IniFile.PrintSpooler || forcePrintSpoolerTrue;
            PrinterBase driver = Driver;
            bool printNow = (IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !printSpooler;
            driver.PrintToDb = !printNow;
            driver.PrintToPrinter = printNow;
            driver.PrintingVars.AddRange(printingVars);
            foreach (DataTable dataTable in dataTables)
            {
                driver.AddDataTable(dataTable);
            }
            driver.PrinterOrder = _printerOrder;
            driver.PrintFromFile(Constant.PathDocLayout + (string.IsNullOrEmpty(report) ? _report : report).ToLower());

            _printerOrder.ToPrint = !printNow;
            if (!GlobalVars.PrintQueueToFiles)
            {
                if (printNow)
                    _printerOrderControl.Delete(_printerOrder);
                else
                    _printerOrderControl.Update(_printerOrder);
            }
        }

        /// <summary>
        /// The decimal, date, whole number and text properties of an object as variables of the
        /// same names (decimals with two to eight places, dates as yyyy-MM-dd, null texts left out).
        /// </summary>
        private static List<PrinterVars> PropertyVars(object source)
        {
            var vars = new List<PrinterVars>();
            foreach (var prop in source.GetType().GetProperties())
            {
                object value = prop.GetIndexParameters().Length == 0 ? prop.GetValue(source, null) : null;
                if (value is decimal)
                    vars.Add(new PrinterVars(prop.Name, string.Format("{0:0.00######}", value)));
                else if (value is DateTime)
                    vars.Add(new PrinterVars(prop.Name, string.Format("{0:yyyy-MM-dd}", value)));
                else if (value is int || value is string)
                    vars.Add(new PrinterVars(prop.Name, value.ToString()));
            }
            return vars;
        }

        private static List<PrinterVars> EmployeeVars(int userId)
        {
            UserBE user = GlobalVars.GlobalListEmployee?.FirstOrDefault(o => o.Id == userId);
            return new List<PrinterVars>
            {
                new PrinterVars("EMPLOYEEID", userId.ToString()),
                new PrinterVars("EMPLOYEENAME", user?.Name ?? string.Empty),
                new PrinterVars("SESSIONDATE", Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")),
                new PrinterVars("OSDATE", DateTime.Now.ToString("yyyy-MM-dd")),
                new PrinterVars("OSTIME", DateTime.Now.ToString("HH:mm:ss"))
            };
        }

        /// <summary>
        /// The kitchen order of one production printer: its lines (one row a portion), who ordered
        /// them, whether they are cancellations (DELETED) or a reprint, and the delivery they go to.
        /// </summary>
        public void PrintFunctionENVIA(int currentTerminalId, DataTable dtDocumentsBodys, string report, SaleZoneAreaObjectBE card, Entity customer, int orderUserId, DeliveryPrintBE deliveryPrinter, bool forcePrintSpoolerTrue, bool isReprint)
        {
            InitializeNewPrinterOrder(orderUserId);

            List<PrinterVars> vars = EmployeeVars(orderUserId);
            bool deleted = dtDocumentsBodys.Columns.Contains("Deleted") && dtDocumentsBodys.Rows.Count > 0
                && dtDocumentsBodys.Rows.Cast<DataRow>().All(row => DbUtil.GetBoolean(row["Deleted"]));
            vars.Add(new PrinterVars("DELETED", deleted ? "1" : "0"));
            vars.Add(new PrinterVars("ISREPRINT", isReprint ? "1" : "0"));
            vars.AddRange(GetDeliveryPrintVars(deliveryPrinter));

            PrintLayout(report, vars, new[] { dtDocumentsBodys }, forcePrintSpoolerTrue);
        }

        /// <summary>The slip telling a production printer that its lines moved to another table.</summary>
        public void PrintFunctionTRANSFER(DataTable dtDocumentsBodys, string report, int orderUserId, bool forcePrintSpoolerTrue, int sourceBoard)
        {
            InitializeNewPrinterOrder(orderUserId);

            List<PrinterVars> vars = EmployeeVars(orderUserId);
            vars.Add(new PrinterVars("SOURCETABLENUMBER", sourceBoard.ToString()));
            vars.Add(new PrinterVars("TABLENUMBER", dtDocumentsBodys.Rows.Count > 0 && dtDocumentsBodys.Columns.Contains("SaleZoneAreaObjectId")
                ? dtDocumentsBodys.Rows[0]["SaleZoneAreaObjectId"].ToString() : string.Empty));

            PrintLayout(report, vars, new[] { dtDocumentsBodys }, forcePrintSpoolerTrue);
        }

        /// <summary>A report as a coupon: its rows, then its totals row(s).</summary>
        public void PrintFunctionREPORTS(int currentTerminalId, string XReport, DataTable tmpDataTabel, DataTable totalOfColumns, string reportName, string ActionDate, string report, bool forcePrintSpoolerTrue = false)
        {
            InitializeNewPrinterOrder();

            List<PrinterVars> vars = EmployeeVars(GlobalVars.GlobalEmployeeNumber);
            vars.Add(new PrinterVars("TYPE", XReport));
            vars.Add(new PrinterVars("TITLE", reportName));
            vars.Add(new PrinterVars("ACTIONDATE", ActionDate));

            PrintLayout(report, vars, new[] { tmpDataTabel, totalOfColumns ?? tmpDataTabel.Clone() }, forcePrintSpoolerTrue);
        }

        /// <summary>A customer's current account statement: the customer, its movements and totals.</summary>
        public void PrintFunctionEXTRATO(int terminal, DataTable movements, Entity customer, decimal totalCredit, decimal totalDebit, decimal balance, string report, bool forcePrintSpoolerTrue = false)
        {
            InitializeNewPrinterOrder();

            List<PrinterVars> vars = customer == null ? new List<PrinterVars>() : PropertyVars(customer);
            vars.AddRange(EmployeeVars(GlobalVars.GlobalEmployeeNumber));
            vars.Add(new PrinterVars("TOTALCREDIT", totalCredit.ToString("0.00")));
            vars.Add(new PrinterVars("TOTALDEBIT", totalDebit.ToString("0.00")));
            vars.Add(new PrinterVars("ENTITYBALANCE", balance.ToString("0.00")));

            PrintLayout(report, vars, new[] { movements }, forcePrintSpoolerTrue);
        }

        /// <summary>The receipt of a current account movement, every field of it a variable.</summary>
        public void PrintFunctionCheckingAccount(int terminal, CheckingAccountCustomersBE checkingAccountCustomer, string customerVat, string userName, string report, bool forcePrintSpoolerTrue = false)
        {
            InitializeNewPrinterOrder();

            List<PrinterVars> vars = PropertyVars(checkingAccountCustomer);
            vars.Add(new PrinterVars("ENTITYVAT", customerVat ?? string.Empty));
            vars.Add(new PrinterVars("USERNAME", userName ?? string.Empty));

            PrintLayout(report, vars, new DataTable[0], forcePrintSpoolerTrue);
        }

        /// <summary>
        /// The sales summary for accounting: documents, days, families, series and taxes, with the
        /// period and the totals (full, net, taxes, holding taxes, services, products).
        /// </summary>
        public void PrintFunctionCONTABILIDADE(int currentTerminalId, DataTable invoice, DataTable invoiceResume, DataTable invoiceResumeByFamily, DataTable dtInvoiceSerie, DataTable resume, string[] totals, string startDate, string endDate, string viewMode, string report, bool forcePrintSpoolerTrue = false)
        {
            InitializeNewPrinterOrder();

            List<PrinterVars> vars = EmployeeVars(GlobalVars.GlobalEmployeeNumber);
            vars.Add(new PrinterVars("STARTDATE", startDate));
            vars.Add(new PrinterVars("ENDDATE", endDate));
            vars.Add(new PrinterVars("VIEWMODE", viewMode));
            string[] totalNames = { "VARTOTALFULL", "VARTOTALNET", "VARTOTALTAXES", "VARTOTALHOLDINGTAXES", "TOTALSERVICES", "TOTALPRODUCTS" };
            for (int i = 0; i < totalNames.Length; i++)
            {
                vars.Add(new PrinterVars(totalNames[i], totals != null && i < totals.Length ? totals[i] : string.Empty));
            }

            PrintLayout(report, vars, new[] { invoice, invoiceResume, invoiceResumeByFamily, dtInvoiceSerie, resume }.Select(t => t ?? new DataTable()), forcePrintSpoolerTrue);
        }
    }
}
