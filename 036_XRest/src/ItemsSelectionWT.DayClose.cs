/*
 * Runs a day or shift close for this terminal. It reads the current config and, when documents
 * exist for the session date and shift, builds an ordered list of report tables and sum rows from
 * FDiaBO and DayCloseManager. It then performs the closing steps, optionally emails a summary, and
 * queues FDIA_PRINT onto the GTK main loop. A day-movement close also clears logins, commands,
 * tables, kitchen messages and the cloak room. The finally block re-reads the config and may call
 * FDIA again when the new session date falls on a weekday flagged as closed. It then refreshes the
 * global config and session date and queues an update of the working-date label.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using XRest.Util;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using RalnoRa.PosDevices;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
	{
        /// <summary>
        /// tipoDeFecho chooses the close kind and drives every branch below. showFdiaMessage
        /// requires a logged-in employee and enables the exit question after a day close.
        /// printEmptyDoc matters only on the path with no documents. The method calls itself from
        /// its own finally block, so each nested call repeats the whole sequence, including its own
        /// finally.
        /// </summary>
        public void FDIA(DbUniversal dbContext, RalnoRa.Utils.TipoFecho tipoDeFecho, bool showFdiaMessage, bool printEmptyDoc)
        {
            // Diagnostic logging is switched on just by the presence of the FDIA_DEBUG config key;
            // its value is not read.
            if (new ConfigProvider(dbContext).ConfigExists("FDIA_DEBUG"))
                Log.Write(string.Format("FDIA Function: {0} {1}", tipoDeFecho, GlobalVars.GlobalEmployeeNumber));

            RalnoRa.Entities.XConfigBE xconf;
            XConfigMemoryHelper configHelper = new XConfigMemoryHelper(dbContext);
            SaleZoneAreaObjectBO saleZoneAreaObjectBo = new SaleZoneAreaObjectBO(dbContext);
            // Every table starts as an empty DataTable, so the email data and the print call never
            // receive null for the tables declared here, even when a query is skipped.
            DataTable dtResumPayments = new DataTable(), dtTotalByTerminals = new DataTable(), dtTotalByEmployees = new DataTable();
            DataTable dtInvoicesTaxResume = new DataTable(), dtTotalByItemGroup = new DataTable(), dtTotalByProduct = new DataTable();
            DataTable dtTotalByZones = new DataTable(), dtTotalCanceledDocuments = new DataTable(), dtCheckingAccountDebit = new DataTable();
            DataTable dtCheckingAccountCredit = new DataTable(), dtTotalOffers = new DataTable(), dtTotalDocumentsBySerie = new DataTable();
            DataTable dtDailyDocumentsSeries = new DataTable();
            DataTable CxMovementsDiferences = new DataTable(), dtPLUMenu = new DataTable(), dailyCxOutingMovementsTable = new DataTable();
            // The order of the Add calls below fixes each table's index in this list, which is
            // handed to FDIA_PRINT as a whole. Inserting, removing or moving an Add shifts every
            // later position. On the path with no documents the list stays empty.
            List<DataTable> DataTableList = new List<DataTable>();

            FDiaBO fDiaBo = new FDiaBO(dbContext);
            DayCloseManager dayCloseManager = new DayCloseManager(dbContext);
            // Stays null if reading the config throws. That also turns off the weekday auto-close
            // check in the finally block.
            DateTime? sessionDateBefore = null;

            try
            {
                //Gets the Config
                xconf = configHelper.Get(IniFile.ConfigID);
                // Captured before any closing step so the finally block can tell whether the close
                // moved the session date.
                sessionDateBefore = xconf.SessionDate;

                #region close session
                // A return inside try still runs the finally block, so an auto-closed day movement
                // still gets the weekday check and the config and label refresh. Shift closes
                // never take this shortcut.
                if (xconf.AutoCloseSession && tipoDeFecho != TipoFecho.Shift)
                {
                    CDIA(dbContext, TipoFecho.Bill, 0);
                    return;
                }
                #endregion

                #region validation
                // The exception is caught below, shown in a message box on the UI thread and
                // logged, and the finally block still runs.
                if (showFdiaMessage && mainWindow.GetCurrentEmployeeNumber() == 0)
                    throw new Exception(Language.Translate(2004));
                #endregion

                #region get general report
                // The session date is passed as both start and end, so every query below covers
                // one session day plus the current shift number. The later calls repeat this same
                // argument pattern.
                DataRow result = fDiaBo.GetFirstAndLastDocument(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);

                int totalDocuments = 0;
                // A null column or an unparsable value leaves totalDocuments at 0, which sends the
                // close down the path with no documents.
                if (!result.IsNull("TotalDocuments"))
                    int.TryParse(result["TotalDocuments"].ToString(), out totalDocuments);

                #region print total sales report
                // With at least one document, the full report is gathered, the closing steps run
                // and the print is queued.
                if (totalDocuments > 0)
                {
                    string firstStr = string.Empty, lastStr = string.Empty;
                    string firstHour = string.Empty, lastHour = string.Empty;

                    // Missing first or last number and hour values stay empty strings and are
                    // passed to FDIA_PRINT that way.
                    if (!result.IsNull("FirstNumber"))
                        firstStr = result["FirstNumber"].ToString();
                    if (!result.IsNull("LastNumber"))
                        lastStr = result["LastNumber"].ToString();
                    if (!result.IsNull("FirstHour"))
                        firstHour = result["FirstHour"].ToString();
                    if (!result.IsNull("LastHour"))
                        lastHour = result["LastHour"].ToString();

                    decimal unique, BirthMeal, Pepsi, Slot;
                    // The out parameters arrive in the order unique, BirthMeal, Slot, Pepsi, but
                    // the sum below does not depend on order. For example, 10 + 2 + 3 + 0 gives
                    // totalCachier 15.
                    fDiaBo.GetTotalSalesNoCC(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift, out unique, out BirthMeal, out Slot, out Pepsi);
                    decimal totalCachier = unique + BirthMeal + Pepsi + Slot;
                    decimal totalWithoutServices, totalSales, totalServices;
                    decimal totalDeliveryTaxes, totalDeliverySales;
                    totalWithoutServices = totalSales = 0;
                    int totalPersons = 0;

                    totalServices = 0;
                    totalDeliveryTaxes = totalDeliverySales = 0;
                    dayCloseManager.GetDailyTotals(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift, out totalSales, out totalServices, out totalWithoutServices, out totalDeliverySales, out totalDeliveryTaxes);

                    decimal totalSalesCashierDocuments = dayCloseManager.TotalSalesCashierDocuments;


                    fDiaBo.GetDailyTotalPersons(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift, out totalPersons);

                    dtResumPayments = dayCloseManager.GetPaymentResume(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtResumPayments);
                    dtTotalByTerminals = dayCloseManager.GetDailyTotalByTerminals(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtTotalByTerminals);
                    dtTotalByEmployees = dayCloseManager.GetDailyEmployeeTotal(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtTotalByEmployees);
                    dtInvoicesTaxResume = dayCloseManager.GetDailyInvoiceTaxResume(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtInvoicesTaxResume);
                    dtTotalByItemGroup = dayCloseManager.GetDailyTotalByItemGroup(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtTotalByItemGroup);

                    // One PLU query feeds two tables through the same DataView. The first filter
                    // keeps rows with ItemSortLevel 1 and ItemType other than 4, sorted by
                    // Description then PLU. ToTable copies the rows, so changing the filter
                    // afterwards does not alter dtTotalByProduct.
                    DataTable dtAllPLU = dayCloseManager.GetDailyTotalPLU(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataView dv = dtAllPLU.DefaultView;
                    dv.RowFilter = "ItemSortLevel = 1 and ItemType <> 4";
                    dv.Sort = "Description, PLU";
                    dtTotalByProduct = dv.ToTable();

                    // The second view keeps every row whose ItemSortLevel is not 1, sorted by
                    // ItemType descending then PLU. Rows with ItemSortLevel 1 and ItemType 4 end
                    // up in neither table.
                    dv.RowFilter = "ItemSortLevel <> 1";
                    dv.Sort = "ItemType desc, PLU";
                    dtPLUMenu = dv.ToTable();

                    // dtTotalByProduct goes into the list here, while dtPLUMenu is added much
                    // later, after the open-total table.
                    DataTableList.Add(dtTotalByProduct);
                    dtTotalByZones = dayCloseManager.GetDailyTotalByZones(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtTotalByZones);
                    dtTotalCanceledDocuments = dayCloseManager.GetDailyCanceledDocuments(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtTotalCanceledDocuments);

                    decimal TotalDebit = 0;
                    // TotalDebit and TotalCredit come back as out values and are passed separately
                    // to FDIA_PRINT.
                    dtCheckingAccountDebit = dayCloseManager.GetDailyCheckingAccountDebit(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift, out TotalDebit);
                    DataTableList.Add(dtCheckingAccountDebit);
                    decimal TotalCredit = 0;
                    dtCheckingAccountCredit = dayCloseManager.GetDailyCheckingAccountCredit(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift, out TotalCredit);
                    DataTableList.Add(dtCheckingAccountCredit);
                    dtTotalOffers = dayCloseManager.GetDailyTotalOffers(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtTotalOffers);
                    dtTotalDocumentsBySerie = dayCloseManager.GetDailyTotalDocumentsBySeries(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtTotalDocumentsBySerie);
                    dtDailyDocumentsSeries = dayCloseManager.GetDailyDocumentsSeries(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dtDailyDocumentsSeries);
                    DataTable dailyCxMoneyMovementsTable = dayCloseManager.GetDailyCxMoneyMovements(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dailyCxMoneyMovementsTable);
                    DataTable dailyCxMovementsTable = dayCloseManager.GetDailyCxMovements(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dailyCxMovementsTable);
                    DataTable dailyCanceledProdutsTable = dayCloseManager.GetDailyCanceledProduts(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dailyCanceledProdutsTable);
                    DataTable avaragePeopleTable = dayCloseManager.GetDailyAveragePeople(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(avaragePeopleTable);
                    DataTable dailyDocumentsDiscountTable = dayCloseManager.GetDailyDiscountByUser(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dailyDocumentsDiscountTable);
                    CxMovementsDiferences = dayCloseManager.GetDailyCxMovementsDiferences(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(CxMovementsDiferences);
                    // The scalar totals become a table so they can travel inside the same list as
                    // the detail tables.
                    DataTableList.Add(FDiaBO.CreateSumsTable(totalCachier, totalWithoutServices, totalSales, totalServices, totalDeliveryTaxes, totalDeliverySales, totalSalesCashierDocuments));
                    // Each sum table follows the order of the detail tables above. dtTotalByZones,
                    // dtDailyDocumentsSeries and avaragePeopleTable get no sum table in this list.
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtResumPayments));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalByTerminals));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalByEmployees));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalByItemGroup));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalByProduct));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalCanceledDocuments));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtCheckingAccountDebit));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtCheckingAccountCredit));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalOffers));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalDocumentsBySerie));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dailyCxMoneyMovementsTable));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dailyCxMovementsTable));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dailyCanceledProdutsTable));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dailyDocumentsDiscountTable));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(CxMovementsDiferences));
                    DataTable tableDailyCreationTotals = dayCloseManager.GetDailyCreationEmployeeTotals(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(tableDailyCreationTotals);
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(tableDailyCreationTotals));
                    dailyCxOutingMovementsTable = dayCloseManager.GetDailyCxOutingMovements(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dailyCxOutingMovementsTable);
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dailyCxOutingMovementsTable));

                    // dtTotalByProduct is split into ItemType 5 rows and all other rows, and each
                    // part is summed. CopyToDataTable throws on an empty sequence, so Clone
                    // supplies an empty table with the same columns instead. For example, rows of
                    // types 5, 1 and 5 give a first sum over two rows and a second over one.
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalByProduct.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).Count() > 0 ? dtTotalByProduct.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).CopyToDataTable() : dtTotalByProduct.Clone()));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtTotalByProduct.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).Count() > 0 ? dtTotalByProduct.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).CopyToDataTable() : dtTotalByProduct.Clone()));

                    // The grouped payment summary is derived from the already loaded
                    // dtResumPayments rather than from a new query.
                    DataTable tableDailyTotalByPaymentsDistinctCurrency = dayCloseManager.GetPaymentResumeGrouped(dtResumPayments);
                    DataTableList.Add(tableDailyTotalByPaymentsDistinctCurrency);
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(tableDailyTotalByPaymentsDistinctCurrency));
                    // The open tables and totalOpenAll are queried with 0 as the second argument.
                    // The later totalOpen for the print call passes xconf.Shift instead.
                    DataTable tableOpenTables = dayCloseManager.GetOpenTables(tipoDeFecho, 0);
                    DataTableList.Add(tableOpenTables);
                    decimal totalOpenAll = dayCloseManager.GetTotalOpen(tipoDeFecho, 0);
                    DataTable tableTotalOpen = new DataTable();
                    tableTotalOpen.Columns.Add(new DataColumn("TotalOpen", typeof(String)));
                    DataRow rowTotalOpen = tableTotalOpen.NewRow();
                    // Formatting with "0.00" uses the current culture, so 12.5 becomes "12.50" or
                    // "12,50" depending on the decimal separator.
                    rowTotalOpen["TotalOpen"] = totalOpenAll.ToString("0.00");
                    tableTotalOpen.Rows.Add(rowTotalOpen);
                    DataTableList.Add(tableTotalOpen);
                    DataTableList.Add(dtPLUMenu);
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtPLUMenu));
                    // The same ItemType 5 / other split as for products, applied to dtPLUMenu,
                    // with Clone covering the empty case.
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtPLUMenu.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).Count() > 0 ? dtPLUMenu.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).CopyToDataTable() : dtPLUMenu.Clone()));
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtPLUMenu.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).Count() > 0 ? dtPLUMenu.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).CopyToDataTable() : dtPLUMenu.Clone()));
                    // Drawer accesses are queried with the session date once and 0, unlike the
                    // date-range calls around it.
                    DataTable tableDrawerAccesses = dayCloseManager.GetDrawerAccesses(xconf.SessionDate, tipoDeFecho, 0);
                    DataTableList.Add(tableDrawerAccesses);
                    DataTable tableDailyCxMovementsGrouped = dayCloseManager.GetDailyCxMovementsGrouped(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(tableDailyCxMovementsGrouped);
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dtInvoicesTaxResume));
                    DataTable tableDailyPaymentResumeDistinctFlow = dayCloseManager.GetPaymentResumeDistinctFlow(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(tableDailyPaymentResumeDistinctFlow);
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(tableDailyPaymentResumeDistinctFlow));
                    DataTable dailyCashierProducts = dayCloseManager.GetDailyTotalCashierProductsByEmployee(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, xconf.Shift);
                    DataTableList.Add(dailyCashierProducts);
                    DataTableList.Add(fDiaBo.GetDataTableSumatory(dailyCashierProducts));

                    // Set only when an email send fails; the message is shown on the UI thread
                    // after printing.
                    bool showEmailSentError = false;

                    // The closing steps run only after every report table is loaded, so the report
                    // reflects the state before the resets.
                    if (tipoDeFecho == TipoFecho.DayMovement)
                    {
                        // Table state is saved only with unlimited tables on the PlatformOffLine
                        // program. Any exception from saving is discarded, so the day close
                        // continues either way.
                        if (IniFile.TerminalConfiguration.UnlimitedNumberTables && SolroMex.XDProgram == XDProg.PlatformOffLine)
                        {
                            try
                            {
                                saleZoneAreaObjectBo.SaveCurrentTableState();
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // A day-movement close calls FSESSAO and ResetShift, then deletes all menu
                        // auxiliary data.
                        FSESSAO(dbContext);
                        ResetShift(dbContext);
                        MenuAuxiliaryDataProvider provider = new MenuAuxiliaryDataProvider(dbContext);
                        provider.DeleteAll();
                    }

                    // Only a shift close calls FTURNO; other close kinds call neither FTURNO nor
                    // FSESSAO here.
                    if (tipoDeFecho == TipoFecho.Shift)
                        FTURNO(dbContext);

                    #region send email
                    if (xconf.CloseDaySendEmail)
                    {
                        // The email goes out only when CloseDaySendEmail is set and the close is a
                        // shift or day-movement close.
                        if ((tipoDeFecho == TipoFecho.Shift) || (tipoDeFecho == TipoFecho.DayMovement))
                        {
                            // The email reuses the same table instances gathered for the print
                            // list, plus the scalar totals and the close kind.
                            var resumeEmailData = new ResumeEmailData()
                            {
                                TerminalData = dtResumPayments,
                                TotalTerminalData = dtTotalByTerminals,
                                EmployeeData = dtTotalByEmployees,
                                FamiliasData = dtTotalByItemGroup,
                                DiscountsData = dailyDocumentsDiscountTable,
                                TaxasIvaData = dtInvoicesTaxResume,
                                TotalSales = totalSales,
                                TotalWithoutServices = totalWithoutServices,
                                TotalServices = totalServices,
                                CanceledDocsData = dtTotalCanceledDocuments,
                                CanceledProductsData = dailyCanceledProdutsTable,
                                AveragePeopleData = avaragePeopleTable,
                                MoneyMovementsData = dailyCxMoneyMovementsTable,
                                MovementsData = dailyCxMovementsTable,
                                MovementsDiferencesData = CxMovementsDiferences,
                                PLUData = dtTotalByProduct,
                                PLUMenuData = dtPLUMenu,
                                CheckingAccountDebitData = dtCheckingAccountDebit,
                                CheckingAccountCreditData = dtCheckingAccountCredit,
                                TypeClose = tipoDeFecho,
                                Date = xconf.SessionDate,
                                TotalCashierDocuments = totalSalesCashierDocuments
                            };

                            // Send returning false does not stop the close; it only sets the flag
                            // for the warning shown later.
                            if (!ResumeEmailGenerator.Send(resumeEmailData, xconf, dbContext))
                                showEmailSentError = true;
                        }
                    }
                    #endregion

                    // This query runs after the closing steps and uses the current shift. Its
                    // result goes to FDIA_PRINT, separately from totalOpenAll in the list.
                    decimal totalOpen = dayCloseManager.GetTotalOpen(tipoDeFecho, xconf.Shift);

                    // The delegate is queued onto the GTK main loop and captures these locals. It
                    // may run after the resets below and after the finally block have executed.
                    Gtk.Application.Invoke(delegate
                    {
                        // Any open dialog is destroyed before printing so it does not stay over
                        // the report.
                        if (dialog != null)
                            dialog.Destroy();

                        // The total display is updated only when CloseMessages is turned off in
                        // the terminal configuration.
                        if (!IniFile.TerminalConfiguration.CloseMessages)
                            SetTotalValue(totalSales);

                        // All gathered tables and totals go in one call; the final argument is
                        // always 0 here.
                        FDIA_PRINT(tipoDeFecho, DataTableList, xconf.SessionDate, totalDocuments, firstStr, lastStr, totalSales,
                                   firstHour, lastHour, totalCachier, TotalDebit, TotalCredit, totalServices, totalWithoutServices, xconf, totalPersons, totalOpen, totalDeliverySales, totalDeliveryTaxes, showFdiaMessage, xconf.Shift, 0);

                        // SectionScalesReset runs on the UI thread, after printing, and only for a
                        // day-movement close.
                        if (tipoDeFecho == TipoFecho.DayMovement)
                            SectionScalesReset(dbContext);

                        // The exit question appears only for an interactive day-movement close.
                        // Weekday auto-closes pass false, so they never ask, and a Yes answer
                        // calls SAIR.
                        if (showFdiaMessage)
                            if (tipoDeFecho == TipoFecho.DayMovement)
                                if (MessageDG.ShowQuestionYesNo(mainWindow, Language.Translate(2048), Language.Translate(2079)) == MessageDG.MessageResponse.Yes)
                                {
                                    SAIR();
                                }

                        // The email warning is shown after printing and after the exit question.
                        if (showEmailSentError)
                            MessageDG.ShowExclamation(null, Language.Translate(12225), Language.Translate(35902));
                    });
                }
                else
                {
                    // With no documents, every total passed to the print call is zero and
                    // DataTableList is still empty.
                    decimal totalTerminal;
                    totalTerminal = 0;
                    int totalPersons = 0;
                    if (tipoDeFecho == TipoFecho.DayMovement)
                    {
                        // The same closing calls as on the full path, but menu auxiliary data is
                        // not deleted and the table state is not saved here.
                        FSESSAO(dbContext);
                        ResetShift(dbContext);
                    }

                    if (tipoDeFecho == TipoFecho.Shift)
                        FTURNO(dbContext);

                    Gtk.Application.Invoke(delegate
                    {
                        if (dialog != null)
                            dialog.Destroy();

                        // Without printEmptyDoc nothing is printed. The recursive weekday closes
                        // pass false, so they print nothing on this path.
                        if (printEmptyDoc)
                            FDIA_PRINT(tipoDeFecho, DataTableList, xconf.SessionDate, 0, "", "", totalTerminal, "", "",
                                   0, 0, 0, 0, 0, xconf, totalPersons, 0, 0, 0, showFdiaMessage, xconf.Shift, 0);

                        if (tipoDeFecho == TipoFecho.DayMovement)
                            SectionScalesReset(dbContext);

                        if (showFdiaMessage)
                            if (tipoDeFecho == TipoFecho.DayMovement)
                                if (MessageDG.ShowQuestionYesNo(mainWindow, Language.Translate(2048), Language.Translate(2079)) == MessageDG.MessageResponse.Yes)
                                {
                                    SAIR();
                                }
                    });
                }
                #endregion
                #endregion

               
               

                // These resets run for both document paths. They are skipped when the auto-close
                // shortcut returns or when an earlier step throws.
                if (tipoDeFecho == TipoFecho.DayMovement)
                {
                    ResetLogins(dbContext);
                    ResetLogedCommands(dbContext);
                    // In the Brazil setting outside PlatformOffLine the tables are cleared with
                    // ClearAllTables; every other case uses DeleteAll instead.
                    if (GlobalVars.GlobalIsBrazil && SolroMex.XDProgram != XDProg.PlatformOffLine)
                    {
                        saleZoneAreaObjectBo.ClearAllTables();
                    }
                    else
                    {
                        saleZoneAreaObjectBo.DeleteAll();
                    }
                    Function.DeleteKitchenMessages(dbContext);
                    CloakRoomProvider cloakRoom = new CloakRoomProvider(dbContext);
                    cloakRoom.Clear();
                    // A Drawer is constructed for the global employee number only when
                    // CloseDayCashier is off; the instance is not kept.
                    if (!xconf.CloseDayCashier)
                    {
                        new Drawer(GlobalVars.GlobalEmployeeNumber);
                    }
                }
               
            }
            catch (Exception e)
            {
                // The error text is both displayed and logged inside the queued delegate, so
                // logging happens when the main loop runs it.
                Gtk.Application.Invoke(delegate
                {
                    if (dialog != null)
                        dialog.Destroy();

                    MessageDG.ShowExclamation(null, Constant.ApplicationName, e.Message);
                    Log.Write(e.Message);
                });

            }
            finally
            {
                #region special sort automatic close days

                // After a day close, the config is read again to pick up the new session date. If
                // the date moved and that weekday is flagged as closed, the day is closed silently with no empty
                // print, and the same check runs again. Consecutive flagged days are therefore
                // closed one after another.
                if (tipoDeFecho == TipoFecho.DayMovement)
                {
                    // The config is read again because the closing steps may have changed the
                    // session date since the read at the top.
                    var gr = configHelper.Get(IniFile.ConfigID);

                    // No check happens when the first config read failed or the date did not
                    // change. For example, if a Saturday close moves the date to Sunday and
                    // ClosedSundays is set, a silent close of Sunday starts. If that close moves
                    // the date to Monday and ClosedMondays is set, the chain continues.
                    if (sessionDateBefore != null && gr.SessionDate != sessionDateBefore)
                    switch (gr.SessionDate.DayOfWeek)
                    {
                        case System.DayOfWeek.Monday:
                            if (gr.ClosedMondays)
                                FDIA(dbContext, TipoFecho.DayMovement, false, false);
                            break;
                        case System.DayOfWeek.Thursday:
                            if (gr.ClosedThursdays)
                                FDIA(dbContext, TipoFecho.DayMovement, false, false);
                            break;
                        case System.DayOfWeek.Wednesday:
                            if (gr.ClosedWednesdays)
                                FDIA(dbContext, TipoFecho.DayMovement, false, false);
                            break;
                        case System.DayOfWeek.Tuesday:
                            if (gr.ClosedTuesdays)
                                FDIA(dbContext, TipoFecho.DayMovement, false, false);
                            break;
                        case System.DayOfWeek.Friday:
                            if (gr.ClosedFridays)
                                FDIA(dbContext, TipoFecho.DayMovement, false, false);
                            break;
                        case System.DayOfWeek.Saturday:
                            if (gr.ClosedSaturdays)
                                FDIA(dbContext, TipoFecho.DayMovement, false, false);
                            break;
                        case System.DayOfWeek.Sunday:
                            if (gr.ClosedSundays)
                                FDIA(dbContext, TipoFecho.DayMovement, false, false);
                            break;
                    }
                }
                #endregion

                //Refresh Config
                GlobalVars.GlobalXConfigBE = configHelper.Get(IniFile.ConfigID);

                //Refreshes the date
                GlobalVars.SessionDate = Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE);

                // This runs on every outcome, including errors and the auto-close return. In a
                // chain of weekday closes, each nested call refreshes the config and queues its
                // own label update, and the outermost call queues last.
                Gtk.Application.Invoke(delegate
                {

                    // The label shows the session date as two-digit day, two-digit month and
                    // four-digit year, separated by hyphens.
                    labelWorkingDate.Text = GlobalVars.SessionDate.ToString("dd-MM-yyyy");
                    // Markup is set to the same text, so it is parsed as Pango markup; the digits
                    // and hyphens from the date format contain no markup characters.
                    labelWorkingDate.Markup = labelWorkingDate.Text;
                });
            }
        }

        
	}
}
