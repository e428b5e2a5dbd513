/*
 * Event handlers and helpers for the item selection screen. They cover the page layout editor,
 * page navigation, order grid buttons and the grid row popup menu. They also check button and
 * function passwords, validate the board and employee before an action, show wait and message
 * dialogs, and route the display type setup through overloads. Editing actions work on the shared
 * buttonActivo, tableButtons and matrixButtons and mark unsaved work in FlagEditPage. Page create,
 * remove and duplicate are refused while that flag is set, and saving or exiting the editor clears
 * it. Keyboard shortcuts only act in configuration mode with a selected button, and they use
 * KeyboardCommand to remember a pending left Ctrl press between key events.
 */
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Key = Gdk.Key;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Logs the translated function name only when GDPR is active and the function log is
        /// enabled. A non-empty parameter is appended in parentheses, so a parameter "5" gives
        /// "&lt;name&gt; (5)".
        /// </summary>
        private static void WriteGdprFunctionLog(ButtonBE buttonBE)
        {
            if (GlobalVars.GDPR.Active && GlobalVars.GDPR.UseFunctionLog)
                ApplicationLogger.Log(Localization.PTFunction(buttonBE.Function) + (string.IsNullOrEmpty(buttonBE.Parameter) ? string.Empty : " (" + buttonBE.Parameter + ")"));
        }

        /// <summary>
        /// Sends the button's function to the video overlay only when a video port is configured. A
        /// new VideoOverlayBO is created and pointed at that port on every call, and the parameter
        /// is passed only when it is not empty.
        /// </summary>
        private static void WriteVideoOverlay(ButtonBE buttonBE)
        {
            if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.VideoPort))
            {
                var voBO = new VideoOverlayBO();

                voBO.ConfigurePort(IniFile.TerminalConfiguration.VideoPort);
                if (string.IsNullOrEmpty(buttonBE.Parameter))
                    voBO.WriteToScreen(buttonBE.Function);
                else
                    voBO.WriteToScreen(buttonBE.Function, buttonBE.Parameter);
            }
        }

        /// <summary>
        /// Returns true only if every password that applies is accepted, and true when none
        /// applies. The button's own password is asked first. The function password from the global
        /// dictionary, keyed by the button's function, is asked only if the first check passed.
        /// </summary>
        Boolean CheckButtonOrFunctionPassword(ButtonBE button)
        {
            var c = true;

            if (!string.IsNullOrEmpty(button.Password))
            {
                var pwd = new PasswordUI(button.Password, Localization.Language.Translate(2450), mainWindow, Gtk.DialogFlags.Modal);

                // Any response other than Accept, including closing the dialog, counts as a
                // refusal.
                if (pwd.Run() != (int)Gtk.ResponseType.Accept)
                {
                    pwd.Destroy();
                    c = false;
                }
            }

            // A refused button password skips this second prompt, and a missing dictionary or
            // empty entry means no function password applies.
            if (c && GlobalVars.GlobalDicFunctionPasswords != null)
            {
                string pword;

                if (GlobalVars.GlobalDicFunctionPasswords.TryGetValue(button.Function, out pword))
                {
                    if (!string.IsNullOrEmpty(pword))
                    {
                        var pwdc = new PasswordUI(mainWindow, pword);

                        if (pwdc.Run() != (int)ResponseType.Accept)
                            c = false;
                    }
                }
            }

            return c;
        }

        /// <summary>
        /// On a key press on a button, focus goes to the grid's TreeView unless the main window
        /// focus already is the grid, so later keys reach the order grid.
        /// </summary>
        public void OnButtonBEKeyPress(object o, KeyPressEventArgs args)
        {
            if (dataGridListView != null && (object)mainWindow.Focus != dataGridListView)
                mainWindow.Focus = dataGridListView.TreeView;
        }

        /// <summary>
        /// Returns true only when an employee and a board (given or fixed) are known. Otherwise it
        /// redirects the user instead of showing an error. Callers must treat false as "do not
        /// continue", because every redirect branch returns false.
        /// </summary>
        public Boolean ValidateBoardEmployeeRedirect(Int32 boardNumber, Int32 employeeNumber, String PLU = "")
        {
            var cts = true;

            // Employee 0 means nobody is logged in, so the employee selection page is opened.
            if (employeeNumber == 0)
            {
                cts = false;

                PAG_N(GlobalVars.GlobalEmployeePageNumber);
            }

            else
            {
                // A board number of 0 falls back to the terminal's fixed board. It stays 0 only
                // when no fixed board is set either.
                if (boardNumber == 0)
                    boardNumber = GlobalVars.GlobalFixedBoardNumber;

                if (boardNumber == 0)
                {
                    // With a limited table count, the user is sent to choose a board: the board
                    // panel for the "simple" board type, otherwise the RVC screen.
                    if (!IniFile.TerminalConfiguration.UnlimitedNumberTables)
                    {
                        cts = false;

                        if (IniFile.TerminalConfiguration.BoardType == "simple")
                            MESA_PNL("");
                        else
                            mainWindow.ShowRVC();
                    }
                    else
                    {
                        //Toda a logica complexa de para pagina de produto que nao esta associado a mesa para que nao tenha de escolher a mesa para saber o produto
                        if (LastPLUButtonClicked == PLU)
                        {
                            cts = false;
                            // Reset to the text "null" so that a third press of the same PLU
                            // starts the two-press sequence again.
                            LastPLUButtonClicked = "null";
                            decimal Price = 0.00m;

                            // SingleOrDefault throws if more than one item shares this KeyId, and
                            // returns null when none matches.
                            ItemBE ItemA = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == PLU); //Get Price of PLU
                            if (ItemA != null)
                            {
                                PriceTableManager PriceTable = new PriceTableManager();

                                // The tax-included price comes from the active price line for the
                                // global customer, board, that board's series discount and bar.
                                Price = PriceTable.GetPriceAndDiscounts(documentController.GetActivePriceLineId(GlobalVars.GlobalCustomer, GlobalVars.GlobalBoardNumber, TableManager.GetInstance().GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber), GlobalVars.GlobalBar, null), ItemA.KeyId).Prices.TaxIncludedPrice;

                                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Localization.Language.Translate(61) + ": " + Price.ToString());
                            }
                            else
                                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Localization.Language.Translate(40647));
                        }
                        else
                        {
                            LastPLUButtonClicked = PLU;

                            cts = false;

                            MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Localization.Language.Translate(12272));
                        }
                    }
                }
            }

            return cts;
        }

        /// <summary>
        /// Same board and employee rules as ValidateBoardEmployeeRedirect, but a failure shows an
        /// exclamation message and returns false instead of redirecting. Message 2004 is for a
        /// missing employee and 2003 for a missing board.
        /// </summary>
        public Boolean ValidateBoardEmployeeMessage(Int32 boardNumber, Int32 employeeNumber)
        {
            var cts = true;

            if (employeeNumber == 0)
            {
                cts = false;

                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Localization.Language.Translate(2004));
            }

            else
            {
                if (boardNumber == 0)
                    boardNumber = GlobalVars.GlobalFixedBoardNumber;

                if (boardNumber == 0)
                {
                    cts = false;

                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Localization.Language.Translate(2003));
                }
            }

            return cts;
        }

        /// <summary>
        /// Same checks as ValidateBoardEmployeeMessage, but a failure throws an Exception with the
        /// translated text. A normal return is therefore always true, and callers must catch to
        /// handle failure.
        /// </summary>
        public Boolean ValidateBoardEmployeeException(Int32 boardNumber, Int32 employeeNumber)
        {
            var cts = true;
            if (employeeNumber == 0)
            {
                cts = false;

                throw new Exception(Localization.Language.Translate(2004));
            }

            else
            {
                if (boardNumber == 0)
                    boardNumber = GlobalVars.GlobalFixedBoardNumber;

                if (boardNumber == 0)
                {
                    cts = false;

                    throw new Exception(Localization.Language.Translate(2003));
                }
            }
            return cts;
        }

        /// <summary>
        /// Layout editor shortcuts, active only in configuration mode with a selected button. Left
        /// Ctrl arms KeyboardCommand = "CTRL", and the next key picks the Ctrl variant. Ctrl+C/V
        /// copy and paste style, Ctrl+D/F copy and paste the button, and Ctrl+arrows resize. Plain
        /// A adds, R removes, C opens button config and arrows move. Every handled or unhandled key
        /// clears the armed state.
        /// </summary>
        protected void onKeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (flagConfiguration && buttonActivo != null)
            {
                if (args.Event.Key == Key.Control_L)
                {
                    KeyboardCommand = "";

                    KeyboardCommand = "CTRL";
                }

                else if (KeyboardCommand == "CTRL" && (args.Event.Key == Key.c || args.Event.Key == Key.C))
                {
                    CopyStyle();

                    KeyboardCommand = "";
                }

                else if (KeyboardCommand == "CTRL" && (args.Event.Key == Key.v || args.Event.Key == Key.V))
                {
                    PasteStyle();

                    KeyboardCommand = "";
                }

                else if (KeyboardCommand == "CTRL" && (args.Event.Key == Key.d || args.Event.Key == Key.D))
                {
                    CopyButton();

                    KeyboardCommand = "";
                }

                else if (KeyboardCommand == "CTRL" && (args.Event.Key == Key.f || args.Event.Key == Key.F))
                {
                    PasteButton();

                    KeyboardCommand = "";
                }

                else if (args.Event.Key == Key.a || args.Event.Key == Key.A)
                {
                    AddItem();

                    KeyboardCommand = "";
                }

                else if (args.Event.Key == Key.r || args.Event.Key == Key.R)
                {
                    RemoveItem();

                    KeyboardCommand = "";
                }
                else if (args.Event.Key == Key.c || args.Event.Key == Key.C)
                {
                    OpenButtonConfig();

                    KeyboardCommand = "";
                }
                else if (KeyboardCommand == "CTRL" && args.Event.Key == Key.Up)
                {
                    ActionDecreaseHeight();

                    KeyboardCommand = "";
                }
                else if (KeyboardCommand == "CTRL" && args.Event.Key == Key.Down)
                {
                    ActionIncreaseHeight();

                    KeyboardCommand = "";
                }
                else if (KeyboardCommand == "CTRL" && args.Event.Key == Key.Right)
                {
                    ActionIncreaseWidth();

                    KeyboardCommand = "";
                }
                else if (KeyboardCommand == "CTRL" && args.Event.Key == Key.Left)
                {
                    ActionDecreaseWidth();

                    KeyboardCommand = "";
                }
                else if (args.Event.Key == Key.Up)
                {
                    ActionMoveUp();

                    KeyboardCommand = "";
                }
                else if (args.Event.Key == Key.Down)
                {
                    ActionMoveDown();

                    KeyboardCommand = "";
                }
                else if (args.Event.Key == Key.Right)
                {
                    ActionMoveRight();

                    KeyboardCommand = "";
                }
                else if (args.Event.Key == Key.Left)
                {
                    ActionMoveLeft();

                    KeyboardCommand = "";
                }
                else
                    KeyboardCommand = "";
            }
        }

        #region ActionButtonConfig
        /// <summary>
        /// Adding or removing a button marks the page as edited, so exit asks to save and page
        /// create, remove and duplicate are blocked.
        /// </summary>
        protected void ActionNewButton(object sender, EventArgs args)
        {
            this.FlagEditPage = true;
            AddItem();
        }

        protected void ActionRemoveButton(object sender, EventArgs args)
        {
            this.FlagEditPage = true;
            RemoveItem();
        }

        /// <summary>
        /// Calls AddItem once per matrix cell, for example 4 rows by 5 columns gives 20 calls,
        /// pausing Constant.SleepTimePage on this thread between calls.
        /// </summary>
        protected void ActionAddAllButton(object sender, EventArgs args)
        {
            this.FlagEditPage = true;
            for (Int32 i = 0; i < matrixButtons.Rows; i++)
            {
                for (Int32 j = 0; j < matrixButtons.Columns; j++)
                {
                    AddItem();
                    Thread.Sleep(Constant.SleepTimePage);
                }
            }
        }

        protected void ActionButtonConfig(object sender, EventArgs args)
        {
            OpenButtonConfig();
        }

        /// <summary>
        /// With unsaved edits, the user chooses between saving and discarding. Discarding removes
        /// the page, reloads table and matrix, resets the FamixPlus content when on that page,
        /// reloads the page and closes the editor. In every path the edit flag is cleared and the
        /// buttons on the current page are then made unfocusable.
        /// </summary>
        protected void ActionExitButtonConfig(object sender, EventArgs args)
        {
            if (FlagEditPage)
            {
                if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Localization.Language.Translate(2116)) == MessageDG.MessageResponse.Yes)
                    SavePage(pageNumber);
                else
                {
                    RemovePage(pageNumber);

                    ReloadTableAndMatrix(pageNumber);

                    if (pageNumber == GlobalVars.FamixPlus_PageNumber)
                        _famixContent = new FamixContent();

                    LoadPage(pageNumber);

                    CloseButtonConfig();
                }

                this.FlagEditPage = false;
            }
            else
                CloseButtonConfig();

            // Runs after both the save and discard paths, so page buttons stop taking keyboard
            // focus once editing ends.
            if (MainWindow.GlobalPages.ContainsKey(this.pageNumber))
            {
                foreach (var child in MainWindow.GlobalPages[this.pageNumber].AllChildren)
                {
                    var button = child as CustomButtonCC;
                    if (button != null)
                    {
                        button.CanFocus = false;
                    }
                }
            }
        }

        protected void ActionButtonConfigMoveSize(object sender, EventArgs args)
        {
            LoadControllerButtonMovement();
        }

        /// <summary>
        /// Swaps the move and size panel back for the button config panel at 0,0. The movement
        /// panel is destroyed, so the next LoadControllerButtonMovement must work without this
        /// instance.
        /// </summary>
        protected void ActionButtonMovementClose(object sender, EventArgs args)
        {
            mainWindow.fixedController.Remove(this.fixedControllerButtonMovement);

            this.fixedControllerButtonMovement.Destroy();

            mainWindow.fixedController.Put(this.fixedControllerButtonConfig, 0, 0);
        }

        protected void ActionCopyStyleButton(object sender, EventArgs args)
        {
            CopyStyle();
        }

        protected void ActionPasteStyleButton(object sender, EventArgs args)
        {
            PasteStyle();
        }

        /// <summary>
        /// Clears the edit flag before saving, then restores DirectBarcode from
        /// OrigilalDirectBarcode.
        /// </summary>
        protected void ActionSavePage(object sender, EventArgs args)
        {
            this.FlagEditPage = false;
            SavePage(pageNumber);
	    IniFile.TerminalConfiguration.DirectBarcode = OrigilalDirectBarcode;
        }

        /// <summary>
        /// Page structure changes are refused while the current page has unsaved edits, with
        /// message 5012.
        /// </summary>
        protected void ActionNewPage(object sender, EventArgs args)
        {
            if (FlagEditPage)
            {
                MessageDG.ShowInfo(mainWindow, Localization.Language.Translate(5011), Localization.Language.Translate(5012));
                return;
            }

            NewPage();
        }

        protected void ActionRemovePage(object sender, EventArgs args)
        {
            if (FlagEditPage)
            {
                MessageDG.ShowInfo(mainWindow, Localization.Language.Translate(5011), Localization.Language.Translate(5012));
                return;
            }

            RemovePage();
        }

        protected void ActionDuplicatePage(object sender, EventArgs args)
        {
            if (FlagEditPage)
            {
                MessageDG.ShowInfo(mainWindow, Localization.Language.Translate(5011), Localization.Language.Translate(5012));
                return;
            }

            DuplicatePage();
        }
        #endregion

        /// <summary>
        /// Each navigation and grid action resets the auto-send timer first, so user activity
        /// delays automatic sending.
        /// </summary>
        protected void ActionChangePage(object sender, ButtonPressEventArgs args)
        {
            MainWindow.ResetAutoSendTimer();
            ChangePage();
        }

        /// <summary>
        /// Moves to the next page in ListOfPages and wraps to the first. For pages [3, 7, 9], page
        /// 7 loads 9 and page 9 gives index 2 ≥ 2, which loads page 3. A page not in the list also
        /// lands on the first page. Afterwards it leaves configuration mode and removes the config
        /// panel.
        /// </summary>
        protected void ActionNextPage(object sender, ButtonPressEventArgs args)
        {
            MainWindow.ResetAutoSendTimer();

            // On the FamixPlus page, paging is delegated to its own content, and the permission
            // check does not apply.
            if (pageNumber == GlobalVars.FamixPlus_PageNumber && _famixContent != null)
            {
                _famixContent.NextPage();
                return;
            }

            // Either the general configuration permission or the all menus permission is enough.
            if (!Function.ValidatePermission(mainWindow.GetCurrentEmployeeNumber(), Permission.ConfigurationGeral) &&
                !Function.ValidatePermission(mainWindow.GetCurrentEmployeeNumber(), Permission.AllMenus))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(347));
                return;
            }

            if (ListOfPages != null)
            {
                Int32 pagenumberList = 0;
                Int32 pagecountList = 0;
                Int32 lastpagecountList = ListOfPages.Count - 1;

                // Finds the current page's index. If the page is absent, the index ends equal to
                // ListOfPages.Count.
                foreach (Int32 numberPage in ListOfPages)
                {
                    if (numberPage == pageNumber)
                        break;

                    pagenumberList += 1;
                }

                if (ListOfPages.Count == 1)
                    LoadPage(ListOfPages[0]);

                // pagecountList is always 0 here, so this branch wraps to the first page.
                if (pagenumberList >= lastpagecountList)                    
                    LoadPage(ListOfPages[pagecountList]);   
                         
                else
                    LoadPage(ListOfPages[pagenumberList + 1]);

                this.buttonActivo = null;

                this.flagConfiguration = false;
                mainWindow.fixedController.Remove(this.fixedControllerButtonConfig);
            }
        }

        /// <summary>
        /// Mirror of ActionNextPage that wraps backwards. For pages [3, 7, 9], page 3 (index 0)
        /// loads 9 and page 9 loads 7. A page not in the list gets index Count and lands on the
        /// last page.
        /// </summary>
        protected void ActionPreviousPage(object sender, ButtonPressEventArgs args)
        {
            MainWindow.ResetAutoSendTimer();

            if (pageNumber == GlobalVars.FamixPlus_PageNumber && _famixContent != null)
            {
                _famixContent.PreviousPage();
                return;
            }

            if (!Function.ValidatePermission(mainWindow.GetCurrentEmployeeNumber(), Permission.ConfigurationGeral) &&
                 !Function.ValidatePermission(mainWindow.GetCurrentEmployeeNumber(), Permission.AllMenus))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(347));
                return;
            }

            if (ListOfPages != null)
            {
                var pagenumberList = 0;
                var pagecountList = 0;
                var lastpagecountList = ListOfPages.Count - 1;

                foreach (var numberPage in ListOfPages)
                {
                    if (numberPage == pageNumber)
                        break;

                    pagenumberList += 1;
                }

                if (ListOfPages.Count == 1)
                    LoadPage(ListOfPages[0]);

                if (pagenumberList == pagecountList) 
                    LoadPage(ListOfPages[lastpagecountList]);
                else
                    LoadPage(ListOfPages[pagenumberList - 1]);

                this.buttonActivo = null;

                this.flagConfiguration = false;
                mainWindow.fixedController.Remove(this.fixedControllerButtonConfig);
            }
        }

        /// <summary>
        /// Adds quantity on the current board for the current employee, as the ADICIONA command
        /// does.
        /// </summary>
        protected void ActionGridAddQuantity(object sender, ButtonReleaseEventArgs args)
        {
            MainWindow.ResetAutoSendTimer();

            ADICIONA(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
        }

        /// <summary>
        /// Deletes through APAGA, then applies the row index captured before the delete again so
        /// the selection stays near the same place. A negative index (no selection) leaves the grid
        /// as APAGA left it.
        /// </summary>
        protected void ActionGridRemoveQuantity(object sender, ButtonReleaseEventArgs args)
        {
            MainWindow.ResetAutoSendTimer();

            var lastSelection = dataGridListView.SelectedRow;

            APAGA(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());

            if (lastSelection > 0)
                dataGridListView.SelectedRow = lastSelection--;

            else if (lastSelection == 0)
                dataGridListView.SelectedRow = 0;
        }

        /// <summary>
        /// Sends the order for the current board and employee from this terminal, giving ENVIA the
        /// result of Db.CurrentDatabase.Clone() as its database.
        /// </summary>
        protected void ActionGridConfirm(object sender, ButtonReleaseEventArgs args)
        {
            ENVIA(Db.CurrentDatabase.Clone(), mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), false, false, IniFile.Terminal, null);
        }

        protected void ActionInformation(object sender, ButtonPressEventArgs args)
        {
            MOVMESA();
        }

        #region MenuPopup
        /// <summary>
        /// Builds the grid row context menu inside Gtk.Application.Invoke, so the widgets are
        /// created on the GTK main loop. It is an undecorated, non-modal window at the mouse. Each
        /// button destroys the window before running its action, so the menu never stays open
        /// behind a dialog the action opens.
        /// </summary>
        void dataGridListViewRowPopupMenu()
        {
            Gtk.Application.Invoke(delegate
            {
                // The first four entries forward command codes to this CommandReceiver. The last
                // shows details of the selected grid item.
                CommandReceiver cr = new CommandReceiver(mainWindow);
                Gtk.Window menuPopup = new Gtk.Window(Gtk.WindowType.Toplevel) { Decorated = false, WindowPosition = WindowPosition.Mouse, Modal = false, BorderWidth = 0 };

                Gtk.VBox vboxButtons = new Gtk.VBox(true, 0);

                var buttonEdit = new XDctrButtonWT(new Pixbuf(Constant.PathImageControls + "edit.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Localization.Language.Translate(33));
                buttonEdit.Clicked += delegate
                {
                    menuPopup.Destroy();
                    cr.ProcessStringCode("EDITA_LINHA");
                };
                vboxButtons.PackStart(buttonEdit, true, true, 0);

                var buttonChangeQuantity = new XDctrButtonWT(new Pixbuf(Constant.PathStyleImageIcon + "quantity.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Localization.Language.Translate(10302));
                buttonChangeQuantity.Clicked += delegate
                {
                    menuPopup.Destroy();
                    cr.ProcessStringCode("TROCA_QNT");
                };
                vboxButtons.PackStart(buttonChangeQuantity, true, true, 0);

                var buttonChangePrice = new XDctrButtonWT(new Pixbuf(Constant.PathStyleImageIcon + "price.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Localization.Language.Translate(10303));
                buttonChangePrice.Clicked += delegate
                {
                    menuPopup.Destroy();
                    cr.ProcessStringCode("TROCA_PRECO");
                };
                vboxButtons.PackStart(buttonChangePrice, true, true, 0);

                var buttonRemoveLine = new XDctrButtonWT(new Pixbuf(Constant.PathImageControls + "white_remove.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Localization.Language.Translate(2016));
                buttonRemoveLine.Clicked += delegate
                {
                    menuPopup.Destroy();
                    cr.ProcessStringCode("APAGA_LINHA");
                };
                vboxButtons.PackStart(buttonRemoveLine, true, true, 0);

                var buttonGridInformation = new XDctrButtonWT(new Pixbuf(Constant.PathImageControls + "configbutton.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30)), Localization.Language.Translate(14043));
                buttonGridInformation.Clicked += delegate
                {
                    menuPopup.Destroy();
                    ShowSelectedGridItem();
                };
                vboxButtons.PackStart(buttonGridInformation, true, true, 0);

                menuPopup.Add(vboxButtons);

                // Losing focus, for example by clicking elsewhere, closes the menu without running
                // any action.
                menuPopup.FocusOutEvent += delegate
                {
                    menuPopup.Destroy();
                };

                // Repositioned once after the window manager reports a state change; see
                // movepopupwindow.
                menuPopup.WindowStateEvent += movepopupwindow;

                menuPopup.ShowAll();
            });
        }

        /// <summary>
        /// Moves the popup once its frame extents are known (width &gt; 1). It then unsubscribes
        /// itself so later state changes do not move it again. With frame X=400, Y=300 and a
        /// 200x160 allocation, the window moves to (300, 380). Any exception is swallowed, and the
        /// window then stays where it opened.
        /// </summary>
        void movepopupwindow(object o, WindowStateEventArgs args)
        {
            try
            {
                if (o != null && o is Gtk.Window && args != null && args.Event != null && args.Event.Window != null)
                {
                    var eXt = args.Event.Window.FrameExtents;
                    if (args.Event.Window.FrameExtents.Width > 1)
                    {
                        var w = (Gtk.Window)o;
                        w.WindowStateEvent -= movepopupwindow;
                        w.Move(args.Event.Window.FrameExtents.X - (w.Allocation.Width / 2), args.Event.Window.FrameExtents.Y + (w.Allocation.Height / 2));
                    }
                }
            }
            catch { }
        }
        #endregion

        #region Move
        /// <summary>
        /// The move actions need a selected button and a loaded table and matrix. ButtonBO.Move
        /// takes the table and matrix by ref, so it may replace these fields. Each move marks the
        /// page as edited.
        /// </summary>
        public void ActionMoveLeft()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                this.FlagEditPage = true;

                ButtonBO.GetInstance().Move(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, MoveDirection.Left);
            }
        }

        public void ActionMoveUp()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                this.FlagEditPage = true;

                ButtonBO.GetInstance().Move(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, MoveDirection.Up);
            }
        }

        public void ActionMoveRight()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                this.FlagEditPage = true;

                ButtonBO.GetInstance().Move(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, MoveDirection.Right);
            }
        }

        public void ActionMoveDown()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                this.FlagEditPage = true;

                ButtonBO.GetInstance().Move(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, MoveDirection.Down);
            }
        }

        protected void OnButtonMoveLeftClicked(object sender, EventArgs e)
        {
            ActionMoveLeft();
        }

        protected void OnButtonMoveUpClicked(object sender, EventArgs e)
        {
            ActionMoveUp();
        }

        protected void OnButtonMoveRightClicked(object sender, EventArgs e)
        {
            ActionMoveRight();
        }

        protected void OnButtonMoveDownClicked(object sender, EventArgs e)
        {
            ActionMoveDown();
        }
        #endregion

        #region Resize
        /// <summary>
        /// The resize actions use the same guard and ref passing as the moves, then call
        /// UpdateButtonActivo after ButtonBO.Resize. They do not set FlagEditPage themselves.
        /// </summary>
        public void ActionDecreaseWidth()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                ButtonBO.GetInstance().Resize(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, ResizeButton.DecreaseWidth);

                UpdateButtonActivo();
            }
        }

        public void ActionIncreaseWidth()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                ButtonBO.GetInstance().Resize(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, ResizeButton.IncreaseWidth);

                UpdateButtonActivo();
            }
        }

        public void ActionDecreaseHeight()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                ButtonBO.GetInstance().Resize(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, ResizeButton.DecreaseHeight);

                UpdateButtonActivo();
            }
        }

        public void ActionIncreaseHeight()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                ButtonBO.GetInstance().Resize(this.buttonActivo, ref this.tableButtons, ref this.matrixButtons, ResizeButton.IncreaseHeight);

                UpdateButtonActivo();
            }
        }

        protected void OnButtonDecreaseWidthClicked(object sender, EventArgs e)
        {
            ActionDecreaseWidth();
        }

        protected void OnButtonIncreaseWidthClicked(object sender, EventArgs e)
        {
            ActionIncreaseWidth();
        }

        protected void OnButtonDecreaseHeightClicked(object sender, EventArgs e)
        {
            ActionDecreaseHeight();
        }

        protected void OnButtonIncreaseHeightClicked(object sender, EventArgs e)
        {
            ActionIncreaseHeight();
        }
        #endregion

        /// <summary>
        /// Creates a 300x150 vertical waiting dialog and keeps it in the dialog field, so
        /// DialogDestroy can close it later.
        /// </summary>
        public void ShowSpin()
        {
            var wdOptions = new WaitingDialogOptions();
            wdOptions.Width = 300;
            wdOptions.Height = 150;
            wdOptions.Orientation = ItemGroupOrientation.Vertical;

            dialog = new XDWaitingDialog(mainWindow, wdOptions);
        }

        /// <summary>
        /// Shows a modal, undecorated 300x150 message box centred on the screen and keeps it in
        /// dgMessage, so DialogDestroy can close it. A null or empty message shows the default text
        /// 2044.
        /// </summary>
        public void ShowMessage(String message = null)
        {
            dgMessage = new Dialog();

            dgMessage.Modal = true;
            dgMessage.TransientFor = mainWindow;
            dgMessage.TypeHint = WindowTypeHint.Dialog;

            dgMessage.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(150));

            var fixedMessage = new Fixed();
            dgMessage.VBox.Add(fixedMessage);

            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMessage, ViewUtils.scale(300), ViewUtils.scaleHeight(150));

            dgMessage.Decorated = false;
            dgMessage.Modal = true;
            dgMessage.Opacity = 50;
            dgMessage.WindowPosition = WindowPosition.CenterAlways;

            var font = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(10));

            var labelMessage = new Label();
            labelMessage.WidthRequest = ViewUtils.scale(300);

            labelMessage.Xalign = 0.5f;
            labelMessage.Name = "ShowMessageLabel";

            SkinUtilsUI.Font.SetLabelFont(labelMessage, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            if (string.IsNullOrEmpty(message))
                labelMessage.Text = Localization.Language.Translate(2044);
            else
                labelMessage.Text = message;

            fixedMessage.Put(labelMessage, 0, ViewUtils.scaleHeight(60));
            dgMessage.ShowAll();
        }

        /// <summary>
        /// Closes whichever of the message box and the waiting dialog were created. These fields
        /// are not cleared here.
        /// </summary>
        public void DialogDestroy()
        {
            if (dgMessage != null)
                dgMessage.Destroy();

            if (dialog != null)
                dialog.Destroy();
        }

        /// <summary>
        /// Each overload resolves its ids to a sale zone and a user and then calls the
        /// SetDisplayTypeSerie(SaleZoneAreaObjectBE, UserBE) overload. A failed lookup gives an
        /// empty new object, so that overload never receives null from here.
        /// </summary>
        public void SetDisplayTypeSerie(Int32 saleZoneAreaObjectId, UserBE user)
        {
            var saleZone = SaleZoneAreaObjectBO.GetInstance().DbSelect(saleZoneAreaObjectId);
            if (saleZone == null)
                saleZone = new SaleZoneAreaObjectBE();

            SetDisplayTypeSerie(saleZone, user);
        }

        public void SetDisplayTypeSerie(SaleZoneAreaObjectBE saleZone, Int32 userId)
        {
            // SingleOrDefault returns null when no employee has this id and throws if several do.
            var user = GlobalVars.GlobalListEmployee.SingleOrDefault(l => l.Id == userId);
            if (user == null)
                user = new UserBE();

            SetDisplayTypeSerie(saleZone, user);
        }

        /// <summary>
        /// Uses the given database context, or the current database when none is passed. Only ids
        /// greater than 0 are queried, so 0 or a negative id goes straight to an empty sale zone.
        /// </summary>
        public void SetDisplayTypeSerie(Int32 saleZoneAreaObjectId, Int32 userId, DbUniversal dbContext = null)
        {
            if (dbContext == null)
                dbContext = Db.CurrentDatabase;

            SaleZoneAreaObjectBE saleZone = null;
            if (saleZoneAreaObjectId > 0)
                saleZone = new SaleZoneAreaObjectBO(dbContext).DbSelect(saleZoneAreaObjectId);

            if (saleZone == null)
                saleZone = new SaleZoneAreaObjectBE();

            var user = GlobalVars.GlobalListEmployee.SingleOrDefault(l => l.Id == userId);
            if (user == null)
                user = new UserBE();

            SetDisplayTypeSerie(saleZone, user);
        }
    }
}
