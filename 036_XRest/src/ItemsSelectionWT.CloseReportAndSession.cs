/*
 * Builds the close report for a shift, bar, employee, terminal or day, and moves the stored
 * session on to the next day. CDIA works out the filter value for the close type, reads the
 * session date from the stored configuration and checks that an employee is logged in. It then
 * gathers many report tables and totals from FDiaBO and DayCloseManager into one ordered list and
 * queues the printing and follow-up dialogs on the Gtk main loop. MainWindow.CDIA_FLAG is raised
 * once the configuration helper exists and is lowered again on the success, empty and exception
 * paths. FSESSAO advances the stored session date by one day and can reset the order counters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace XRest
{
    public partial class ItemsSelectionWT
    {
 /// <summary>
 /// Runs a close of the kind given by tipoDeFecho. A filterParameter of 0 means "use the default
 /// for this close type". All dialog and printing work is posted through Gtk.Application.Invoke,
 /// and any exception raised while the data is gathered is shown and logged, not rethrown.
 /// </summary>
 public void CDIA(RalnoRa.Data.DbUniversal dbContext, RalnoRa.Utils.TipoFecho tipoDeFecho, int filterParameter = 0)
 {
     RalnoRa.Data.XConfigMemoryHelper xconfigMemHelper = new RalnoRa.Data.XConfigMemoryHelper(dbContext);
     try
     {
         MainWindow.CDIA_FLAG = true;
         RalnoRa.Entities.XConfigBE xconf = xconfigMemHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

         // For a partial shift close, a positive caller value is kept and anything else becomes
         // the configured shift. A full shift close always uses the configured shift. For bar,
         // employee and terminal closes only 0 is replaced, so -3 passes through unchanged. For
         // Fecho_Dia and any other type, the value is left as given.
         switch (tipoDeFecho)
         {
             case RalnoRa.Utils.TipoFecho.Fecho_Parcial_Turno:
                 filterParameter = filterParameter > 0 ? filterParameter : xconf.Shift;
                 break;
             case RalnoRa.Utils.TipoFecho.Fecho_Turno:
                 filterParameter = xconf.Shift;
                 break;
             case RalnoRa.Utils.TipoFecho.Fecho_Parcial_Bar:
                 if (filterParameter == 0)
                 {
                     filterParameter = RalnoRa.Utils.IniFile.TerminalConfiguration.Bar;
                 }

                 break;
             case RalnoRa.Utils.TipoFecho.Facho_Parcial_Colaborador:
                 if (filterParameter == 0)
                 {
                     filterParameter = RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber;
                 }

                 break;
             case RalnoRa.Utils.TipoFecho.Fecho_Parcial_POS:
                 if (filterParameter == 0)
                 {
                     filterParameter = RalnoRa.Utils.IniFile.Terminal;
                 }

                 break;
         }

         // With no current employee, the flag is lowered and the throw jumps to the catch block,
         // which shows this translated message in a dialog.
         if (this.mainWindow.GetCurrentEmployeeNumber() == 0)
         {
             MainWindow.CDIA_FLAG = false;
             throw new Exception(RalnoRa.Utils.Localization.Language.Translate(2004));
         }

         // These tables start empty and are filled only in the branch that runs when documents
         // exist.
         DataTable dtSeries = new DataTable();
         DataTable dtDailyPayment = new DataTable();
         DataTable dtDailyTotalByTerminals = new DataTable();
         DataTable dtDailyEmployeesTotals = new DataTable();
         DataTable dtDailyInvoiceTaxResume = new DataTable();
         DataTable dtDailyTotalByItemGroup = new DataTable();
         DataTable dtDailyTotalPLU = new DataTable();
         DataTable dtCanceled = new DataTable();
         DataTable dtDailyCheckingAccountDebit = new DataTable();
         DataTable dtDailyCheckingAccountCredit = new DataTable();
         DataTable dtOffers = new DataTable();
         DataTable dtTotalDocumentsBySeries = new DataTable();

         RalnoRa.Business.FDiaBO fDiaBO = new RalnoRa.Business.FDiaBO(dbContext);
         RalnoRa.Business.DayCloseManager dayCloseManager = new RalnoRa.Business.DayCloseManager(dbContext);

         // The session date is passed as both start and end, so every date-ranged query below
         // covers only the current session day.
         DataRow drDocInfo = fDiaBO.GetFirstAndLastDocument(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
         int totalDocuments = 0;
         // A null or unparsable TotalDocuments leaves the count at 0, which takes the "nothing to
         // close" branch.
         if (!drDocInfo.IsNull("TotalDocuments")) int.TryParse(drDocInfo["TotalDocuments"].ToString(), out totalDocuments);
             
         if (totalDocuments > 0)
         {
             string firstStr = string.Empty;
             string lastStr = string.Empty;
             string firstHour = string.Empty;
             string lastHour = string.Empty;

             // A missing first or last number or hour is passed to the printer as an empty string.
             if (!drDocInfo.IsNull("FirstNumber"))
                 firstStr = drDocInfo["FirstNumber"].ToString();

             if (!drDocInfo.IsNull("LastNumber"))
                 lastStr = drDocInfo["LastNumber"].ToString();

             if (!drDocInfo.IsNull("FirstHour"))
                 firstHour = drDocInfo["FirstHour"].ToString();

             if (!drDocInfo.IsNull("LastHour"))
                 lastHour = drDocInfo["LastHour"].ToString();

             decimal totalSales;
             decimal totalServices;

             decimal totalSalesMoedaTroco;
             decimal totalDividas;
             decimal totalCartao;
             decimal totalMoedaVendas;

             fDiaBO.GetTotalSalesNoCC(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter, out totalSalesMoedaTroco, out totalDividas, out totalCartao, out totalMoedaVendas);
             // The cashier total is the plain sum of the four amounts GetTotalSalesNoCC returns.
             // For example, 10 + 0 + 25.50 + 4.50 gives 40.
             decimal totalCachier = totalSalesMoedaTroco + totalDividas + totalCartao + totalMoedaVendas;

             decimal totalWithoutServices = 0;
             totalSales = 0;
             int totalPersons = 0;
             totalServices = 0;

             decimal totalDeliveryTaxes = 0;
             decimal totalDeliverySales = 0;
             
             dayCloseManager.GetDailyTotals(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter, out totalSales, out totalServices, out totalWithoutServices, out totalDeliverySales, out totalDeliveryTaxes);
             // This value is read from the manager right after GetDailyTotals and is printed as
             // its own row of the sales table.
             decimal totalSalesCashierDocuments = dayCloseManager.TotalSalesCashierDocuments;
             fDiaBO.GetDailyTotalPersons(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter, out totalPersons);

             // The list is handed to FDIA_PRINT as is, so a table's position is the only way to
             // tell it apart. Inserting, removing or reordering an Add shifts every later entry.
             List<DataTable> DataTableList = new List<DataTable>();

             #region Cria os DataTables
             dtDailyPayment = dayCloseManager.GetPaymentResume(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyPayment);

             dtDailyTotalByTerminals = dayCloseManager.GetDailyTotalByTerminals(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyTotalByTerminals);

             dtDailyEmployeesTotals = dayCloseManager.GetDailyEmployeeTotal(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyEmployeesTotals);
             // Read right after GetDailyEmployeeTotal and passed as the last argument of
             // FDIA_PRINT.
             var totalEmployeeCloseSales = dayCloseManager.TotalEmployeeCloseSales;

             dtDailyInvoiceTaxResume = dayCloseManager.GetDailyInvoiceTaxResume(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyInvoiceTaxResume);

             dtDailyTotalByItemGroup = dayCloseManager.GetDailyTotalByItemGroup(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyTotalByItemGroup);

             dtDailyTotalPLU = dayCloseManager.GetDailyTotalPLU(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);

             //Ordena os produtos nao VD
             DataView dv = dtDailyTotalPLU.DefaultView;
             // This keeps rows with sort level 1 and an item type other than 4, ordered by
             // description then PLU. ToTable copies them into a new table, and the variable is
             // then rebound to that copy.
             dv.RowFilter = "ItemSortLevel = 1 and ItemType <> 4";
             dv.Sort = "Description, PLU";
             dtDailyTotalPLU = dv.ToTable();

             //Ordena os produtos VD
             dv.RowFilter = "ItemSortLevel <> 1";
             // dv still belongs to the original PLU table, so this filter sees all of its rows,
             // not the copy. A row with sort level 1 and item type 4 matches neither filter and
             // appears in neither table.
             dv.Sort = "ItemType desc, PLU";
             DataTable dtDailyTotalPluVD = dv.ToTable();

             // The list receives the filtered and sorted copy, not the raw query result.
             DataTableList.Add(dtDailyTotalPLU);

             DataTable dtDailyTotalByZones = dayCloseManager.GetDailyTotalByZones(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyTotalByZones);

             dtCanceled = dayCloseManager.GetDailyCanceledDocuments(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtCanceled);

             decimal TotalDebit = 0, TotalCredit = 0;
             dtDailyCheckingAccountDebit = dayCloseManager.GetDailyCheckingAccountDebit(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter, out TotalDebit);
             DataTableList.Add(dtDailyCheckingAccountDebit);

             dtDailyCheckingAccountCredit = dayCloseManager.GetDailyCheckingAccountCredit(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter, out TotalCredit);
             DataTableList.Add(dtDailyCheckingAccountCredit);

             dtOffers = dayCloseManager.GetDailyTotalOffers(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtOffers);

             dtTotalDocumentsBySeries = dayCloseManager.GetDailyTotalDocumentsBySeries(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtTotalDocumentsBySeries);

             dtSeries = dayCloseManager.GetDailyDocumentsSeries(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtSeries);

             DataTable dtCxMoneyMovements = dayCloseManager.GetDailyCxMoneyMovements(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtCxMoneyMovements);

             DataTable dtCxMovements = dayCloseManager.GetDailyCxMovements(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtCxMovements);

             DataTable dtDailyCanceledProduts = dayCloseManager.GetDailyCanceledProduts(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyCanceledProduts);

             DataTable dtDailyAveragePeople = dayCloseManager.GetDailyAveragePeople(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyAveragePeople);

             DataTable dtDailyDiscountUser = dayCloseManager.GetDailyDiscountByUser(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyDiscountUser);

             DataTable dtDailyCxMovDiferences = dayCloseManager.GetDailyCxMovementsDiferences(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyCxMovDiferences);
             
             DataTable dtSales = new DataTable();

             // Both columns are string typed, so the decimal totals put into Total are stored in
             // text form.
             DataColumn dtc = new DataColumn("Description", typeof(String));
             DataColumn dtc2 = new DataColumn("Total", typeof(String));

             dtSales.Columns.Add(dtc);
             dtSales.Columns.Add(dtc2);

             DataRow drSales = dtSales.NewRow();

             drSales["Description"] = RalnoRa.Utils.Localization.Language.Translate(14204);
             drSales["Total"] = totalWithoutServices;
             
             // The rows without services and for services alone are built in every case but added
             // only when ClientCountryCode is 55. The table therefore holds 7 rows there and 5
             // elsewhere.
             if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
                 dtSales.Rows.Add(drSales);

             DataRow drServices = dtSales.NewRow();

             drServices["Description"] = RalnoRa.Utils.Localization.Language.Translate(14205);
             drServices["Total"] = totalServices;

             if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
                 dtSales.Rows.Add(drServices);

             DataRow drDeliverySales = dtSales.NewRow();

             drDeliverySales["Description"] = RalnoRa.Utils.Localization.Language.Translate(20168);
             drDeliverySales["Total"] = totalDeliverySales;
             // The delivery rows, the sales total, the cashier total and the cashier documents
             // total are always added, in this order.
             dtSales.Rows.Add(drDeliverySales);

            DataRow drDeliveryTaxes = dtSales.NewRow();

             drDeliveryTaxes["Description"] = RalnoRa.Utils.Localization.Language.Translate(20169);
             drDeliveryTaxes["Total"] = totalDeliveryTaxes;
             dtSales.Rows.Add(drDeliveryTaxes);

             DataRow drSalesTotal = dtSales.NewRow();

             drSalesTotal["Description"] = RalnoRa.Utils.Localization.Language.Translate(14202);
             drSalesTotal["Total"] = totalSales;
             dtSales.Rows.Add(drSalesTotal);

             DataRow drCachier = dtSales.NewRow();

             drCachier["Description"] = RalnoRa.Utils.Localization.Language.Translate(14203);
             drCachier["Total"] = totalCachier;
             dtSales.Rows.Add(drCachier);

             DataRow drCachierDocumentsSum = dtSales.NewRow();
             drCachierDocumentsSum["Description"] = RalnoRa.Utils.Localization.Language.Translate(46980);
             drCachierDocumentsSum["Total"] = totalSalesCashierDocuments;
             dtSales.Rows.Add(drCachierDocumentsSum);

             DataTableList.Add(dtSales);
             // The sum tables follow dtSales in a fixed order. Each is built by
             // GetDataTableSumatory from a table fetched above.
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyPayment));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalByTerminals));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyEmployeesTotals));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalByItemGroup));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalPLU));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtCanceled));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyCheckingAccountDebit));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyCheckingAccountCredit));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtOffers));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtTotalDocumentsBySeries));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtCxMoneyMovements));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtCxMovements));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyCanceledProduts));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyDiscountUser));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyCxMovDiferences));

             // Each of these two tables is appended and directly followed by its own sum table.
             DataTable dtDailyCreationEmployeeTotals = dayCloseManager.GetDailyCreationEmployeeTotals(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDailyCreationEmployeeTotals);
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyCreationEmployeeTotals));

             DataTable dtCxOutingMovements = dayCloseManager.GetDailyCxOutingMovements(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtCxOutingMovements);
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtCxOutingMovements));

             // Splits the non-VD products into item type 5 and all other types. CopyToDataTable
             // cannot build a table from an empty sequence, so an empty side falls back to Clone,
             // which has the same columns and no rows. A null ItemType makes Convert.ToInt32
             // throw, which ends in the catch block.
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalPLU.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).Count() > 0
                 ? dtDailyTotalPLU.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).CopyToDataTable()
                 : dtDailyTotalPLU.Clone()));

             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalPLU.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).Count() > 0
                 ? dtDailyTotalPLU.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).CopyToDataTable()
                 : dtDailyTotalPLU.Clone()));

             // Built from the payment table fetched earlier rather than from a new query.
             DataTable dtPaymentResumeGrouped = dayCloseManager.GetPaymentResumeGrouped(dtDailyPayment);
             DataTableList.Add(dtPaymentResumeGrouped);
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtPaymentResumeGrouped));

             // Unlike most queries here, the open total and the open tables are fetched without a
             // session date, only with the close type and filter.
             var totalOpen = dayCloseManager.GetTotalOpen((RalnoRa.Utils.TipoFecho)tipoDeFecho, filterParameter);

             DataTable dtOpenTables = dayCloseManager.GetOpenTables(tipoDeFecho, filterParameter);
             DataTableList.Add(dtOpenTables);

             DataTable dtTotalOpen = new DataTable();
             dtTotalOpen.Columns.Add(new DataColumn("TotalOpen", typeof(String)));
             DataRow drTotalOpen = dtTotalOpen.NewRow();
             // Stored as text with two decimals in the current culture. For example, 12.5 becomes
             // "12.50" where the separator is a dot.
             drTotalOpen["TotalOpen"] = totalOpen.ToString("0.00");
             dtTotalOpen.Rows.Add(drTotalOpen);
                         
             DataTableList.Add(dtTotalOpen);

             // The VD products get the same treatment as the non-VD list: the table, its sums,
             // then sums for item type 5 and for the other types, with Clone standing in for an
             // empty side.
             DataTableList.Add(dtDailyTotalPluVD);
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalPluVD));
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalPluVD.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).Count() > 0
                 ? dtDailyTotalPluVD.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) == 5).CopyToDataTable()
                 : dtDailyTotalPluVD.Clone()));

             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyTotalPluVD.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).Count() > 0
                 ? dtDailyTotalPluVD.AsEnumerable().Where(x => Convert.ToInt32(x["ItemType"]) != 5).CopyToDataTable()
                 : dtDailyTotalPluVD.Clone()));             

             // Drawer accesses take a single session date instead of a start and end pair.
             var dtDrawerAccesses = dayCloseManager.GetDrawerAccesses(xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtDrawerAccesses);
             var dtCxMovementsGrouped = dayCloseManager.GetDailyCxMovementsGrouped(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtCxMovementsGrouped);
             
             // The sum for the invoice tax summary is appended here, far from the table itself,
             // which sits near the start of the list.
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtDailyInvoiceTaxResume));

             var dtRebalancedPayementResume = dayCloseManager.GetPaymentResumeDistinctFlow(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtRebalancedPayementResume);
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtRebalancedPayementResume));

             var dtRebalancedProductByEmployeeResume = dayCloseManager.GetDailyTotalCashierProductsByEmployee(xconf.SessionDate, xconf.SessionDate, tipoDeFecho, filterParameter);
             DataTableList.Add(dtRebalancedProductByEmployeeResume);
             DataTableList.Add(fDiaBO.GetDataTableSumatory(dtRebalancedProductByEmployeeResume));
             #endregion

             // The delegate is queued on the Gtk main loop and captures the locals above. CDIA
             // does not wait for it, so CDIA_FLAG can already be lowered when printing runs.
             Gtk.Application.Invoke(delegate
             {
                 DialogDestroy();

                 // The total is pushed to the display only when close messages are turned off in
                 // the terminal configuration.
                 if (!RalnoRa.Utils.IniFile.TerminalConfiguration.CloseMessages)
                 {
                     SetTotalValue(totalSales);
                 }

                 FDIA_PRINT(tipoDeFecho,
                         DataTableList,
                         xconf.SessionDate,
                         totalDocuments,
                         firstStr,
                         lastStr,
                         totalSales,
                         firstHour,
                         lastHour,
                         totalCachier,
                         TotalDebit,
                         TotalCredit,
                         totalServices,
                         totalWithoutServices,
                         xconf, totalPersons, totalOpen, totalDeliverySales, totalDeliveryTaxes, true, filterParameter, totalEmployeeCloseSales);

                 // Only a day close resets the section scales, and it does so after the report is
                 // printed.
                 if (tipoDeFecho == RalnoRa.Utils.TipoFecho.Fecho_Dia)
                 {
                     this.SectionScalesReset(dbContext);
                 }

                 // The yes/no question appears only for a day close, because && skips it for other
                 // types. Answering Yes calls SAIR.
                 if (tipoDeFecho == RalnoRa.Utils.TipoFecho.Fecho_Dia &&
                 MessageDG.ShowQuestionYesNo(
                     this.mainWindow,
                     RalnoRa.Utils.Localization.Language.Translate(2048),
                     RalnoRa.Utils.Localization.Language.Translate(2079)) == MessageDG.MessageResponse.Yes)
                 {
                     SAIR();
                 }
             });
         }
         else
         {
             // With no documents, nothing is gathered or printed. The progress dialog is closed
             // and an information message is shown.
             Gtk.Application.Invoke(delegate
             {
                 DialogDestroy();
                 MessageDG.ShowInfo(this.mainWindow, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(2043));
             });
         }

         // Lowered here on the normal path. The catch block and the line after it lower the flag
         // again, so every way out leaves it false.
         MainWindow.CDIA_FLAG = false;
     }
     catch (Exception ex)
     {
         MainWindow.CDIA_FLAG = false;
         // The dialog and the log entry both run on the Gtk main loop, with the exception message
         // as text and no parent window.
         Gtk.Application.Invoke(delegate
         {
             DialogDestroy();

             MessageDG.ShowExclamation(null, RalnoRa.Utils.Constant.ApplicationName, ex.Message);

             RalnoRa.Utils.Log.Write(ex.Message);
         });
     }

     MainWindow.CDIA_FLAG = false;
 }

 /// <summary>
 /// Moves the stored configuration one day forward with AddDays, so the last day of a month rolls
 /// into the next month. The shared globals are updated before the record is saved.
 /// </summary>
 public void FSESSAO(RalnoRa.Data.DbUniversal dbContext)
 {
     RalnoRa.Data.XConfigMemoryHelper xconfigMemHelper = new RalnoRa.Data.XConfigMemoryHelper(dbContext);
     RalnoRa.Entities.XConfigBE xconfBE = xconfigMemHelper.Get(RalnoRa.Utils.IniFile.ConfigID);
     xconfBE.SessionDate = xconfBE.SessionDate.AddDays(1);
     // The session number is copied unchanged; this method never changes it.
     RalnoRa.Utils.GlobalVars.Session = xconfBE.Session;
     RalnoRa.Utils.GlobalVars.SessionDate = xconfBE.SessionDate;

     // Both order counters restart at 0 only when ResetOrderCounter is set; otherwise they carry
     // over into the new day.
     if (xconfBE.ResetOrderCounter)
     {
         xconfBE.OrderCounter = 0;
         xconfBE.OrderCounterDelivery = 0;
     }

     // If Save throws, the globals above already hold the new date while the stored record may
     // not.
     xconfigMemHelper.Save(xconfBE, false);
 }

 /// <summary>
 /// Shorthand for the full overload, passing null for the document line, the line list and the
 /// auxiliary menu data.
 /// </summary>
 public void ADICIONA(int boardNumber, int employeeNumber)
 {
     this.ADICIONA(boardNumber, employeeNumber, (RalnoRa.Entities.DocumentBodyBE)null, (List<RalnoRa.Entities.DocumentBodyBE>)null, (Dictionary<Guid, RalnoRa.Entities.MenuAuxiliaryData>)null);
 }
    }
}
