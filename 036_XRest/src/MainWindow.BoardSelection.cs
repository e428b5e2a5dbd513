/*
 * Manages which board the main window works on, and the screens around that choice. SetBoardNumber
 * is the central path: it normalizes the requested number and checks the board against card locks,
 * exclusivity, zone and employee rules, series discounts and activation. It may prompt for the
 * number of persons and alternative-table phrases, then writes the result into shared GlobalVars
 * state and refreshes the item selection view. ShowBoardSelectionWT refreshes global board lists
 * before opening the board dialog, and ShowItemsSelectionWT builds the item grid with a long-press
 * handler. The label and customer helpers update the static customer label and resolve a customer
 * by key, with most data shared through static GlobalVars fields rather than parameters.
 */
using System.Linq;

namespace XRest
{
public partial class MainWindow : Gtk.Window
{
    /// <summary>
    /// Refuses to open board selection while GlobalStartRequest is set and the current board still
    /// has rows in this terminal's temporary document-body table. Otherwise it reloads the four
    /// global board lists and then creates the dialog, so those lists are current when the dialog
    /// is built.
    /// </summary>
    public void ShowBoardSelectionWT(string parameter)
    {
        // The table name is built per terminal; for example, terminal 3 queries
        // "TmpDocumentsBodys3" for the current GlobalBoardNumber.
        int count = RalnoRa.Business.DocumentBodyBO.GetInstance().CountTableDocuments("TmpDocumentsBodys" + RalnoRa.Utils.IniFile.Terminal.ToString(), RalnoRa.Utils.GlobalVars.GlobalBoardNumber);
        if (RalnoRa.Utils.GlobalVars.GlobalStartRequest && count > 0)
        {
            MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(2007));
            return;
        }

