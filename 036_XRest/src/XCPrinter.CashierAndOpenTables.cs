/*
 * Renders four kinds of cashier and table reports (open tables, a single cashier movement, a
 * cashier session close and an item list) through a layout file named by the caller. Each method
 * calls InitializeNewPrinterOrder, gathers named PrinterVars and DataTables, then picks one of
 * three driver objects by the configured driver name: _dcEpsonTm for EPSONTM or ESCPOS,
 * _dcZebraTlp for ZEBRATLP, and _osPrinter for anything else. One shared routing rule decides
 * whether a job goes straight to the printer or is stored in the database for a spooler.
 * Afterwards _printerOrder is either kept with ToPrint true through Update or removed through
 * Delete. All four methods share the driver objects, _printerOrder and _printerOrderControl held
 * by the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;

namespace XRest
{
    public partial class XCPrinter : IDisposable
	{
        /// <summary>
        /// Prints the open-tables report: the rows of dtMesas plus the caller's date text, the
        /// current session date and totalTables as TOTAL.
        /// </summary>
        public void PrintFunctionMABERTAS(int currentTerminalId, string date, DataTable dtMesas, string report, decimal totalTables, bool forcePrintSpoolerTrue = false)
        {
            // Runs before any driver is handed _printerOrder, since every branch below assigns
            // that order to its driver and then updates or deletes it.
            InitializeNewPrinterOrder();

            // These three values go to whichever driver is picked. TOTAL uses format 0.00, so
            // 1234.5 prints as 1234.50 with the current culture's decimal separator, and
            // SESSIONDATE is formatted as yyyy-MM-dd HH:mm.
            var printingVars = new List<PrinterVars>
            {
                new PrinterVars("DATAHORA", date),
                new PrinterVars("SESSIONDATE",
                    Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")),
                new PrinterVars("TOTAL", totalTables.ToString("0.00"))
            };

            // The force flag can only turn spooling on. When it is false, the INI setting stands.
            var printSpooler = IniFile.PrintSpooler;
            if (forcePrintSpoolerTrue) printSpooler = true;

            // Matching ignores case and surrounding spaces, so " escpos " selects the Epson path.
            // Any other name, including an empty one, falls to the OS printer.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                case "ESCPOS":
                    // Direct printing needs two things: this terminal must match the printer's
                    // terminal (or the printer terminal is 0), and spooling must be off. Every
                    // other case stores the job in the database. Without braces, the first else
                    // belongs to the inner if and the second to the outer one, which matches the
                    // braced form in the other methods. Example: IniFile.Terminal 3 with
                    // _printerTerminal 5 gives PrintToDb true whatever the spooler flag is.
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        if (!printSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    else
                    {
                        _dcEpsonTm.PrintToDb = true;
                        _dcEpsonTm.PrintToPrinter = false;
                    }

                    // Variables and the table are attached before PrintFromFile, which is the call
                    // that renders the layout.
                    _dcEpsonTm.PrintingVars.AddRange(printingVars);

                    _dcEpsonTm.AddDataTable(dtMesas);

                    _dcEpsonTm.PrinterOrder = _printerOrder;

                    // No separator or extension is added, so the path is exactly PathDocLayout
                    // followed by the lowercased report name.
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                    // The outcome is read back from the flag set above. A database job keeps the
                    // order with ToPrint true for the spooler, while a direct print deletes the
                    // order record. This report never checks PrintQueueToFiles.
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        _printerOrderControl.Delete(_printerOrder);
                    }
                    
                    break;
                // Same routing, attachments and follow-up as the Epson branch, applied to the
                // Zebra driver.
                case "ZEBRATLP":
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        if (!printSpooler)
                        {
                            _dcZebraTlp.PrintToDb = false;
                            _dcZebraTlp.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    else
                    {
                        _dcZebraTlp.PrintToDb = true;
                        _dcZebraTlp.PrintToPrinter = false;
                    }
                    
                    _dcZebraTlp.PrintingVars.AddRange(printingVars);
                    
                    _dcZebraTlp.AddDataTable(dtMesas);
                    
                    _dcZebraTlp.PrinterOrder = _printerOrder;
                    
                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
                // Any unrecognised driver name uses the OS printer with the same routing and
                // follow-up.
                default:
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                        if (!printSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    else
                    {
                        _osPrinter.PrintToDb = true;
                        _osPrinter.PrintToPrinter = false;
                    }
                    
                    _osPrinter.PrintingVars.AddRange(printingVars);
                    
                    _osPrinter.AddDataTable(dtMesas);
                    
                    _osPrinter.PrinterOrder = _printerOrder;
                    
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());
                    
                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
            }
        }

        /// <summary>
        /// Prints one cashier movement. The signed amount, user and cashier account names and
        /// online state go in as variables, plus a TYPE and TITLE chosen by MovementType.
        /// </summary>
        public void PrintFunctionCAIXA(BusinessAccountLedgerBE cashierMovement, string report, bool forcePrintSpoolerTrue = false)
		{
			// The user name stays an empty string when CreationUserId is not found in the cached
			// employee list.
			var user = (from x in GlobalVars.GlobalListEmployee where x.Id == cashierMovement.CreationUserId select x).FirstOrDefault();
			var usernName = "";

			if (user != null)
				usernName = user.Name;

			// Debit movements print negated and credit ones print as stored. For example, an
			// Amount of 50 with BalanceType debit gives VALOR -50.00. Only this local changes;
			// cashierMovement.Amount is not written.
			var cashierAmount = cashierMovement != null && cashierMovement.BalanceType == BalanceTypes.debit ? (-(cashierMovement.Amount)) : (cashierMovement.Amount);

			// Runs after the amount is computed but before any driver receives _printerOrder.
			InitializeNewPrinterOrder();

			// The cached account list is tried first. The account is loaded through
			// BusinessAccountProvider only when the cache has no match.
			var cashierAccount = (from x in GlobalVars.GlobalListBusinessAccount where x.Id == cashierMovement.BusinessAccountId select x).FirstOrDefault();

			if (cashierAccount == null)
			{
				var cashierAccountControl = new BusinessAccountProvider();
				cashierAccount = cashierAccountControl.Get(cashierMovement.BusinessAccountId);
			}

            // EMPREGADO and USERID carry the same CreationUserId. ISOFFLINE prints OFFLINE or
            // ONLINE from GlobalVars.IsOffline, and OBS is the movement's Comments.
            var printingVars = new List<PrinterVars>
            {
                new PrinterVars("SESSIONDATE", Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")),
                new PrinterVars("TERMINAL", cashierMovement.Terminal.ToString()),
                new PrinterVars("EMPREGADO", cashierMovement.CreationUserId.ToString()),
                new PrinterVars("VALOR", cashierAmount.ToString("0.00")),
                new PrinterVars("OBS", cashierMovement.Comments),
                new PrinterVars("USERID", cashierMovement.CreationUserId.ToString()),
                new PrinterVars("USERNAME", usernName),
                new PrinterVars("CASHIERNAME", cashierAccount.Name),
                GlobalVars.IsOffline ? new PrinterVars("ISOFFLINE", "OFFLINE") : new PrinterVars("ISOFFLINE", "ONLINE")
            };

            // Only these four movement types add TYPE and TITLE. Any other type leaves both
            // variables out of the list.
            if (cashierMovement.MovementType == CashierMovementType.Abertura)
			{
				// Here the title tests the raw Amount sign, not cashierAmount. So a debit stored
				// as Amount 50 takes the second text even though VALOR prints -50.00.
				printingVars.Add(new PrinterVars("TYPE", Language.Translate(10155)));
				printingVars.Add(new PrinterVars("TITLE", cashierMovement.Amount < 0 ?
					Language.Translate(46325) : Language.Translate(20045)));
			}
			else if (cashierMovement.MovementType == CashierMovementType.Declaracao)
			{
				// Declaracao, Reconferencia and Deposito each get a fixed TYPE and TITLE pair with
				// no dependence on the amount.
				printingVars.Add(new PrinterVars("TYPE", Language.Translate(10156)));
				printingVars.Add(new PrinterVars("TITLE", Language.Translate(20046)));
			}
			else if (cashierMovement.MovementType == CashierMovementType.Reconferencia)
			{
				printingVars.Add(new PrinterVars("TYPE", Language.Translate(10157)));
                printingVars.Add(new PrinterVars("TITLE", Language.Translate(20047)));
            }
			else if(cashierMovement.MovementType == CashierMovementType.Deposito)
			{
				printingVars.Add(new PrinterVars("TYPE", Language.Translate(10158)));
				printingVars.Add(new PrinterVars("TITLE", Language.Translate(20048)));
			}

			// Same forcing rule as the open-tables report: the flag can only switch spooling on.
			var printSpooler = IniFile.PrintSpooler;
			if (forcePrintSpoolerTrue) printSpooler = true;

            // Driver selection and routing follow the same rule as the open-tables report.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                case "ESCPOS":
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    }
                    else
                    {

                        _dcEpsonTm.PrintToDb = true;
                        _dcEpsonTm.PrintToPrinter = false;
                    }

                    _dcEpsonTm.PrintingVars.AddRange(printingVars);
                    _dcEpsonTm.PrinterOrder = _printerOrder;
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                    // In this branch the ToPrint true path falls through to the shared check
                    // below, while the printed path breaks inside the else. Both paths skip the
                    // database call when PrintQueueToFiles is set.
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Delete(_printerOrder);
                        break;
                    }
                    // With PrintQueueToFiles set, no Update is issued, although ToPrint has
                    // already been set to true on _printerOrder.
                    if (GlobalVars.PrintQueueToFiles)
                        break;

                    _printerOrderControl.Update(_printerOrder);
                    break;
                case "ZEBRATLP":
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _dcZebraTlp.PrintToDb = false;
                            _dcZebraTlp.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    }
                    else
                    {
                        _dcZebraTlp.PrintToDb = true;
                        _dcZebraTlp.PrintToPrinter = false;
                    }

                    _dcZebraTlp.PrintingVars.AddRange(printingVars);
                    _dcZebraTlp.PrinterOrder = _printerOrder;
                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                    // Same outcome as the Epson branch, written as nested ifs. PrintQueueToFiles
                    // skips both Update and Delete.
                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles)
                            break;
                        
                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
                default:
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    }
                    else
                    {
                        _osPrinter.PrintToDb = true;
                        _osPrinter.PrintToPrinter = false;
                    }

                    _osPrinter.PrintingVars.AddRange(printingVars);
                    _osPrinter.PrinterOrder = _printerOrder;
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());

                    // Unlike the Epson and Zebra branches of this method, the OS printer branch
                    // updates or deletes the order without checking PrintQueueToFiles.
                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
            }
		}

        /// <summary>
        /// Prints the cashier session close. It includes the movement total, the declared amount,
        /// their difference and the session's detailed, grouped and conference data. title is
        /// passed straight through as TITLE instead of being chosen by movement type.
        /// </summary>
        public void PrintFunctionCAIXAFECHO(BusinessAccountLedgerBE cashierMovement, decimal declarationValue, string report, string openingDateTime, bool forcePrintSpoolerTrue, CashierAccountSession session, string title)
		{
            // Same employee lookup as the single-movement report; an unknown user prints an empty
            // USERNAME.
            var user = (from x in GlobalVars.GlobalListEmployee where x.Id == cashierMovement.CreationUserId select x).FirstOrDefault();
            var usernName = "";

            if (user != null)
                usernName = user.Name;

            // The sign rule is the reverse of the single-movement report: here credit amounts are
            // negated. The result is written to cashierMovement.Amount itself, not to a local, so
            // TOTAL and DES both use the flipped value.
            if (cashierMovement.BalanceType == BalanceTypes.credit)
				cashierMovement.Amount *= (-1);
            
            // session must not be null. Its Id keys all three data queries and is printed as
            // NSESSION.
            var sessionId = session.Id;

			// As in the single-movement report, the database is read only when the cached account
			// list has no entry for BusinessAccountId.
			var cashierAccount = (from x in GlobalVars.GlobalListBusinessAccount where x.Id == cashierMovement.BusinessAccountId select x).FirstOrDefault();

			if (cashierAccount == null)
			{
				var cashierAccountControl = new BusinessAccountProvider();
				cashierAccount = cashierAccountControl.Get(cashierMovement.BusinessAccountId);
			}

			// The order is initialised after the account lookup but before the data queries and
			// before any driver gets it.
			InitializeNewPrinterOrder();

			// The provider is built on _currentDb, and the three queries below all read the same
			// sessionId.
			var reportControl = new CashierAccountSessionProvider(_currentDb);

			var dsSummary = reportControl.GetDetailedCashierMovements(sessionId);

			var dtGrouped = reportControl.GetGroupedCashierMovements(sessionId);

			var dtConference = reportControl.GetCashierConferenceValues(sessionId);

			// DES is declarationValue minus the sign-adjusted Amount. For a declared 180 against a
			// credit of 200 (Amount now -200), TOTAL is -200.00 and DES is 380.00. Against a debit
			// of 200, the same declaration gives TOTAL 200.00 and DES -20.00. The currency fields
			// come from GlobalVars.GlobalActualCurrency.
			var printingVars = new List<PrinterVars>
            {
                new PrinterVars("SESSIONDATE", Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")),
                new PrinterVars("NSESSION", sessionId.ToString()),
                new PrinterVars("TERMINAL", cashierMovement.Terminal.ToString()),
                new PrinterVars("EMPREGADO", cashierMovement.CreationUserId.ToString()),
                new PrinterVars("TOTAL", cashierMovement.Amount.ToString("0.00")),
                new PrinterVars("DELIV", declarationValue.ToString("0.00")),
                new PrinterVars("DES", (declarationValue - cashierMovement.Amount).ToString("0.00")),
                new PrinterVars("OPENDATE", openingDateTime),
                new PrinterVars("CURRENCYKEYID", GlobalVars.GlobalActualCurrency.KeyId),
                new PrinterVars("CURRENCYDESCRIPTION", GlobalVars.GlobalActualCurrency.Description),
                new PrinterVars("USERID", cashierMovement.CreationUserId.ToString()),
                new PrinterVars("USERNAME", usernName),
                new PrinterVars("CASHIERNAME", cashierAccount.Name),
                new PrinterVars("ISOFFLINE", GlobalVars.IsOffline ? "OFFLINE" : "ONLINE"),
                new PrinterVars("TITLE", title)
            };

            // The forcing flag has no default in this method, so callers always state it.
            var printSpooler = IniFile.PrintSpooler;
			if (forcePrintSpoolerTrue) printSpooler = true;

            // Same three-way driver choice and terminal routing as the other reports.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                case "ESCPOS":
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    }
                    else
                    {

                        _dcEpsonTm.PrintToDb = true;
                        _dcEpsonTm.PrintToPrinter = false;
                    }

                    _dcEpsonTm.PrintingVars.AddRange(printingVars);

                    // Tables are added as summary, conference, then grouped, which differs from
                    // the order they are fetched above. The Zebra and OS branches use the same
                    // order.
                    _dcEpsonTm.AddDataTable(dsSummary);
                    _dcEpsonTm.AddDataTable(dtConference);
                    _dcEpsonTm.AddDataTable(dtGrouped);

                    _dcEpsonTm.PrinterOrder = _printerOrder;

                    // The report name is lowercased and appended to PathDocLayout with nothing
                    // added.
                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());

                    // In all three branches of this method, PrintQueueToFiles skips both Update
                    // and Delete, leaving only the ToPrint flag set on _printerOrder.
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
                case "ZEBRATLP":
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _dcZebraTlp.PrintToDb = false;
                            _dcZebraTlp.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    }
                    else
                    {
                        _dcZebraTlp.PrintToDb = true;
                        _dcZebraTlp.PrintToPrinter = false;
                    }

                    _dcZebraTlp.PrintingVars.AddRange(printingVars);

                    // Keep the same table order as the Epson branch: summary, conference, grouped.
                    _dcZebraTlp.AddDataTable(dsSummary);
                    _dcZebraTlp.AddDataTable(dtConference);
                    _dcZebraTlp.AddDataTable(dtGrouped);

                    _dcZebraTlp.PrinterOrder = _printerOrder;

                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower());

                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
                default:
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    }
                    else
                    {
                        _osPrinter.PrintToDb = true;
                        _osPrinter.PrintToPrinter = false;
                    }

                    _osPrinter.PrintingVars.AddRange(printingVars);

                    // Same three tables in the same order as the other two branches.
                    _osPrinter.AddDataTable(dsSummary);
                    _osPrinter.AddDataTable(dtConference);
                    _osPrinter.AddDataTable(dtGrouped);

                    _osPrinter.PrinterOrder = _printerOrder;

                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower());

                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
            }
        }

		/// <summary>
		/// Prints a list of items from dtItems. This method adds no PrinterVars, only the one
		/// table.
		/// </summary>
		public void PrintFunctionITEMS(int currentTerminalId, DataTable dtItems, string report, bool forcePrintSpoolerTrue = false)
		{
			// Called first, so _printerOrder is set up before routing and before the driver
			// receives it.
			InitializeNewPrinterOrder();
			
			var printSpooler = IniFile.PrintSpooler;
			if (forcePrintSpoolerTrue) printSpooler = true;

            // Same driver choice and routing as the other reports, with the optional force flag
            // defaulting to false.
            switch (_printerDriver.Trim().ToUpper())
            {
                case "EPSONTM":
                case "ESCPOS":
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _dcEpsonTm.PrintToDb = false;
                            _dcEpsonTm.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcEpsonTm.PrintToDb = true;
                            _dcEpsonTm.PrintToPrinter = false;
                        }
                    }
                    else
                    {
                        _dcEpsonTm.PrintToDb = true;
                        _dcEpsonTm.PrintToPrinter = false;
                    }

                    // The item table is the only data attached before rendering.
                    _dcEpsonTm.AddDataTable(dtItems);

                    _dcEpsonTm.PrinterOrder = _printerOrder;

                    _dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower());

                    // As in the close report, PrintQueueToFiles skips the database Update or
                    // Delete in all three branches.
                    if (!_dcEpsonTm.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Update(_printerOrder);

                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Delete(_printerOrder);
                    }

                    break;
                case "ZEBRATLP":
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _dcZebraTlp.PrintToDb = false;
                            _dcZebraTlp.PrintToPrinter = true;
                        }
                        else
                        {
                            _dcZebraTlp.PrintToDb = true;
                            _dcZebraTlp.PrintToPrinter = false;
                        }
                    }
                    else
                        
                    {
                        _dcZebraTlp.PrintToDb = true;
                        _dcZebraTlp.PrintToPrinter = false;
                    }

                    // The Zebra branch attaches the same single table and builds the same layout
                    // path as the Epson branch.
                    _dcZebraTlp.AddDataTable(dtItems);

                    _dcZebraTlp.PrinterOrder = _printerOrder;

                    _dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower());


                    if (!_dcZebraTlp.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles)
                            break;

                        _printerOrderControl.Delete(_printerOrder);
                    }
                    
                    break;
                default:
                    if (IniFile.Terminal == _printerTerminal || _printerTerminal == 0)
                    {
                        if (!printSpooler)
                        {
                            _osPrinter.PrintToDb = false;
                            _osPrinter.PrintToPrinter = true;
                        }
                        else
                        {
                            _osPrinter.PrintToDb = true;
                            _osPrinter.PrintToPrinter = false;
                        }
                    }
                    else
                    {
                        _osPrinter.PrintToDb = true;
                        _osPrinter.PrintToPrinter = false;
                    }

                    // The OS printer branch ends the same way: ToPrint true with Update for a
                    // stored job, ToPrint false with Delete for a direct print.
                    _osPrinter.AddDataTable(dtItems);
                    _osPrinter.PrinterOrder = _printerOrder;
                    _osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower());


                    if (!_osPrinter.PrintToPrinter)
                    {
                        _printerOrder.ToPrint = true;
                        if (GlobalVars.PrintQueueToFiles) break;

                        _printerOrderControl.Update(_printerOrder);
                    }
                    else
                    {
                        _printerOrder.ToPrint = false;
                        if (GlobalVars.PrintQueueToFiles) break;

                        _printerOrderControl.Delete(_printerOrder);
                    }
                    break;
            }
        }
	}
}
