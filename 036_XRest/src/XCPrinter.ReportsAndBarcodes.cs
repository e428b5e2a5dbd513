/*
 * Renders report and barcode layouts through one of three printer driver objects, either printing
 * at once or leaving a queued printer order. Each public method starts a new printer order and
 * collects any named variables its layout needs. It then picks a driver from the trimmed,
 * upper-cased _printerDriver name and decides between direct printing and spooling from the
 * terminal settings. The driver gets the variables, the data table and _printerOrder, and
 * PrintFromFile then loads the lower-cased layout name under Constant.PathDocLayout. Afterwards
 * ToPrint records whether the order still waits, and _printerOrderControl updates or deletes its
 * record unless GlobalVars.PrintQueueToFiles is set.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    // ReSharper disable once InconsistentNaming
    public partial class XCPrinter : IDisposable
    {
        #region [ PRINT AND VIEW REPORT ]

        /// <summary>
        /// Prints an analytic extract layout with movements as the data table. Each public property
        /// of entity whose type is exactly decimal, DateTime, int or string becomes a layout
        /// variable named after the property. Properties of any other type, including nullable
        /// decimal or nullable DateTime, produce no variable, since PropertyType must equal the
        /// plain type.
        /// </summary>
        public void PrintFunction_ANALYTIC_EXTRACT(Entity entity, System.Data.DataTable movements, string report, bool forcePrintSpoolerTrue = false)
        {
            // Runs before anything else, as in every method here, so the order handed to the
            // driver and later updated or deleted is the one started for this call.
            InitializeNewPrinterOrder();
            // GetType reads the runtime type, so properties declared on a class derived from
            // Entity are turned into variables as well.
            var properties = entity.GetType().GetProperties();
            var customVar = new List<PrinterVars>();

            foreach (var prop in properties)
            {
                // Decimals keep at least two and at most eight decimal places in the current
                // culture: 5 becomes "5.00", 1.5 becomes "1.50", and 0.123456789 is rounded to
                // "0.12345679". DateTime values lose their time part and become year, month and
                // day joined by hyphens. An int is boxed by GetValue, so its ToString call cannot
                // meet a null.
                if (prop.PropertyType.Equals(typeof(decimal)))
                    customVar.Add(new PrinterVars(prop.Name, string.Format("{0:0.00######}", prop.GetValue(entity, null))));
                else if (prop.PropertyType.Equals(typeof(DateTime)))
                    customVar.Add(new PrinterVars(prop.Name, string.Format("{0:yyyy-MM-dd}", prop.GetValue(entity, null))));
                else if (prop.PropertyType.Equals(typeof(int)))
                    customVar.Add(new PrinterVars(prop.Name, prop.GetValue(entity, null).ToString()));
                else if (prop.PropertyType.Equals(typeof(string)))
                {
                    // Strings are the only one of the four types whose value can be null here.
                    object value = prop.GetValue(entity, null);
                    // A null string adds no variable of that name at all, rather than an empty
                    // one.
                    if (value != null)
                        customVar.Add(new PrinterVars(prop.Name, value.ToString()));
                }
            }

            // The ini setting is the default. forcePrintSpoolerTrue can only switch spooling on,
            // never off, so passing false keeps whatever IniFile.PrintSpooler says.
            var forceSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue)
                forceSpooler = true;

            // Names are compared after Trim and ToUpper, so " escpos" and "EscPos" both reach the
            // ESCPOS case. Any name not listed here falls to the default case and _osPrinter.
            switch (_printerDriver.Trim().ToUpper())
            {
                // EPSONTM and ESCPOS both go through the same _dcEpsonTm object and run identical
                // steps.
                case "EPSONTM":
                    // Printing is direct only when IniFile.Terminal equals _printerTerminal or
                    // _printerTerminal is 0, and spooling is not forced. Example: terminal 2 with
                    // a printer set to terminal 3 spools, while terminal 2 with a printer set to 0
                    // prints directly unless forceSpooler is true.
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            // PrintToDb and PrintToPrinter are always set as opposites, so the
                            // check after PrintFromFile can read PrintToPrinter alone.
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    // Variables, table and order are all given to the driver before PrintFromFile,
                    // which is called last with the layout path.
                    _dcEpsonTm.PrintingVars.AddRange(customVar);
                    _dcEpsonTm.AddDataTable(movements);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    // The report name is lower-cased before it is joined to
                    // Constant.PathDocLayout, so "ANALYTIC" and "analytic" name the same layout. A
                    // null report throws here, before the queue record is touched.
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    // Reads the driver flag set in the terminal check above, not the local
                    // forceSpooler.
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        // With PrintQueueToFiles set, ToPrint still changes on the order object,
                        // but no record is written through _printerOrderControl.
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        // Deleting after a direct print leaves no order record behind for this
                        // report.
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Same steps on the same _dcEpsonTm object as EPSONTM, so any edit to one case
                // needs the same edit in the other.
                case "ESCPOS":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    _dcEpsonTm.PrintingVars.AddRange(customVar);
                    _dcEpsonTm.AddDataTable(movements);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // ZEBRATLP uses _dcZebraTlp but keeps the same terminal rule, variable step and
                // queue handling.
                case "ZEBRATLP":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                            {
                                _dcZebraTlp.PrintToDb = false;
                                _dcZebraTlp.PrintToPrinter = true;
                            }
                            else
                            {
                                _dcZebraTlp.PrintToDb = true;
                                _dcZebraTlp.PrintToPrinter = false;
                            }
                        _dcZebraTlp.PrintingVars.AddRange(customVar);
                        _dcZebraTlp.AddDataTable(movements);
                        _dcZebraTlp.PrinterOrder = _printerOrder;
                        _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                        if (!_dcZebraTlp.PrintToPrinter)
                        {
                            _printerOrder.ToPrint = true;
                            if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                        }
                        else
                        {
                            _printerOrder.ToPrint = false;
                            if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                        }
                    break;
                // Any other driver name uses _osPrinter, with the same terminal rule and queue
                // handling as the named drivers.
                default:
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    _osPrinter.PrintingVars.AddRange(customVar);
                    _osPrinter.AddDataTable(movements);
                    _osPrinter.PrinterOrder = _printerOrder;
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
            }
        }
        /// <summary>
        /// Prints a series-discount layout from datatable alone; no PrintingVars are added. The
        /// direct-or-spool choice comes from IniFile.Terminal and _printerTerminal, and
        /// currentTerminalId takes no part in it.
        /// </summary>
        public void PrintFunctionSERIESDISCOUNT(int currentTerminalId, System.Data.DataTable datatable, string report, bool forcePrintSpoolerTrue = false)
        {
            InitializeNewPrinterOrder();
            // As in the extract method, the flag can add spooling on top of the ini setting but
            // never remove it.
            var forceSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue)
                forceSpooler = true;

            // Same driver selection as above: EPSONTM and ESCPOS share _dcEpsonTm, ZEBRATLP uses
            // _dcZebraTlp, and everything else uses _osPrinter.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                    // Example: with IniFile.Terminal 4, _printerTerminal 4, IniFile.PrintSpooler
                    // false and forcePrintSpoolerTrue left false, the report prints at once.
                    // Passing true sends it to the queue instead.
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    // Only the table is handed over here. Unlike the extract, profit and
                    // service-tax methods, there is no PrintingVars step.
                    _dcEpsonTm.AddDataTable(datatable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    // The layout path is built the same way in every method:
                    // Constant.PathDocLayout followed by the lower-cased report name.
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    // ToPrint ends up true exactly when the order was spooled, i.e. when PrintToDb
                    // was set instead of PrintToPrinter.
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Mirrors the EPSONTM case line for line on _dcEpsonTm.
                case "ESCPOS":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    _dcEpsonTm.AddDataTable(datatable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Label driver case; apart from the object used, the steps match the other cases.
                case "ZEBRATLP":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcZebraTlp.PrintToDb = false;
                            _dcZebraTlp.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    _dcZebraTlp.AddDataTable(datatable);
                    _dcZebraTlp.PrinterOrder = _printerOrder;
                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Fallback for any unmatched driver name, using _osPrinter.
                default:
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    _osPrinter.AddDataTable(datatable);
                    _osPrinter.PrinterOrder = _printerOrder;
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
            }
        }
        /// <summary>
        /// Prints a profit layout from profitTable with one extra variable, VIEWMODE, holding
        /// ViewMode in lower case, so "Detail" reaches the layout as "detail".
        /// </summary>
        public void PrintFunctionPROFIT(int currentTerminalId, System.Data.DataTable profitTable, string ViewMode, string report, bool forcePrintSpoolerTrue = false)
        {
            InitializeNewPrinterOrder();
            var customVar = new List<PrinterVars>();
            // ToLower runs on ViewMode, so a null view mode throws here, after
            // InitializeNewPrinterOrder has already run and before any driver is touched.
            customVar.Add(new PrinterVars("VIEWMODE", ViewMode.ToLower()));
            // forceSpooler starts from the ini value and can only be raised to true by the caller.
            var forceSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue)
                forceSpooler = true;

            // The VIEWMODE variable is added in every driver case, so the layout sees it whichever
            // printer is used.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                    // Direct printing needs a matching or zero _printerTerminal and no forced
                    // spooling; every other combination spools.
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    // The single VIEWMODE entry is appended to the driver's PrintingVars before
                    // the table and the order.
                    _dcEpsonTm.PrintingVars.AddRange(customVar);
                    _dcEpsonTm.AddDataTable(profitTable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    // PrintFromFile is the step that uses the variables, table and order set just
                    // above.
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // ESCPOS shares the EPSONTM object and steps here too.
                case "ESCPOS":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    _dcEpsonTm.PrintingVars.AddRange(customVar);
                    _dcEpsonTm.AddDataTable(profitTable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Zebra case: the same VIEWMODE variable and table go to _dcZebraTlp.
                case "ZEBRATLP":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcZebraTlp.PrintToDb = false;
                            _dcZebraTlp.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    _dcZebraTlp.PrintingVars.AddRange(customVar);
                    _dcZebraTlp.AddDataTable(profitTable);
                    _dcZebraTlp.PrinterOrder = _printerOrder;
                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // _osPrinter handles any driver name not matched above.
                default:
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    _osPrinter.PrintingVars.AddRange(customVar);
                    _osPrinter.AddDataTable(profitTable);
                    _osPrinter.PrinterOrder = _printerOrder;
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
            }
        }

        /// <summary>
        /// Prints a service-tax layout from profitTable with three variables: ACTIONDATE passed
        /// through as given, and TOTALSERVICETAX and TOTAL written with two decimals.
        /// currentTerminalId does not affect the direct-or-spool choice.
        /// </summary>
        public void PrintFunctionSERVTAX(int currentTerminalId, System.Data.DataTable profitTable, decimal TotalTax, decimal  Total, string ActionDate, string report, bool forcePrintSpoolerTrue = false)
        {
            InitializeNewPrinterOrder();
            var customVar = new List<PrinterVars>();
            // ActionDate is not parsed or reformatted, so the layout shows exactly the text the
            // caller built.
            customVar.Add(new PrinterVars("ACTIONDATE", ActionDate));
            // "0.00" always shows two decimals in the current culture, rounding any longer
            // fraction: 7.5 gives "7.50" and 3 gives "3.00". TOTAL below is formatted the same
            // way.
            customVar.Add(new PrinterVars("TOTALSERVICETAX", TotalTax.ToString("0.00")));
            customVar.Add(new PrinterVars("TOTAL", Total.ToString("0.00")));
            var forceSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue)
                forceSpooler = true;

            // All three variables go to whichever driver the name selects.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                    // Same terminal rule as the other methods: a matching terminal or a zero
                    // _printerTerminal prints directly unless spooling is forced.
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    // The three totals and the date are appended before the table, so they are in
                    // place when PrintFromFile runs.
                    _dcEpsonTm.PrintingVars.AddRange(customVar);
                    _dcEpsonTm.AddDataTable(profitTable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    // A null report throws at ToLower here, after the variables have already been
                    // added to the driver.
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Identical to the EPSONTM case on the shared _dcEpsonTm object.
                case "ESCPOS":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    _dcEpsonTm.PrintingVars.AddRange(customVar);
                    _dcEpsonTm.AddDataTable(profitTable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Zebra case with the same three variables and queue handling.
                case "ZEBRATLP":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcZebraTlp.PrintToDb = false;
                            _dcZebraTlp.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    _dcZebraTlp.PrintingVars.AddRange(customVar);
                    _dcZebraTlp.AddDataTable(profitTable);
                    _dcZebraTlp.PrinterOrder = _printerOrder;
                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Default case for unmatched driver names, using _osPrinter.
                default:
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    _osPrinter.PrintingVars.AddRange(customVar);
                    _osPrinter.AddDataTable(profitTable);
                    _osPrinter.PrinterOrder = _printerOrder;
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
            }
        }
        /// <summary>
        /// Prints an item barcode layout from datatable. Like the series-discount method, it adds
        /// no variables, and currentTerminalId plays no part in choosing direct printing or
        /// spooling.
        /// </summary>
        public void PrintFunctionITEMSBARCODES(int currentTerminalId, System.Data.DataTable datatable, string report, bool forcePrintSpoolerTrue = false)
        {
            // Starts the order before the driver is prepared, as the other methods do.
            InitializeNewPrinterOrder();
            var forceSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue)
                forceSpooler = true;

            // Barcode output follows the same driver choice; EPSONTM and ESCPOS share _dcEpsonTm.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                    // A spooled barcode print depends on IniFile.PrintSpooler or
                    // forcePrintSpoolerTrue, or on _printerTerminal naming another non-zero
                    // terminal.
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    // The barcode rows reach the driver only through this table.
                    _dcEpsonTm.AddDataTable(datatable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    // The layout file is the lower-cased report name under Constant.PathDocLayout.
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    // A spooled order is saved as ToPrint and a printed one is deleted, unless
                    // the queue is kept in files.
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Same object and steps as the EPSONTM case above.
                case "ESCPOS":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    _dcEpsonTm.AddDataTable(datatable);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Barcode layouts sent to a ZEBRATLP driver go through _dcZebraTlp; every other
                // step matches the other cases.
                case "ZEBRATLP":
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                    {
                        _dcZebraTlp.PrintToDb = false;
                        _dcZebraTlp.PrintToPrinter = true;
                    }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    _dcZebraTlp.AddDataTable(datatable);
                    _dcZebraTlp.PrinterOrder = _printerOrder;
                    // The order was assigned to _dcZebraTlp on the line above, so the driver holds
                    // it before rendering starts.
                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
                // Any other driver name prints barcodes through _osPrinter.
                default:
                    if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !forceSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    _osPrinter.AddDataTable(datatable);
                    _osPrinter.PrinterOrder = _printerOrder;
                    // The result check that follows reads _osPrinter.PrintToPrinter, which was set
                    // in the terminal check at the top of this case.
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower());
                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (!GlobalVars.PrintQueueToFiles) _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
            }
        }
        #endregion
    }
}