        RalnoRa.Utils.GlobalVars.GlobalListBoardsBD = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectFaster();
        // The open and free lists are filtered through the logged-in employee found by
        // GlobalEmployeeNumber; the employee-board list on the next line is loaded without it.
        RalnoRa.Utils.GlobalVars.GlobalListOpenBoards = TablesBO.GetInstance().LoadListOpenBoards(GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber));
        RalnoRa.Utils.GlobalVars.GlobalListFreeBoards = TablesBO.GetInstance().LoadListFreeBoards(GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber));
        RalnoRa.Utils.GlobalVars.GlobalListEmployeeBoards = TablesBO.GetInstance().LoadListEmployeeBoards();
        TablesDG.GetInstance(parameter, WidgetUtil.GetActiveWindow());
    }

    /// <summary>
    /// The items widget is created once and then reused. Each call wraps it in a new EventBox with
    /// press and release handlers and adds that box to vboxContent.
    /// </summary>
    public void ShowItemsSelectionWT(int pageNumber)
    {
        ShowHome();

        if (itemsSelectionWT == null)
        {
            // The 6, 6 arguments and pageNumber only take effect on first creation; later calls
            // keep the existing instance and whatever page it shows.
            itemsSelectionWT = new ItemsSelectionWT(this, 6, 6, pageNumber);
        }

        // The content and controller widths, 774 and 250, add up to 1024 scaled units across a
        // scaled height of 768.
        vboxContent.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(774), RalnoRa.Utils.ViewUtils.scaleHeight(768));
        vboxController.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(250), RalnoRa.Utils.ViewUtils.scaleHeight(768));
        Gtk.EventBox ev = new Gtk.EventBox();
        ev.Add(itemsSelectionWT);
        // A press sets LongPressing and restarts a one-shot 1000 ms timer, while the release
        // handler clears the flag. The press counts as long only if the flag is still set when the
        // timer fires.
        ev.ButtonPressEvent += new Gtk.ButtonPressEventHandler((o, args) =>
        {
            RalnoRa.Utils.GlobalVars.LongPressing = true;

            // Disposing the previous timer keeps an earlier press from firing its own long-press
            // action.
            if (longPressTimer != null)
            {
                longPressTimer.Dispose();
            }
            longPressTimer = new System.Timers.Timer();
            longPressTimer.Interval = 1000;
            longPressTimer.AutoReset = false;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the dialog is created
            // through Gtk.Application.Invoke on the GTK main loop.
            longPressTimer.Elapsed += new System.Timers.ElapsedEventHandler((s, e) =>
            {
                // A long press acts only while the button is still held, the terminal has long
                // press enabled, and the application is not offline.
                if (RalnoRa.Utils.GlobalVars.LongPressing && RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.UseButtonLongPress && !RalnoRa.Utils.GlobalVars.IsOffline)
                {
                    var user = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(emp => emp.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
                    if (user == null)
                    {
                        return;
                    }
                    // Only a logged-in supervisor or manager may open the quick item editor;
                    // anyone else, or an unknown employee, gets nothing.
                    if (user.Supervisor == false && user.Manager == false)
                    {
                        return;
                    }
                    Gtk.Application.Invoke(delegate
                    {
                        RalnoRa.Entities.ItemBE inb = RalnoRa.Entities.ItemBE.NewItem();
                        ItemQuickEditUI f = null;
                        // On the FamixPlus page the new item is opened with the page's current
                        // item group; on any other page no group is passed.
                        if (RalnoRa.Utils.GlobalVars.GlobalPageNumber == RalnoRa.Utils.GlobalVars.FamixPlus_PageNumber)
                        {
                            f = new ItemQuickEditUI(this, inb, null, ItemsSelectionWT.GetInstance().FamixContent.CurrentItemGroup, true, true);
                        }
                        else
                        {
                            f = new ItemQuickEditUI(this, inb, null, null, true, true);
                        }
                        f.ShowAll();
                        f.Destroyed += (s1, e1) => {
                        };
                    });
                }
            });
            longPressTimer.Enabled = true;
        });

        ev.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler((o, args) =>
        {
            RalnoRa.Utils.GlobalVars.LongPressing = false;
        });

        vboxContent.Add(ev);
    }

    /// <summary>
    /// Falls back to the fixed board when no board is set, and stores it as a side effect. For
    /// example, GlobalBoardNumber 0 and fixed board 12 sets and returns 12, while both at 0 returns
    /// 0.
    /// </summary>
    public int GetCurrentBoardNumber()
    {
        if (RalnoRa.Utils.GlobalVars.GlobalBoardNumber <= 0)
        {
            if (RalnoRa.Utils.GlobalVars.GlobalFixedBoardNumber > 0)
            {
                RalnoRa.Utils.GlobalVars.GlobalBoardNumber = RalnoRa.Utils.GlobalVars.GlobalFixedBoardNumber;
            }
        }

        return RalnoRa.Utils.GlobalVars.GlobalBoardNumber;
    }


    /// <summary>
    /// Returns false when the board is rejected, leaving GlobalBoardNumber unchanged. Returns true
    /// when the board is accepted, but also in informational exits (no series, card not activated,
    /// no employee logged in) that return before GlobalBoardNumber is updated. dbContext defaults
    /// to the current database.
    /// </summary>
    public bool SetBoardNumber(int boardNumber, bool forceBoardZero = false, bool releaseBoardsLockForTerminalBeforeSettingNewLock = true, RalnoRa.Data.DbUniversal dbContext = null)
    {
        if (dbContext == null)
        {
            dbContext = RalnoRa.Data.Db.CurrentDatabase;
        }

        // forceBoardZero overrides the requested number; otherwise 0 means the fixed board. For
        // example, SetBoardNumber(0) with fixed board 5 works on board 5, while SetBoardNumber(7,
        // true) works on board 0.
        if (forceBoardZero)
        {
            boardNumber = 0;
        }
        else
        {
            if (boardNumber == 0)
            {
                boardNumber = RalnoRa.Utils.GlobalVars.GlobalFixedBoardNumber;
            }
        }

        RalnoRa.Entities.SaleZoneAreaObjectBE szao = null;
        // Scale tickets are cleared on every call, whether or not the board is later accepted.
        GlobalListScaleTickets.Clear();

        RalnoRa.Business.SaleZoneAreaObjectBO saleZoneAreaObjectBO = new RalnoRa.Business.SaleZoneAreaObjectBO(dbContext);
        RalnoRa.Business.TableManager tableManager = new RalnoRa.Business.TableManager(dbContext);

        if (boardNumber != 0)
        {
            RalnoRa.Data.SaleZoneAreaObjectProvider sazoProvider = new RalnoRa.Data.SaleZoneAreaObjectProvider(dbContext);
            szao = saleZoneAreaObjectBO.DbSelect(boardNumber);
            // An unknown board number gets an in-memory record in area 1 with status 0. It is
            // saved only when CanTransactCard allows it, yet the following checks use that record
            // either way.
            if (szao == null)
            {
                szao = new RalnoRa.Entities.SaleZoneAreaObjectBE();
                szao.Id = boardNumber;
                szao.SaleZoneAreaId = 1;
                szao.Status = 0;
                if (tableManager.CanTransactCard(szao))
                {
                    RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.SaleZoneAreaObjectBE, int>(sazoProvider, szao, true);
                }
            }

            RalnoRa.Entities.LockedCardsBE lockedCard;
            // In the Delivery program a locked card is rejected, and the error shows the lock's
            // description.
            if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Delivery)
            {
                lockedCard = Function.VerifyCardIsLocked(boardNumber.ToString(), dbContext);
                if (lockedCard != null)
                {
                    MessageDG.ShowError(this, RalnoRa.Utils.Localization.Language.Translate(6019), RalnoRa.Utils.Localization.Language.Translate(6020) + "\n" + lockedCard.Description);
                    ShowPaidCardInfoDG okSaleDG = new ShowPaidCardInfoDG(this, szao, true);
                    return false;
                }
            }

            if (saleZoneAreaObjectBO.IsBoardInactive(boardNumber))
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(15034));
                return false;
            }

            int employeeNumberOnTable;
            // With exclusive boards configured, the value returned for the board is compared with
            // this terminal's number. Any positive value other than this terminal rejects the
            // board and is appended to the message.
            if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE?.ExclusiveBoards == true)
            {
                employeeNumberOnTable = tableManager.VerifiyBoardExclusivity(boardNumber);
                if (employeeNumberOnTable != RalnoRa.Utils.IniFile.Terminal && employeeNumberOnTable > 0)
                {
                    MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(15033) + employeeNumberOnTable.ToString());
                    return false;
                }
            }

            RalnoRa.Entities.UserBE employee = null;
            employee = RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);

            // Employee ownership rules run only when the logged-in employee is found in
            // GlobalListEmployee; otherwise they are skipped.
            if (employee != null)
            {
                // The first zone whose inclusive range covers the board id is used. For example,
                // with ranges 1–20 and 21–40, board 25 matches the second.
                var zone = RalnoRa.Utils.GlobalVars.GlobalListBoardZone.FirstOrDefault(x => (szao.Id >= x.InitialValue && szao.Id <= x.FinalValue));

                // In an initial-user-only zone the board is claimed for this employee when no
                // other employee has tables in use there. Otherwise only a supervisor or manager
                // may continue.
                if (zone != null && zone.InitialUserOnly)
                {
                    int openByEmployeeNumber;
                    if (!new RalnoRa.Data.Providers.BoardZoneProvider(dbContext).HasTablesInUseByAnotherEmployee(employee.Id, szao.Id, out openByEmployeeNumber))
                    {
                        saleZoneAreaObjectBO.MarkBoardUserExclusivity(szao.Id, RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
                    }
                    else
                    {
                        if ((employee.Supervisor == false && employee.Manager == false))
                        {
                            MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(20339) + " " + openByEmployeeNumber.ToString());
                            return false;
                        }
                    }
                }
                else
                {
                    // Closed, unavailable or reserved boards, or any board for a supervisor or
                    // manager, are claimed unless the employee is already the initial user or the
                    // board is in PreOrder or Hold. Other boards are rejected only when another
                    // initial user holds them exclusively.
                    if ((szao.Status == (int)RalnoRa.Business.TableManager.Status.Closed ||
                        szao.Status == (int)RalnoRa.Business.TableManager.Status.Unavailable ||
                        szao.Status == (int)RalnoRa.Business.TableManager.Status.Reserved) ||
                        (employee.Supervisor == true || employee.Manager == true))
                    {
                        if (szao.InitialUser != employee.Id && szao.Status != (int)RalnoRa.Business.TableManager.Status.PreOrder && szao.Status != (int)RalnoRa.Business.TableManager.Status.Hold)
                        {
                            saleZoneAreaObjectBO.MarkBoardUserExclusivity(szao.Id, RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
                        }
                    }
                    else
                    {
                        if (szao.InitialUser > 0)
                        {
                            if (szao.InitialUser != employee.Id && szao.InitialUserOnly == true)
                            {
                                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(20339) + " " + szao.InitialUser);
                                return false;
                            }
                        }
                    }
                }
            }

            // Look for a serie discount
            RalnoRa.Entities.SeriesDiscountBE currentSeriesDiscountBE = tableManager.GetSeriesDiscountForTable(szao);

            // With unlimited tables and series-only cards, a card without a series discount shows
            // an info message and returns true without switching board.
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.UnlimitedNumberTables && RalnoRa.Utils.GlobalVars.GlobalSerieCardsOnly && currentSeriesDiscountBE == null)
            {
                MessageDG.ShowInfo(null, RalnoRa.Utils.Constant.ApplicationName,
                    string.Format(RalnoRa.Utils.Localization.Language.Translate(12284), boardNumber)); // Card has no valid serie
                return true;
            }

            // A series that opens tables once, applied to an unavailable board, shows the
            // paid-card info and resets the current board to zero. GlobalFixedBoardNumber is
            // cleared first so the recursive SetBoardNumber(0) does not substitute the fixed board
            // again.
            if (currentSeriesDiscountBE != null && currentSeriesDiscountBE.OpenTablesOnce && szao.Status == (int)RalnoRa.Business.TableManager.Status.Unavailable)
            {
                // Gambiarra para funcionar o MessageDialog centralizado
                Gtk.Window fixBugWin = new Gtk.Window(Gtk.WindowType.Toplevel);
                // The tiny undecorated modal window is centered on the main window and acts as the
                // dialog's parent. The Destroyed handler below removes it together with the
                // dialog.
                fixBugWin.Decorated = false;
                fixBugWin.SetSizeRequest(10, 10);
                fixBugWin.TransientFor = this;
                fixBugWin.WindowPosition = Gtk.WindowPosition.CenterOnParent;
                fixBugWin.TypeHint = Gdk.WindowTypeHint.Dialog;
                fixBugWin.Modal = true;
                fixBugWin.ShowAll();

                ShowPaidCardInfoDG okSaleDG = new ShowPaidCardInfoDG(fixBugWin, szao);
                okSaleDG.Destroyed += (sender0, e0) => {
                    fixBugWin.Destroy();
                    fixBugWin.Dispose();
                };
                okSaleDG.ShowAll();

                RalnoRa.Utils.GlobalVars.GlobalFixedBoardNumber = 0;
                SetBoardNumber(0, forceBoardZero, releaseBoardsLockForTerminalBeforeSettingNewLock, dbContext);
                return true;
            }

            // With unlimited tables, a card that is not activated gets an info message and returns
            // true with the current board unchanged.
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.UnlimitedNumberTables && !tableManager.VerifyCardActivated(boardNumber))
            {
                MessageDG.ShowInfo(null, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(12282)); // Card not activated
                return true;
            }

            // We need this here to be able to restore the Xpress board after returning from a typed board
            if (!tableManager.MarkBoardExclusivityIfLocksAreEnabled(boardNumber, RalnoRa.Utils.IniFile.Terminal, releaseBoardsLockForTerminalBeforeSettingNewLock))
            {
                // When the lock cannot be taken, the message appends whatever
                // VerifiyBoardExclusivity reports for the board.
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(15033) + tableManager.VerifiyBoardExclusivity(boardNumber));
                return false;
            }

            // Validate selected board of Employee
            if (RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber > 0)
            {
                // When terminal or employee zone validation fails and no delivery module is open,
                // the user is warned, and the lock on the requested board is released. Processing
                // then continues on the fixed board, which must be lockable; with a delivery
                // module open, the failed validation is passed over.
                if (!Function.ValidateZoneBoardTerminal(boardNumber) || !Function.ValidateZoneBoardEmployee(GetUserOnGlobalListEmployee(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber), boardNumber))
                {
                    if (ItemsSelectionWT.GetInstance().DeliveryModuleDG == null)
                    {
                        MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(4234) + " " + boardNumber + ".");
                        // We need this here to be able to restore the Xpress board after returning from a typed board
                        tableManager.MarkBoardExclusivityReleaseLockIfLocksAreEnabled(boardNumber, true);
                        boardNumber = RalnoRa.Utils.GlobalVars.GlobalFixedBoardNumber;
                        if (!tableManager.MarkBoardExclusivityIfLocksAreEnabled(boardNumber, RalnoRa.Utils.IniFile.Terminal, releaseBoardsLockForTerminalBeforeSettingNewLock))
                        {
                            MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(15033) + tableManager.VerifiyBoardExclusivity(boardNumber));
                            return false;
                        }
                    }
                }

                // The configuration is loaded once by ConfigID and cached in GlobalVars for later
                // calls.
                if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE == null)
                {
                    RalnoRa.Data.XConfigMemoryHelper xConfigMemoryHelper = new RalnoRa.Data.XConfigMemoryHelper(dbContext);
                    RalnoRa.Utils.GlobalVars.GlobalXConfigBE = xConfigMemoryHelper.Get(RalnoRa.Utils.IniFile.ConfigID);
                }

                // The record is reread for the current board number, which may now be the fixed
                // board. The person count counts as known for a board that is neither closed nor
                // unavailable, or one that is but has a nonzero count.
                if (RalnoRa.Utils.IniFile.TerminalConfiguration.AskNumberPersons && itemsSelectionWT != null && itemsSelectionWT.DeliveryModuleDG == null)
                {
                    // Verifica se o nº de pessoas está carregado, se não está, então chama o teclado para o preenchimento manual...
                    bool isNP = false;

                    szao = saleZoneAreaObjectBO.DbSelect(boardNumber);

                    if (szao != null)
                    {
                        if (szao.Status == (int)RalnoRa.Business.TableManager.Status.Closed
                            || szao.Status == (int)RalnoRa.Business.TableManager.Status.Unavailable)
                        {
                            if (szao.NumberPersons == 0)
                            {
                                isNP = false;
                            }
                            else
                            {
                                isNP = true;
                            }
                        }
                        else
                        {
                            isNP = true;
                        }
                    }
                    else
                    {
                        // A missing record is saved as Closed, and since isNP stays false the
                        // keypad prompt follows.
                        szao = new RalnoRa.Entities.SaleZoneAreaObjectBE();
                        szao.Id = boardNumber;
                        szao.SaleZoneAreaId = 1;
                        szao.Status = (int)RalnoRa.Business.TableManager.Status.Closed;
                        RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.SaleZoneAreaObjectBE, int>(sazoProvider, szao, true);
                    }

                    if (isNP == false)
                    {
                        XDctrNumericKeyboardWT numerickey = new XDctrNumericKeyboardWT(this, RalnoRa.Utils.Localization.Language.Translate(14078), false, "");
                        // The keypad result is converted to decimal and its text parsed as int.
                        // When that text is not a plain integer, TryParse leaves numberPersons at
                        // 0, which clears the label.
                        decimal returnValue = (decimal)numerickey.Run();

                        int numberPersons = 0;
                        int.TryParse(returnValue.ToString(), out numberPersons);

                        szao.NumberPersons = numberPersons;

                        RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.SaleZoneAreaObjectBE, int>(sazoProvider, szao, false);

                        SetNumberPersonsLabel(numberPersons);
                    }
                    else
                    {
                        if (szao != null)
                        {
                            SetNumberPersonsLabel(szao.NumberPersons);
                        }
                        else
                        {
                            SetNumberPersonsLabel(0);
                        }
                    }
                }
                else
                {
                    // Without the prompt, a board that is not closed shows its stored count; a
                    // closed or missing record uses GetNumberOfPersons.
                    if (szao != null && szao.Status != (int)RalnoRa.Business.TableManager.Status.Closed)
                    {
                        SetNumberPersonsLabel(szao.NumberPersons);
                    }
                    else
                    {
                        SetNumberPersonsLabel(saleZoneAreaObjectBO.GetNumberOfPersons(boardNumber));
                    }
                }

                // Alternative-table phrases are asked only for a board other than the fixed one,
                // with a loaded record, and when the first phrase is required. The second phrase
                // is asked only inside the first phrase's branch, and both are saved together.
                if (RalnoRa.Utils.GlobalVars.GlobalFixedBoardNumber != boardNumber && szao != null && RalnoRa.Utils.GlobalVars.GlobalTranslateConfigLangBE.FirstPhraseRequired)
                {
                    bool alwaysAsk = RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AlwaysAskAlternativeTable;
                    bool fp_empty = szao.SaleZoneAreaObjectId1 == 0;
                    bool sp_empty = szao.SaleZoneAreaObjectId2 == 0;

                    if(alwaysAsk || fp_empty)
                    {
                        szao.SaleZoneAreaObjectId1 = ForceKeyboardReturnValue(RalnoRa.Utils.GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase);

                        if (RalnoRa.Utils.GlobalVars.GlobalTranslateConfigLangBE.SecoundPhraseRequired && (alwaysAsk || sp_empty))
                        {
                            szao.SaleZoneAreaObjectId2 = ForceKeyboardReturnValue(RalnoRa.Utils.GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase);
                        }

                        RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.SaleZoneAreaObjectBE, int>(sazoProvider, szao, false);
                    }
                }
            }
            else
            {
                // With no employee logged in, the board is kept only as temporary, the employee
                // page is loaded, and GlobalBoardNumber is left untouched.
                RalnoRa.Utils.GlobalVars.GlobalTemporaryBoardNumber = boardNumber;
                ItemsSelectionWT.GetInstance().LoadPage(int.Parse(RalnoRa.Utils.GlobalVars.GlobalEmployeePageNumber));
                return true;
            }
        }
        else
        {
            // Board 0 releases every lock held by this terminal, but only when the release flag is
            // set.
            if (releaseBoardsLockForTerminalBeforeSettingNewLock)
            {
                tableManager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(RalnoRa.Utils.IniFile.Terminal);
            }
        }

        if (boardNumber != 0)
        {
            // Only the Cafeteria, Delivery and Express programs show the board number; the
            // delivery board number is shown as "Delivery" instead.
            if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Cafeteria
               || RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Delivery
               || RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Express)
            {
                labelBoardNumber.LabelProp = boardNumber.ToString();

                if (boardNumber == ItemsSelectionWT.DeliveryBoardNumber)
                {
                    labelBoardNumber.Text = "Delivery";
                }
            }
        }
        else
        {
            // Leaving the board clears its label, the table arrow and the information text.
            labelBoardNumber.Text = "";
            ItemsSelectionWT.GetInstance().ClearTableArrow(false);
            Function.SetInformation("");
        }

        // The board is committed here, and forced service tax values are reset to -1 on every
        // board change.
        RalnoRa.Utils.GlobalVars.GlobalBoardNumber = boardNumber;
        RalnoRa.Utils.GlobalVars.ForcedServiceTax = -1;
        RalnoRa.Utils.GlobalVars.ForcedServiceTaxValue = -1;

        // Quiosck always uses the terminal number as the board; for example, terminal 4 works on
        // board 4 whatever was requested.
        if (RalnoRa.Utils.SolroMex.XDProgram == RalnoRa.License.XDProg.Quiosck)
        {
            RalnoRa.Utils.GlobalVars.GlobalBoardNumber = RalnoRa.Utils.IniFile.Terminal;
        }

        // Requests are loaded only with an employee logged in and a positive board, and that
        // clears the temporary board.
        if (RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber > 0 && RalnoRa.Utils.GlobalVars.GlobalBoardNumber > 0)
        {
            RalnoRa.Utils.GlobalVars.GlobalTemporaryBoardNumber = 0;

            ItemsSelectionWT.GetInstance().GetBoardRequests(RalnoRa.Utils.GlobalVars.GlobalBoardNumber, false, dbContext);
        }

        if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE == null)
        {
            RalnoRa.Data.XConfigMemoryHelper xConfigMemoryHelper = new RalnoRa.Data.XConfigMemoryHelper(dbContext);
            RalnoRa.Utils.GlobalVars.GlobalXConfigBE = xConfigMemoryHelper.Get(RalnoRa.Utils.IniFile.ConfigID);
        }

        // Service tax follows the configuration when one is available; otherwise the previous
        // value stays.
        if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE != null)
        {
            RalnoRa.Utils.GlobalVars.GlobalServiceTax = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.ServiceTxtTax;
        }

        // The series display uses the loaded record when there is one, or else just the committed
        // board number.
        if (szao != null)
        {
            ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(
                szao,
                RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
        }
        else
        {
            ItemsSelectionWT.GetInstance().SetDisplayTypeSerie((RalnoRa.Utils.GlobalVars.GlobalBoardNumber),
                RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
        }

        // Page 1003 opens FAMI_X only when its dialog is not already open and an employee is
        // logged in.
        if (RalnoRa.Utils.GlobalVars.GlobalPageNumber == 1003 && // famix pg number
            itemsSelectionWT != null && itemsSelectionWT.famiXDG == null && RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber > 0)
        {
            ItemsSelectionWT.GetInstance().FAMI_X(string.Empty);
        }

        // On the FamixPlus page, button prices are refreshed when prices or currency prices are
        // shown on item buttons, so they match the new board.
        if (RalnoRa.Utils.GlobalVars.GlobalPageNumber == RalnoRa.Utils.GlobalVars.FamixPlus_PageNumber)
        {
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons
                || RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
            {
                if (ItemsSelectionWT.GetInstance().FamixContent != null)
                {
                    ItemsSelectionWT.GetInstance().FamixContent.RefreshPrices();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A count of zero or less empties the label. For example, 4 shows the translated text 14078
    /// followed by " 4", with wrapping enabled.
    /// </summary>
    public static void SetNumberPersonsLabel(int numberPersons)
    {
        labelCustomer.ModifyFont(Function.GetFont(10));

        if (numberPersons <= 0)
        {
            labelCustomer.Text = "";
        }
        else
        {
            labelCustomer.LabelProp = RalnoRa.Utils.Localization.Language.Translate(14078) + " " + numberPersons.ToString();
            labelCustomer.Wrap = true;
            labelCustomer.LineWrap = true;
        }
    }

    /// <summary>
    /// Free text replaces the label as given, without changing the font the numeric overload sets.
    /// </summary>
    public static void SetNumberPersonsLabel(string freeText)
    {
        labelCustomer.LabelProp = freeText;
        labelCustomer.Wrap = true;
        labelCustomer.LineWrap = true;
    }

    /// <summary>
    /// Looks up the customer first in the cached entity list by KeyId, then through EntityProvider,
    /// and finally falls back to the cached account with KeyId "0". The result, which can still be
    /// null, goes to the entity overload.
    /// </summary>
    public static void SetCustomer(string customerKeyId, RalnoRa.Data.DbUniversal dbContext = null)
    {
        if (dbContext == null)
        {
            dbContext = RalnoRa.Data.Db.CurrentDatabase;
        }

        RalnoRa.Entities.Entity customer = null;

        if (RalnoRa.Utils.GlobalVars.GlobalListEntity != null)
        {
            // Each cached entity is cast to Account, so a list entry of another type throws
            // InvalidCastException here.
            customer = RalnoRa.Utils.GlobalVars.GlobalListEntity.Find(delegate (RalnoRa.Entities.Entity e) { return ((RalnoRa.Entities.Account)e).KeyId.Equals(customerKeyId); });
        }

        if (customer == null)
        {
            customer = new RalnoRa.Data.EntityProvider(dbContext).Get(customerKeyId);
        }

        if (customer == null)
        {
            if (RalnoRa.Utils.GlobalVars.GlobalListEntity != null)
            {
                customer = RalnoRa.Utils.GlobalVars.GlobalListEntity.Find(delegate (RalnoRa.Entities.Entity e) { return ((RalnoRa.Entities.Account)e).KeyId == "0"; });
            }
        }
        SetCustomer(customer, dbContext);
    }

    /// <summary>
    /// Uses the current database as the context.
    /// </summary>
    public static void SetCustomer(RalnoRa.Entities.Entity customer)
    {
        SetCustomer(customer, RalnoRa.Data.Db.CurrentDatabase);
    }
}
}
