/*
 * Runs the end-of-day close when the stored session date has been left behind, then shows the
 * resulting working date on screen. AutoCloseSession compares the session date and the configured
 * close time with the clock held in a shared static provider. When a close is due it settles
 * prepaid cards, can email a day summary, advances the session date and shift, resets tables,
 * logins and kitchen messages, and notifies terminals. The prepaid-card helpers rethrow their
 * errors, so a failure there stops the close before the session date is saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Data.Providers.TimeSimulation;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using XRest.Util;

namespace XRest
{
    public class AutoCloseSessionManager
    {
        /// <summary>
        /// Shared by every AutoCloseSession call, so a provider set here affects all later closes
        /// until ResetDateTimeProvider restores the system clock.
        /// </summary>
        private static ISystemDateTimeProvider _dateTimeProvider = new SystemDateTimeProvider();

        public static void ResetDateTimeProvider()
        {
            _dateTimeProvider = new SystemDateTimeProvider();
        }

        public static void SetDateTimeProvider(ISystemDateTimeProvider provider)
        {
            // A null argument falls back to the system clock, so _dateTimeProvider is never left
            // null.
            _dateTimeProvider = provider ?? new SystemDateTimeProvider();
        }

        public static void AutoCloseSession(DbUniversal dbContext, XConfigBE xconfig, Action<DbUniversal> deleteKitchenMessages)
        {
            // Every later query and save in this method goes through the clone returned here, not
            // the caller's instance.
            dbContext = dbContext.Clone();
            var xconfigHelper = new XConfigMemoryHelper(dbContext);

            if (xconfig == null)
            {
                // A null xconfig is loaded from storage by IniFile.ConfigID, so callers may pass
                // null to force a fresh read.
                xconfig = xconfigHelper.Get(IniFile.ConfigID);
            }

            if (!xconfig.AutoCloseSession)
            {
                return;
            }

            // Hours and minutes are both placed on 1900-01-01 so that comparing them compares only
            // the time of day; seconds are dropped.
            var autoClosedTime = new DateTime(1900, 1, 1, xconfig.AutoCloseTime.Hour, xconfig.AutoCloseTime.Minute, 0);

            var systemDateTime = _dateTimeProvider.Now;

            var hora = new DateTime(1900, 1, 1, systemDateTime.Hour, systemDateTime.Minute, 0);
            var dataSessao = new DateTime(xconfig.SessionDate.Year, xconfig.SessionDate.Month, xconfig.SessionDate.Day, 0, 0, 0);
            var data = new DateTime(systemDateTime.Year, systemDateTime.Month, systemDateTime.Day, 0, 0, 0);

            // Closes only when the session day is before today and either the close time has
            // passed or more than one day has gone by. Example with close time 06:00 and session
            // on the 10th: at 09:00 on the 11th it closes; at 05:00 on the 11th it does not and
            // returns; at 05:00 on the 12th it closes because the gap is two days.
            if (dataSessao < data && (hora > autoClosedTime || (data.Subtract(dataSessao).Days > 1)))
            {
                Log.Write($"AutoCloseSession ============== Auto-closing session for date: {dataSessao}");

                var saleZonesAreaObjComponent = new SaleZoneAreaObjectBO(dbContext);

                // Only in restaurant mode with unlimited tables; cards are closed before minimum
                // consumption is applied, and an exception from either helper leaves this method
                // without saving a new date.
                if (IniFile.TerminalConfiguration.UnlimitedNumberTables && SolroMex.XDProgram == XDProg.Restauration)
                {
                    var checkingAccountCardsBo = new CheckingAccountCardsBO(dbContext);

                    ClosePrepaidCardsSetupToBeClosed(checkingAccountCardsBo);
                    ApplyMinimumConsumptionToPrepaidCards(checkingAccountCardsBo);

                    new DocumentBodyProvider(dbContext).MoveToDocumentsBodysOpen();
                }

                // Errors while building or sending the summary email are logged and swallowed, so
                // the rest of the close still runs.
                try
                {
                    if (xconfig.CloseDaySendEmail)
                    {
                        DayCloseManager dayCloseManager = new DayCloseManager(dbContext);

                        DataTable dtTerminals = dayCloseManager.GetPaymentResume(dataSessao, dataSessao, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable dtTerminaisTotais = dayCloseManager.GetDailyTotalByTerminals(dataSessao, dataSessao, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable dtEmployee = dayCloseManager.GetDailyEmployeeTotal(dataSessao, dataSessao, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable dtFamilias = dayCloseManager.GetDailyTotalByItemGroup(dataSessao, dataSessao, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable dtDiscounts = dayCloseManager.GetDailyDiscountByUser(dataSessao, dataSessao, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable dtTaxas = dayCloseManager.GetDailyInvoiceTaxResume(dataSessao, dataSessao, TipoFecho.PeriodicalDaily, xconfig.Shift);

                        decimal totalVendasComIva;
                        decimal totalServicos;
                        decimal totalApenasServicos;
                            decimal totalImpostos;               

                        decimal totalVendasDocsCancelados;
                        dayCloseManager.GetDailyTotals(dataSessao, dataSessao, TipoFecho.PeriodicalDaily, xconfig.Shift, out totalVendasComIva, out totalServicos, out totalApenasServicos, out totalImpostos, out totalVendasDocsCancelados);

                        decimal totalVendasDocumentosCashier = dayCloseManager.TotalSalesCashierDocuments;

                        DataTable canceladosDocs = dayCloseManager.GetDailyCanceledDocuments(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable canceladosPro = dayCloseManager.GetDailyCanceledProduts(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalDaily, xconfig.Shift);

                        DataTable clientes = dayCloseManager.GetDailyAveragePeople(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalDaily, xconfig.Shift);

                        DataTable movimentos = dayCloseManager.GetDailyCxMoneyMovements(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable entradasSaidas = dayCloseManager.GetDailyCxMovements(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        DataTable entradasSaidasDiferencas = dayCloseManager.GetDailyCxMovementsDiferences(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalDaily, xconfig.Shift);

                        var cclientes = dayCloseManager.GetDailyCheckingAccountDebit(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalCash, xconfig.Shift, out totalVendasDocsCancelados);
                        var fornec = dayCloseManager.GetDailyCheckingAccountCredit(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalCash, xconfig.Shift, out totalVendasDocsCancelados);

                        var dtPlu = dayCloseManager.GetDailyTotalPLU(xconfig.SessionDate, xconfig.SessionDate, TipoFecho.PeriodicalDaily, xconfig.Shift);
                        // One DataView is reused for both PLU lists; ToTable copies the filtered
                        // rows, so changing the filter afterwards does not alter dtPlu. The first
                        // list keeps ItemSortLevel 1 rows except ItemType 4, sorted by
                        // description; the second keeps all other sort levels, sorted by ItemType
                        // descending.
                        DataView dv = dtPlu.DefaultView;
                        dv.RowFilter = "ItemSortLevel = 1 and ItemType <> 4";
                        dv.Sort = "Description, PLU";
                        dtPlu = dv.ToTable();
                        dv.RowFilter = "ItemSortLevel <> 1";
                        dv.Sort = "ItemType desc, PLU";
                        var dtPluMenus = dv.ToTable();

                        var resumeData = new ResumeEmailData
                        {
                            TerminalData = dtTerminals,
                            TotalTerminalData = dtTerminaisTotais,
                            EmployeeData = dtEmployee,
                            FamiliasData = dtFamilias,
                            DiscountsData = dtDiscounts,
                            TaxasIvaData = dtTaxas,
                            TotalSales = totalVendasComIva,
                            TotalWithoutServices = totalApenasServicos,
                            TotalServices = totalServicos,
                            CanceledDocsData = canceladosDocs,
                            CanceledProductsData = canceladosPro,
                            AveragePeopleData = clientes,
                            MoneyMovementsData = movimentos,
                            MovementsData = entradasSaidas,
                            MovementsDiferencesData = entradasSaidasDiferencas,
                            PLUData = dtPlu,
                            PLUMenuData = dtPluMenus,
                            CheckingAccountDebitData = cclientes,
                            CheckingAccountCreditData = fornec,
                            TypeClose = TipoFecho.PeriodicalDaily,
                            Date = xconfig.SessionDate,
                            TotalCashierDocuments = totalVendasDocumentosCashier,
                        };

                        ResumeEmailGenerator.Send(resumeData, xconfig, dbContext);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }

                if (IniFile.TerminalConfiguration.UnlimitedNumberTables && SolroMex.XDProgram == XDProg.Restauration)
                {
                    try
                    {
                        // The table state is saved here, before the DeleteAll further down removes
                        // the table objects; a save error is only logged.
                        saleZonesAreaObjComponent.SaveCurrentTableState();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
                
                // With a gap of more than one day and the close time not yet reached, the new
                // session is yesterday. Example: session on the 10th, now 05:00 on the 12th, close
                // time 06:00, so the session becomes the 11th. The value keeps the current time of
                // day, not midnight.
                if (data.Subtract(dataSessao).Days > 1 && hora <= autoClosedTime)
                {
                    xconfig.SessionDate = systemDateTime.AddDays(-1);
                }
                else
                {
                    xconfig.SessionDate = systemDateTime;
                }

                // The in-memory global date is kept equal to the saved config, and the new session
                // always starts at shift 1.
                GlobalVars.SessionDate = xconfig.SessionDate;
                xconfig.Shift = 1;

                if (xconfig.ResetOrderCounter)
                {
                    // Both the normal and the delivery order counters are reset together, and only
                    // when the config asks for it.
                    xconfig.OrderCounter = 0;
                    xconfig.OrderCounterDelivery = 0;
                }

                xconfigHelper.Save(xconfig, false);

                if (IniFile.TerminalConfiguration.UnlimitedNumberTables && SolroMex.XDProgram == XDProg.Restauration)
                {
                    // In restaurant mode with unlimited tables every table object is removed and
                    // the cloakroom cleared; the other branch only changes status values.
                    saleZonesAreaObjComponent.DeleteAll();
                    new CloakRoomProvider(dbContext).Clear();
                }
                else
                {
                    // Objects with status 4 go back to 0 in every other case; status 2 is also
                    // reset only when tables are not unlimited.
                    dbContext.ExecuteCommand("update XConfigSaleZonesAreaObjects set Status = 0 where Status = 4;");

                    if (!IniFile.TerminalConfiguration.UnlimitedNumberTables)
                    {
                        dbContext.ExecuteCommand("update XConfigSaleZonesAreaObjects set Status = 0 where Status = 2;");
                    }

                    if (GlobalVars.GlobalListSeriesDiscount != null)
                    {
                        // Table objects are deleted as well when any active series discount has
                        // OpenTablesOnce set; a null list skips this check.
                        if (GlobalVars.GlobalListSeriesDiscount.Any(o => o.OpenTablesOnce && o.Active))
                        {
                            saleZonesAreaObjComponent.DeleteAll();
                        }
                    }
                }

                ItemsSelectionWT.GetInstance().ResetShift(dbContext);

                ItemsSelectionWT.GetInstance().ResetLogins(dbContext);

                ItemsSelectionWT.GetInstance().ResetLogedCommands(dbContext);

                // Kitchen messages are removed by the caller-supplied action, which receives the
                // cloned context.
                deleteKitchenMessages.Invoke(dbContext);

                var terminalProvider = new TerminalProvider(dbContext);
                // Terminals are notified only after the new configuration has been saved.
                terminalProvider.NotifyTerminals_Configuration();

                new MenuAuxiliaryDataProvider(dbContext).DeleteAll();
            }
            else
            {
                // When no close is due, the method ends here without touching the label or writing
                // the final log line.
                return;
            }

            try
            {
                XConfigDocumentsTypesBE documentType;
                // The document type shown on the label is chosen by priority: the current board's
                // default, then the current employee's default, then the terminal default, then
                // the first configured type. Example: board default 0, employee default 7, so type
                // 7 is used.
                int currentDocumentTypeId = 0;

                if (GlobalVars.GlobalBoardNumber > 0)
                {
                    var board = GlobalVars.GlobalListAllBoards.SingleOrDefault(o => o.Id == GlobalVars.GlobalBoardNumber);

                    if (board != null)
                    {
                        currentDocumentTypeId = board.DefaultDocumentTypeId;
                    }
                }

                if (currentDocumentTypeId <= 0)
                {
                    if (GlobalVars.GlobalEmployeeNumber > 0)
                    {
                        var user = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);

                        if (user != null)
                        {
                            currentDocumentTypeId = user.DefaultDocumentTypeId;
                        }
                    }
                }               

                if (currentDocumentTypeId <= 0)
                {
                    currentDocumentTypeId = IniFile.TerminalConfiguration.DefaultDocumentTypeId;
                }

                if (currentDocumentTypeId <= 0)
                {
                    // An empty list throws here, and the catch then shows the date alone.
                    documentType = GlobalVars.GlobalListXConfigDocumentsTypes[0];
                }
                else
                {
                    documentType = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(o => o.Id == currentDocumentTypeId);
                }

                // The label is updated through Application.Invoke so the change runs on the GTK UI
                // thread.
                // SingleOrDefault can return null here; the resulting exception falls to the
                // catch, which shows the date alone.
                var workingDateText = xconfig.SessionDate.ToString("dd-MM-yyyy") + " [" + IniFile.TerminalConfiguration.DefaultSerieId + " / " + documentType.KeyId + "]";
                Application.Invoke(new EventHandler(delegate
                {
                    ItemsSelectionWT.GetInstance().labelWorkingDate.Text = workingDateText;
                }));
            }
            catch (Exception ex)
            {
                Application.Invoke(new EventHandler(delegate
                {
                    ItemsSelectionWT.GetInstance().labelWorkingDate.Text = xconfig.SessionDate.ToString("dd-MM-yyyy");
                }));
                // The label fallback is queued before the exception is logged.
                Log.Write(ex);
            }

            // Logged after either label path, so it always records the date that was saved.
            Log.Write($"AutoCloseSession ============== Set session date to: {xconfig.SessionDate}");
        }

        /// <summary>
        /// Prepaid Cards to Close
        /// </summary>
        /// <param name="checkingAccountCardsBO"></param>
        private static void ClosePrepaidCardsSetupToBeClosed(CheckingAccountCardsBO checkingAccountCardsBO)
        {
            try
            {
                // Each listed card is closed in turn; an exception stops the loop, is logged and
                // rethrown, so AutoCloseSession ends before the session date changes.
                var SetupCardsNumberToBeClosed = checkingAccountCardsBO.GetPrepaidCardsToCloseList();

                for (int i = 0; i < SetupCardsNumberToBeClosed.Count; i++)
                {
                    checkingAccountCardsBO.ClosePrepaidCard(SetupCardsNumberToBeClosed[i]);
                }


            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }


        }


        /// <summary>
        /// Aplica o CM ao Vales
        /// </summary>
        /// <param name="checkingAccountCardsBO"></param>
        private static void ApplyMinimumConsumptionToPrepaidCards(CheckingAccountCardsBO checkingAccountCardsBO)
        {
            try
            {
                List<PrepaidCardToApplyMinimumConsumptionBE> SetupCardsNumberToApplyCM = checkingAccountCardsBO.GetPrepaidToApplyMinimumConsumption();
                
                for (int i = 0; i < SetupCardsNumberToApplyCM.Count; i++)
                {
                    // The amount passed is the minimum consumption minus what has already been
                    // consumed, for example 20 minus 12.5 gives 7.5; the same log-and-rethrow rule
                    // as card closing applies.
                    checkingAccountCardsBO.ApplyMinimumConsumptionOnPrepaid(SetupCardsNumberToApplyCM[i].Number,
                                                                            SetupCardsNumberToApplyCM[i].SerieType,
                                                                            SetupCardsNumberToApplyCM[i].MinimumConsumption - SetupCardsNumberToApplyCM[i].CurrentConsumption);
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

        }

    }
}
