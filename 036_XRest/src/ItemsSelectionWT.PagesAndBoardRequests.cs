/*
 * Manages the pages of button grids in the item-selection area, and loads a table's order lines
 * into the sales grid with totals, minimum-consumption charge, service tax and customer. Each page
 * is registered in three shared places: MainWindow.listMatrixBE (button matrix data),
 * MainWindow.GlobalPages (the GTK table keyed by page number) and ListOfPages (page numbers kept
 * in ascending order). Adding, removing and reloading a page update all three together. LoadPage
 * swaps the visible table inside fixedBackground and repoints tableButtons and matrixButtons,
 * which the copy, paste and button-config methods then act on through buttonActivo. The order
 * methods read current-order rows from a per-terminal temporary table and sent rows from
 * TmpDocumentsTables and pass them to documentController; the reloadTmpRequest flag tells
 * GetBoardRequests which of the two sources to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.GC.Widgets;
using RalnoRa.License;
namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Creates a page from a modal dialog. On OK it builds the grid and registers it in all
        /// three page collections, then asks whether to save. Answering No rolls the registration
        /// back with RemovePage(int) and returns to the initial page. The chosen number must not
        /// already be registered, because it is added to GlobalPages without a check.
        /// </summary>
        public void NewPage()
        {
            NewPageUI newPageDialog = new NewPageUI(Language.Translate(2200), mainWindow, Gtk.DialogFlags.DestroyWithParent);
            newPageDialog.Modal = true;
            int response = newPageDialog.Run();
            if (response == (int)Gtk.ResponseType.Ok)
            {
                AddAllEvents();

                this.Inicialize(newPageDialog.NumRows, newPageDialog.NumColumns, newPageDialog.PageNumber);

                MainWindow.listMatrixBE.Add(matrixButtons);
                MainWindow.GlobalPages.Add(newPageDialog.PageNumber, tableButtons);
                ListOfPages.Add(newPageDialog.PageNumber);
                // Re-sorting after every add keeps ListOfPages ascending, so page lists built from
                // it stay ordered.
                ListOfPages.Sort(delegate (int X, int Y)
                {
                    return X.CompareTo(Y);
                });
                this.SetPageNumber(newPageDialog.PageNumber);
                // This passes the field pageNumber, not the dialog value, so it relies on
                // SetPageNumber above having updated the field.
                mainWindow.SetPageNumber(pageNumber);

                if (MessageDG.ShowQuestionYesNo(mainWindow, Language.Translate(2200), Language.Translate(2116)) == MessageDG.MessageResponse.Yes)
                {
                    // SaveAll writes the whole matrix list, which now includes the new page's
                    // matrix.
                    SavePageDirectly(newPageDialog.PageNumber);
                }
                else
                {
                    RemovePage(newPageDialog.PageNumber);

                    this.LoadPage(GlobalVars.GlobalInitialPageNumber);
                    this.CloseButtonConfig();
                }


            }
        }

        /// <summary>
        /// Deletes the current page after a password-confirmed prompt. It then moves to another
        /// page, and either saves the change or restores the page from its XML files. Pages 1000 to
        /// 1100 inclusive are refused, except the FamixPlus page. For example, 1050 only shows a
        /// message, while 999 and 1101 go on to the prompt.
        /// </summary>
        public void RemovePage()
        {
            if (pageNumber >= 1000 && pageNumber <= 1100
                && pageNumber != GlobalVars.FamixPlus_PageNumber
                )
            {
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2058));
                return;
            }
            if (MessageDG.ShowQuestionYesNoWithConfirmation(
                mainWindow, Constant.ApplicationName,
                string.Format(Language.Translate(2000), pageNumber),
                Branding.CurrentBrand == null ? "xd" :
                    Branding.CurrentBrand.DefaultPassword, false) == MessageDG.MessageResponse.Yes)
            {
                // PageRemoved is recorded before anything changes, because the No branch below
                // needs it to reload and reopen the page after LoadPage has switched away.
                this.PageRemoved = this.pageNumber;
                MainWindow.listMatrixBE.Remove(this.matrixButtons);
                MainWindow.GlobalPages.Remove(this.pageNumber);
                ListOfPages.Remove(this.pageNumber);
                ListOfPages.Sort(delegate (int X, int Y)
                {
                    return X.CompareTo(Y);
                });
                if (this.pageNumber == GlobalVars.FamixPlus_PageNumber
                    && _famixContent != null)
                {
                    _famixContent = null;
                }

                // The code moves away from the removed page. If the initial page is the FamixPlus
                // page, or the removed page is the initial page, it goes to the employee page.
                // Otherwise it goes to the initial page. int.Parse throws if
                // GlobalEmployeePageNumber is not numeric.
                if (mainWindow.GetInitialPageNumber() == GlobalVars.FamixPlus_PageNumber)
                {
                    LoadPage(int.Parse(GlobalVars.GlobalEmployeePageNumber));
                }
                else if (this.pageNumber == mainWindow.GetInitialPageNumber())
                {
                    LoadPage(int.Parse(GlobalVars.GlobalEmployeePageNumber));
                }
                else
                {
                    this.LoadPage(mainWindow.GetInitialPageNumber());
                }

                if (MessageDG.ShowQuestionYesNo(mainWindow, Language.Translate(2073), Language.Translate(2116)) == MessageDG.MessageResponse.Yes)
                {
                    // Saving now persists the deletion, because the removed matrix is no longer in
                    // listMatrixBE when SaveAll writes it. this.pageNumber is read after LoadPage
                    // has run.
                    SavePageDirectly(this.pageNumber);
                }
                else
                {
                    // Declining the save re-reads the page from the XML files, re-registers it in
                    // the three collections, and shows it again.
                    ReloadTableAndMatrix(this.PageRemoved);
                    this.LoadPage(this.PageRemoved);
                }
                CloseButtonConfig();
            }
        }

        /// <summary>
        /// Loads one page's table and matrix from the two XML files, then registers them like a
        /// newly created page. LoadTable fills matrixButton through the ref argument. The page must
        /// not already be in GlobalPages.
        /// </summary>
        public void ReloadTableAndMatrix(int number)
        {
            ButtonMatrixBE matrixButton = null;
            string xmlButtonMatrixFileName = "POS_XML_BUTTON_MATRIX_BE.xml";
            string xmlButtonFileName = "POS_XML_BUTTON_BE.xml";
            Gtk.Table tableButton = PageBO.GetInstance().LoadTable(ref matrixButton, number, xmlButtonMatrixFileName, xmlButtonFileName, false);
            MainWindow.listMatrixBE.Add(matrixButton);
            MainWindow.GlobalPages.Add(number, tableButton);
            ListOfPages.Add(number);
            ListOfPages.Sort(delegate (int X, int Y)
            {
                return X.CompareTo(Y);
            });
        }

        /// <summary>
        /// Unregisters a page from the three collections without any prompt, navigation or save.
        /// The matrix is located by page number, because the caller may not hold a reference to it.
        /// </summary>
        public void RemovePage(int number)
        {
            MainWindow.listMatrixBE.Remove(PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, number));
            MainWindow.GlobalPages.Remove(number);
            ListOfPages.Remove(number);
            ListOfPages.Sort(delegate (int X, int Y)
            {
                return X.CompareTo(Y);
            });
        }

        /// <summary>
        /// Lets the user jump to a page by typing its number. The user needs at least one of two
        /// permissions: changing assigned area objects or remote connections.
        /// </summary>
        public void ChangePage()
        {
            if (!Function.ValidatePermission(mainWindow.GetCurrentEmployeeNumber(), Permission.ChangeAssignedAreaObject) &&
            !Function.ValidatePermission(mainWindow.GetCurrentEmployeeNumber(), Permission.RemoteConnections))
            {
                MessageDG.
                    ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(347));
                return;
            }

            // The starting value is overwritten inside the handler before it is ever read.
            int number = 100000000;
            EmployeeKeyboardWT opk = new EmployeeKeyboardWT(Language.Translate(4286), mainWindow);
            opk.Modal = true;
            // Convert.ToInt32 on a double rounds to the nearest integer, with ties going to the
            // even number, so 2.5 becomes 2. A result of 0 is ignored. Only numbers already in
            // ListOfPages are loaded.
            opk.OnOKClickedEvent += delegate (double Value)
            {
                number = Convert.ToInt32(Value);
                if (number != 0)
                {
                    if (ListOfPages.Contains(number))
                    {
                        LoadPage(number);
                    }
                    else
                    {
                        MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(2401));
                    }
                }
            };
        }

        /// <summary>
        /// Saves every page matrix, tagging the current one with the given number, then makes the
        /// page's buttons non-focusable. CloseButtonConfig runs only when SaveAll reports success.
        /// On failure the user gets a message and false is returned.
        /// </summary>
        public bool SavePage(int pageNumber)
        {
            matrixButtons.PageNumber = pageNumber;
            bool result = PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
            mainWindow.SetPageNumber(pageNumber);

            if (MainWindow.GlobalPages.ContainsKey(pageNumber))
            {
                // Only CustomButtonCC children are changed. Other widgets in the table keep their
                // focus setting.
                foreach (object child in MainWindow.GlobalPages[pageNumber].AllChildren)
                {
                    if (child is CustomButtonCC)
                    {
                        ((CustomButtonCC)child as Gtk.Widget).CanFocus = false;
                    }
                }
            }

            if (result)
            {
                this.CloseButtonConfig();
                return result;
            }

            MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2002));

            return result;
        }

        /// <summary>
        /// Shows a registered page and returns true, or false if it is unknown, refused, or throws.
        /// parameter is optional: when it parses as an integer, it selects the family or group for
        /// the Famix pages. The Famix charge page may be redirected, and the configuration page
        /// needs a logged-in employee with the config permission.
        /// </summary>
        public bool LoadPage(int pageNumber, string parameter = "")
        {
            if (!MainWindow.GlobalPages.ContainsKey(pageNumber))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2205));
                return false;
            }

            // The Famix dialog is hidden whenever another page is loaded, so it only stays visible
            // on the Famix charge page.
            if (this.famiXDG != null && pageNumber != (int)Pages.FamixChargePage)
            {
                this.famiXDG.HideAll();
            }

            if (famiXDG != null && pageNumber == (int)Pages.FamixChargePage)
            {
                // An integer parameter picks the families to show. Otherwise the terminal's
                // FamixInitialGroupId is used when it is greater than -1. With neither, the dialog
                // is shown without adding families.
                if (int.TryParse(parameter, out int famiglia))
                    famiXDG.AddFamilies(parameter);
                else if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.FamixInitialGroupId > -1)
                    famiXDG.AddFamilies(IniFile.TerminalConfiguration.FamixInitialGroupId.ToString());

                this.famiXDG.ShowAll();
            }
            // With no Famix dialog, and when FAMI_X(parameter) returns false, the request goes to
            // the employee page instead. Any value of 0 or less falls back to page 1, so "0" leads
            // to page 1.
            if (famiXDG == null && pageNumber == (int)Pages.FamixChargePage && !FAMI_X(parameter))
            {
                var gbp = int.Parse(GlobalVars.GlobalEmployeePageNumber);
                pageNumber = gbp > 0 ? gbp : 1;
            }

            try
            {
                bool result = true;

                if (pageNumber == (int)GlobalVars.GlobalConfigurationPageNumber)
                {
                    // Employee number 0 means nobody is logged in. Both refusals leave result
                    // false, so the current table stays on screen.
                    if (mainWindow.GetCurrentEmployeeNumber() == 0)
                    {
                        result = false;
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
                    }
                    else if (!Function.ValidatePermissionConfigPage(mainWindow.GetCurrentEmployeeNumber()))
                    {
                        result = false;
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(68),
                            GlobalVars.GlobalConfigurationPageNumber));
                    }
                }

                if (result)
                {
                    // The old table is detached before the new one is added, so only one page
                    // table is ever inside fixedBackground.
                    this.fixedBackground.Remove(this.tableButtons);

                    if (MainWindow.GlobalPages.ContainsKey(pageNumber))
                    {
                        this.tableButtons = MainWindow.GlobalPages[pageNumber];
                        this.matrixButtons = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, pageNumber);
                    }
                    else
                    {
                        pageNumber = GlobalVars.GlobalConfigurationPageNumber;
                        this.tableButtons = MainWindow.GlobalPages[pageNumber];
                        this.matrixButtons = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, pageNumber);
                    }
                    this.SetPageNumber(pageNumber);
                    mainWindow.SetPageNumber(pageNumber);

                    if (pageNumber == GlobalVars.FamixPlus_PageNumber)
                    {
                        // FamixContent is created once and reused. It is reinitialised with the
                        // parsed group id, or with a null group, on every visit.
                        if (_famixContent == null)
                            _famixContent = new FamixContent();
                        if (int.TryParse(parameter, out int groupId))
                            _famixContent.InitFamily(groupId);
                        else
                            _famixContent.InitFamily((ItemGroupBE)null);
                    }

                    this.fixedBackground.Add(this.tableButtons);

                    // The table is given a fixed 774 by 768 base size, scaled for the current
                    // screen.
                    this.tableButtons.SetSizeRequest(ViewUtils.scale(774), ViewUtils.scaleHeight(768));
                    this.tableButtons.ShowAll();
                    this.ShowAll();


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
        /// The dialog is shown with ShowAll rather than Run, so this method returns without waiting
        /// for it.
        /// </summary>
        public void DuplicatePage()
        {
            PageNumberUI numberDG = new PageNumberUI(Language.Translate(2403), mainWindow);
            numberDG.ShowAll();
        }

        /// <summary>
        /// Copies the initial page's matrix to pageTarget. The default of 1101 lies just outside
        /// the 1000 to 1100 range that RemovePage refuses.
        /// </summary>
        public void DuplicateFirstPage(int pageTarget = 1101)
        {
            ButtonMatrixBE matrix = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, GlobalVars.GlobalInitialPageNumber);
            PageBO.GetInstance().DuplicatePage(pageTarget, matrix);
        }

        public void CopyStyle()
        {
            // buttonStyle is replaced before the check. After a copy with no active button, it
            // holds a blank ButtonBE rather than the earlier style.
            buttonStyle = new ButtonBE();

            if (this.buttonActivo != null)
            {
                // Only appearance is copied: widget, size, alignment, font, image and style. Text,
                // position and item binding stay on the target.
                buttonStyle.Button = this.buttonActivo.Button;
                buttonStyle.Width = this.buttonActivo.Width;
                buttonStyle.Height = this.buttonActivo.Height;
                buttonStyle.Align = this.buttonActivo.Align;
                buttonStyle.AlignImage = this.buttonActivo.AlignImage;
                buttonStyle.FontColor = this.buttonActivo.FontColor;
                buttonStyle.FontDescription = this.buttonActivo.FontDescription;
                buttonStyle.Image = this.buttonActivo.Image;
                buttonStyle.Style = this.buttonActivo.Style;
            }
            else
            {
                MessageDG.ShowError(Language.Translate(2032), Language.Translate(2034));
            }
        }

        /// <summary>
        /// Applies the copied appearance to the active button and writes it back into the current
        /// matrix. Both buttonActivo and buttonStyle must be set.
        /// </summary>
        public void PasteStyle()
        {
            if (this.buttonActivo != null && buttonStyle != null)
            {
                this.FlagEditPage = true;
                // The widget is detached first, because the style overload may change or replace
                // buttonActivo.Button through the ref argument. The widget is then re-attached at
                // the same cells.
                this.tableButtons.Remove(this.buttonActivo.Button);

                CopyStyle(buttonStyle, ref this.buttonActivo);

                // UpdateById writes the changed button into matrixButtons, so a later save
                // persists the new style.
                ButtonBO.GetInstance().UpdateById(this.buttonActivo, ref this.matrixButtons);
                // Gtk.Table.Attach takes left, right, top and bottom attach positions. The cell
                // bounds are cast to uint, so they must not be negative.
                this.tableButtons.Attach(buttonActivo.Button, (uint)buttonActivo.Left, (uint)buttonActivo.Right,
                    (uint)buttonActivo.Top, (uint)buttonActivo.Bottom);
                this.tableButtons.ShowAll();
            }
            else
            {
                MessageDG.ShowError(Language.Translate(2033), Language.Translate(2035));
            }
        }

        public void CopyButton()
        {
            // As in CopyStyle, buttonCopy is replaced even when there is no active button.
            buttonCopy = new ButtonBE();

            if (this.buttonActivo != null)
            {
                // Unlike CopyStyle, this copies content and behaviour as well: position, text,
                // item, script, function, password and parameters. The Button widget reference is
                // shared with the source, not cloned.
                buttonCopy.Button = this.buttonActivo.Button;
                buttonCopy.Height = this.buttonActivo.Height;
                buttonCopy.Width = this.buttonActivo.Width;
                buttonCopy.Left = this.buttonActivo.Left;
                buttonCopy.Right = this.buttonActivo.Right;
                buttonCopy.Top = this.buttonActivo.Top;
                buttonCopy.Bottom = this.buttonActivo.Bottom;
                buttonCopy.Text = this.buttonActivo.Text;
                buttonCopy.ItemId = this.buttonActivo.ItemId;
                buttonCopy.Script = this.buttonActivo.Script;
                buttonCopy.Function = this.buttonActivo.Function;
                buttonCopy.Password = this.buttonActivo.Password;
                buttonCopy.FontDescription = this.buttonActivo.FontDescription;
                buttonCopy.FontColor = this.buttonActivo.FontColor;
                buttonCopy.Style = this.buttonActivo.Style;
                buttonCopy.Image = this.buttonActivo.Image;
                buttonCopy.Align = this.buttonActivo.Align;
                buttonCopy.AlignImage = this.buttonActivo.AlignImage;
                buttonCopy.Parameter = this.buttonActivo.Parameter;
                buttonCopy.ParameterPage = this.buttonActivo.ParameterPage;
            }
            else
            {
                MessageDG.ShowError(Language.Translate(2032), Language.Translate(2034));
            }
        }

        /// <summary>
        /// Adds the copied button to the current page, resized to one grid cell of that page. The
        /// current matrix must have non-zero Rows and Columns, because both are divisors here.
        /// </summary>
        public void PasteButton()
        {
            if (buttonCopy != null)
            {

                int width, height;
                if (ViewUtils.scaleSizeWidth == 0)
                {
                    // Unscaled, the cell width is the window width minus a 250-pixel side area,
                    // divided by the column count. A 1024-wide window with 4 columns gives 774 / 4
                    // = 193 after integer division.
                    width = (mainWindow.Allocation.Width - 250) / matrixButtons.Columns;
                }
                else
                {
                    // In scaled mode, the 250 margin is scaled to screen units, and the result is
                    // converted back to base units with scaleBase.
                    width = ViewUtils.scaleBase(((mainWindow.Allocation.Width - ViewUtils.scale(250)) / matrixButtons.Columns));
                }
                if (ViewUtils.scaleSizeHeight == 0)
                {
                    // Unscaled height uses the full window height, so 768 / 6 rows = 128.
                    height = mainWindow.Allocation.Height / matrixButtons.Rows;
                }
                else
                {
                    height = ViewUtils.scaleBaseHeight((mainWindow.Allocation.Height / matrixButtons.Rows));
                }
                // Table spacing is taken off both sides of the cell, so adjacent buttons do not
                // overlap the gap.
                width -= Convert.ToInt32(Constant.TableSpacing);
                height -= Convert.ToInt32(Constant.TableSpacing);
                buttonCopy.Width = width;
                buttonCopy.Height = height;
                // The copy is retargeted to the page currently shown. Its Left, Right, Top and
                // Bottom still hold the source button's values.
                buttonCopy.PageNumber = pageNumber;

                this.FlagEditPage = true;

                ButtonBO.GetInstance().AddButtonOnPage(buttonCopy, ref this.tableButtons, ref this.matrixButtons);

                this.tableButtons.ShowAll();
            }
            else
            {
                MessageDG.ShowError(Language.Translate(2033), Language.Translate(2035));
            }
        }

        /// <summary>
        /// Opens the option dialog for the active button. It does nothing when there is no active
        /// button, table or matrix.
        /// </summary>
        public void OpenButtonConfig()
        {
            if (this.buttonActivo != null && this.tableButtons != null && this.matrixButtons != null)
            {
                bool flagGoConfigButton = true;

                string passwordValue = buttonActivo.Password;
                // A button with a password needs a correct entry in a modal PasswordUI. Cancelling
                // destroys that dialog and skips the configuration.
                if (!string.IsNullOrEmpty(passwordValue))
                {
                    flagGoConfigButton = false;
                    PasswordUI dialog = new PasswordUI(passwordValue, Language.Translate(2450), mainWindow, Gtk.DialogFlags.DestroyWithParent);
                    dialog.Modal = true;
                    int response = dialog.Run();
                    if (response == (int)Gtk.ResponseType.Ok)
                    {
                        flagGoConfigButton = true;
                    }
                    else
                    {
                        dialog.Destroy();
                    }
                }

                if (flagGoConfigButton)
                {
                    // The dialog receives this instance and is stored in dialogOptionButton.
                    dialogOptionButton = new OptionButtonUI(this, Language.Translate(2100), mainWindow,
                        Gtk.DialogFlags.Modal);

                    dialogOptionButton.ShowAll();
                }
            }
        }

        /// <summary>
        /// A quiet version of SavePage: it ignores SaveAll's result and shows no message. It does
        /// not touch button focus or call CloseButtonConfig.
        /// </summary>
        public void SavePageDirectly(int pageNumber)
        {
            matrixButtons.PageNumber = pageNumber;
            PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
            mainWindow.SetPageNumber(pageNumber);
        }

        /// <summary>
        /// Rebuilds the sales grid and totals for a board. It reads the terminal's temporary rows
        /// when reloadTmpRequest is set, and the sent rows otherwise. It then works out the
        /// minimum-consumption charge, the service tax shown, and the board's customer. Without
        /// dbContext, it uses the current database directly. Exceptions are logged and rethrown.
        /// </summary>
        public void GetBoardRequests(int boardNumber, bool isFconta, DbUniversal dbContext = null)
        {
            if (dbContext == null)
                dbContext = Db.CurrentDatabase;

            try
            {
                decimal minConsumptionWhithoutTaxes = 0;
                decimal minConsumption = 0;
                // Totals and global discounts are reset first, so a board with no rows shows zero
                // instead of the previous board's values.
                totalPriceValue = 0;
                totalTaxesValue = 0;
                GlobalVars.GlobalDiscountValue = 0;
                GlobalVars.GlobalDiscountPercentage = 0;

                if (IniFile.TerminalConfiguration.ShowFacObs)
                {
                    // The observations dialog is only constructed here; no reference is kept.
                    new DocumentsHeadersObsDG(mainWindow, boardNumber, "");
                }

                #region New Methods

                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(dbContext);

                // The per-terminal table name ends with the terminal number, for example
                // "TmpDocumentsBodys3" for terminal 3.
                List<DocumentBodyBE> boardBeList = reloadTmpRequest ?
                    salesDocumentProvider.GetAllDocumentBody("TmpDocumentsBodys" + IniFile.Terminal.ToString(), boardNumber, null)
                    : salesDocumentProvider.GetAllDocumentBody("TmpDocumentsTables", boardNumber, null);


                List<DocumentBodyBE> TmpDocumentsBodys;

                TmpDocumentsBodys = new DocumentBodyBO(dbContext).GetDocumentsBodyMountList(boardBeList);

                TmpDocumentsBodys = MenuManager.ReorderMenuItemsWithObservations(TmpDocumentsBodys);

                if (TmpDocumentsBodys != null && TmpDocumentsBodys.Count > 0)
                {
                    GlobalVars.GlobalDiscountPercentage = TmpDocumentsBodys.GetDiscountValue();
                }

                if (reloadTmpRequest)
                {
                    // The flag is cleared before loading, so it only affects this one call.
                    reloadTmpRequest = false;
                    documentController.LoadCurrentOrder(TmpDocumentsBodys, dbContext, true);
                }
                else
                {
                    documentController.LoadSentOrders(TmpDocumentsBodys, dbContext);
                }

                dataGridListView.ModifyList(documentController.GetList());
                // totalPriceValue comes from the controller's VirtualTotal, not from summing the
                // raw rows.
                totalPriceValue = documentController.VirtualTotal;

                decimal currentChargeTotal = 0;

                SeriesDiscountBE card = new SeriesDiscountBE();
                var saleZoneAreaObjectBeza = new SaleZoneAreaObjectBO(dbContext).DbSelect(boardNumber);
                // The minimum-consumption card comes from the area object when it has a card
                // series. Otherwise it is looked up by board number.
                if (saleZoneAreaObjectBeza != null && saleZoneAreaObjectBeza.CardSerieId > 0)
                {
                    Function.VerifyMinimumPrice(saleZoneAreaObjectBeza, ref card);
                }
                else
                {
                    Function.VerifyMinimumPrice(boardNumber, ref card);
                }

                decimal notPriceValueItems = Function.GetTotalNotMinimum(boardBeList);
                // The charge is the minimum consumption minus what counts towards it. Items
                // excluded from the minimum are taken out first. Example: a minimum of 50, a total
                // of 42 and 2 in excluded items gives 50 - 40 = 10. A negative result is clamped
                // to 0.
                currentChargeTotal = card.MinConsumption - (totalPriceValue - notPriceValueItems);
                currentChargeTotal = currentChargeTotal > 0 ? currentChargeTotal : 0;

                minConsumptionWhithoutTaxes = currentChargeTotal;
                minConsumption = card.MinConsumption;

                minConsumptionValue = Function.CalculateMinimumConsumptionValue(card);

                // The charge is hidden when consumption display is off or the discount is 100%.
                // minConsumptionWhithoutTaxes keeps the computed value for the information panel.
                if (!IniFile.TerminalConfiguration.ShowConsumption
                    || GlobalVars.GlobalDiscountPercentage == 100)
                {
                    currentChargeTotal = 0;
                }
                MoveTableHeaders();
                if (isFconta)
                {
                    // For isFconta the shown total is the raw total, set only when it is non-zero.
                    // The normal path adds the charge and subtracts non-fiscal advances, for
                    // example 42 + 10 - 5 = 47.
                    if (totalPriceValue != 0)
                    {
                        SetTotalValue(totalPriceValue);
                    }
                }
                else
                {
                    SetTotalValue(totalPriceValue + currentChargeTotal - documentController.TotalNonFiscalAdvance);
                }
                if (isFconta)
                {
                    if (totalPriceValue != 0)
                    {
                        SetSubTotalAndServices(totalPriceValue, true, dbContext);
                    }
                }
                else
                {
                    SetSubTotalAndServices(totalPriceValue, true, dbContext);
                }

                // && binds tighter than ||. The panel is filled when there are lines, or when the
                // displayed total differs from zero in both currency mask forms.
                if (documentController.Count > 0
                    || GetTotalValue() != string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", 0)
                    && GetTotalValue() != string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", 0)
                    )
                {
                    // Boards with service tax cancelled or suspended pass 0 for both the
                    // service-tax rate and the service-tax amount.
                    if (saleZoneAreaObjectBeza != null
                        && (saleZoneAreaObjectBeza.ServiceTxCanceled || saleZoneAreaObjectBeza.ServiceTxSuspended))
                    {
                        Function.SetInformation(documentController.SubTotal, documentController.TotalTaxes,
                        documentController.HeaderDiscount, GlobalVars.GlobalDiscountPercentage,
                        minConsumptionWhithoutTaxes, minConsumption,
                        0, 0, documentController.ItemsCount);
                    }
                    else
                    {
                        // A forced service-tax amount is turned into a percentage of
                        // VirtualSubTotal, for example 5 on 50 gives 10, or 0 when the subtotal is
                        // 0. Otherwise the rate is 0 when service tax is not calculated. If it is
                        // calculated, the forced rate is used unless it is -1, in which case the
                        // global rate applies.
                        decimal serviceTaxValue = GlobalVars.ForcedServiceTaxValue != -1 ?
                            documentController.VirtualSubTotal == 0 ? 0 : GlobalVars.ForcedServiceTaxValue * 100 / documentController.VirtualSubTotal
                            :!GlobalVars.GlobalCalculateServiceTax ? 0 :
                            GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax;
                        decimal serviceTaxTranslatedToMoney = documentController.VirtualTotalServiceTax;

                        Function.SetInformation(documentController.SubTotal, documentController.TotalTaxes,
                            documentController.HeaderDiscount, GlobalVars.GlobalDiscountPercentage,
                            minConsumptionWhithoutTaxes, minConsumption, serviceTaxValue, serviceTaxTranslatedToMoney, documentController.ItemsCount);
                    }
                }
                else
                {
                    Function.SetInformation("");
                }
                #region CustomerCard
                // Chooses the customer. A board with no stored customer key (null area object, ""
                // or "0") may be matched through customer cards. A stored key is applied when
                // needed. All other cases reset to customer "0".
                if (boardNumber > 0
                    && (saleZoneAreaObjectBeza == null || saleZoneAreaObjectBeza.CustomerKeyId == "" || saleZoneAreaObjectBeza.CustomerKeyId == "0"))
                {
                    if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.SaveCustomerOnTables && SolroMex.XDProgram == XDProg.Restaurante)
                    {
                        // A card field holding ';' is split and matched per board number, so
                        // "12;14" matches board 14. Without ';', it must equal the board number
                        // exactly. CustomerCardNumber is tried next.
                        var customerAssigned = GlobalVars.GlobalListEntity.Find(o => o.CustomerCard.Contains(";")
                            ? o.CustomerCard.ToUpper().Trim().Split(';').Contains(boardNumber.ToString())
                            : o.CustomerCard == boardNumber.ToString());
                        if (customerAssigned == null)
                        {
                            customerAssigned = GlobalVars.GlobalListEntity.Find(o => o.CustomerCardNumber == boardNumber);
                        }
                        if (customerAssigned != null)
                        {
                            MainWindow.SetCustomer(customerAssigned.KeyId, dbContext);
                        }
                        else
                        {
                            MainWindow.SetCustomer("0", dbContext);
                        }
                    }
                    else
                    {
                        MainWindow.SetCustomer("0", dbContext);
                    }
                }
                else if (saleZoneAreaObjectBeza != null && !string.IsNullOrEmpty(saleZoneAreaObjectBeza.CustomerKeyId) && IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.SaveCustomerOnTables)
                {
                    // When the stored customer is already current, the entity is reloaded from the
                    // dictionary or the database and only the label is refreshed. This picks up
                    // changed customer data without a full SetCustomer.
                    if (GlobalVars.GlobalCustomer?.KeyId != saleZoneAreaObjectBeza.CustomerKeyId)
                    {
                        MainWindow.SetCustomer(saleZoneAreaObjectBeza.CustomerKeyId, dbContext);
                    }
                    else
                    {
                        if (GlobalVars.GlobalDictionaryEntities.TryGetValue(saleZoneAreaObjectBeza.CustomerKeyId, out Entity actualEntity))
                            GlobalVars.GlobalCustomer = actualEntity;
                        else
                            GlobalVars.GlobalCustomer = new EntityProvider(dbContext).Get(saleZoneAreaObjectBeza.CustomerKeyId);
                        MainWindow.SetCustomerLabel(GlobalVars.GlobalCustomer);
                    }
                }
                else if (saleZoneAreaObjectBeza != null && !string.IsNullOrEmpty(saleZoneAreaObjectBeza.CustomerKeyId) && (!GlobalVars.GlobalDictionaryEntities.TryGetValue(saleZoneAreaObjectBeza.CustomerKeyId, out Entity storedCustomer) || !EntityDiscounts.AreTheSameFor(GlobalVars.GlobalCustomer, storedCustomer)))
                {
                    MainWindow.SetCustomer(saleZoneAreaObjectBeza.CustomerKeyId, dbContext);
                }
                else
                {
                    MainWindow.SetCustomer("0", dbContext);
                }
                #endregion

                #endregion
                // Events are refreshed and the auto-send timer restarted only after the grid,
                // totals and customer are all set.
                documentController.RefreshEvents();
                MainWindow.ResetAutoSendTimer();

                
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
            
        }

        /// <summary>
        /// Moves the price header with the list length and the width of the quantity label text.
        /// With more than 11 lines and a quantity label of 4 characters or fewer, it sits at x 180.
        /// In every other case it sits at x 195. The height is always 113, all scaled.
        /// </summary>
        public void MoveTableHeaders()
        {
            if (documentController.Count > 11)
            {
                if (lblQuantity.LabelProp.Length <= 4)
                {
                    mainWindow.fixedController.Move(lblPrice, ViewUtils.scale(180), ViewUtils.scaleHeight(113));
                }
                else
                {
                    mainWindow.fixedController.Move(lblPrice, ViewUtils.scale(195), ViewUtils.scaleHeight(113));
                }
            }
            else
            {
                mainWindow.fixedController.Move(lblPrice, ViewUtils.scale(195), ViewUtils.scaleHeight(113));
            }
        }

        /// <summary>
        /// Restores a pending order from this terminal's temporary table. The board and employee
        /// come from its first row. The sent orders for that board are loaded into the grid, and
        /// the board is then selected with reloadTmpRequest set. With no pending rows, the grid
        /// configuration is hidden.
        /// </summary>
        public void ReloadRequest()
        {
            try
            {
                #region New

                totalPriceValue = 0;

                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();

                // Cancellation rows are deleted before reading, so they are left out of both the
                // total and the reload.
                DocumentBodyBO.GetInstance().DeleteAllCancellation("TmpDocumentsBodys" + IniFile.Terminal.ToString());

                var boardBeList = salesDocumentProvider.GetAllTableDocuments(
                    "TmpDocumentsBodys" + IniFile.Terminal.ToString(), 0, false);
                List<DocumentBodyBE> TmpDocumentsBodys = new List<DocumentBodyBE>();

                if (boardBeList != null && boardBeList.Count != 0)
                {
                    foreach (DocumentBodyBE tmp in boardBeList)
                    {
                        // The total shown is the sum of the terminal rows' Total values, not the
                        // controller's total.
                        totalPriceValue += tmp.Total;
                    }

                    // All rows are assumed to belong to one board and one employee, so the first
                    // row supplies both.
                    int boardNumber = boardBeList[0].SaleZoneAreaObjectId;
                    int currentEmployeeId = boardBeList[0].CreationUserId;

                    DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(boardBeList);

                    var boardMenuBeList = salesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", boardNumber, false);

                    TmpDocumentsBodys = DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(boardMenuBeList);

                    documentController.LoadSentOrders(TmpDocumentsBodys, Db.CurrentDatabase);
                    documentController.SaveGrandValues();

                    MoveTableHeaders();

                    mainWindow.SetStartRequest(true);

                    SetTotalValue(totalPriceValue);
                    SetSubTotalAndServices(totalPriceValue, true, Db.CurrentDatabase);

                    mainWindow.SetEmployeeNumber(currentEmployeeId, true, null);

                    // The flag is set only for the SetBoardNumber call. It is cleared right after,
                    // and again in the catch, so it never stays set after this method.
                    reloadTmpRequest = true;
                    mainWindow.SetBoardNumber(boardNumber, false, true, null);
                    reloadTmpRequest = false;
                }
                else
                {
                    this.ShowGridConfigurations(false);
                }
                #endregion
            }
            catch (Exception exp)
            {
                reloadTmpRequest = false;
                throw exp;
            }
        }

        /// <summary>
        /// Re-opens the board in GlobalBoardNumber from this terminal's temporary rows. It sets the
        /// employee without the flag ReloadRequest passes, and selects the board with
        /// reloadTmpRequest set. It returns early when there are no rows.
        /// </summary>
        public void ReloadOrdersForGlobalTable()
        {
            List<DocumentBodyBE> boardBeList = new SalesDocumentProvider().
                GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal.ToString(), GlobalVars.GlobalBoardNumber, false);

            if (boardBeList == null || boardBeList.Count == 0)
                return;

            int boardNumber = boardBeList[0].SaleZoneAreaObjectId;
            int currentEmployeeId = boardBeList[0].CreationUserId;

            mainWindow.SetEmployeeNumber(currentEmployeeId, false, null);

            reloadTmpRequest = true;
            mainWindow.SetBoardNumber(boardNumber, false, true, null);
            reloadTmpRequest = false;
            this.ShowGridConfigurations(true);
        }

        /// <summary>
        /// Loads both sent and current rows for a table into the controller, updates totals and the
        /// board label, and marks the board for exclusive use on this terminal. Without dbContext,
        /// it works on a clone of the current database. Exceptions are logged and rethrown.
        /// </summary>
        public void ReloadAirMenuRequest(int tableNumber, DbUniversal dbContext = null)
        {
            try
            {
                #region New

                if (dbContext == null)
                {
                    dbContext = Db.CurrentDatabase.Clone();
                }
                DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbContext);
                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(dbContext);

                documentBodyBO.DeleteAllCancellation("TmpDocumentsBodys" + IniFile.Terminal.ToString());

                List<DocumentBodyBE> TmpDocumentsBodysEnv = salesDocumentProvider.GetAllTableDocuments(
                        "TmpDocumentsBodys" + IniFile.Terminal.ToString(), tableNumber, false);
                TmpDocumentsBodysEnv = documentBodyBO.GetDocumentsBodyMountList(TmpDocumentsBodysEnv);

                List<DocumentBodyBE> TmpDocumentsBodysSEn = salesDocumentProvider.GetAllTableDocuments(
                        "TmpDocumentsTables", tableNumber, false);
                TmpDocumentsBodysSEn = documentBodyBO.GetDocumentsBodyMountList(TmpDocumentsBodysSEn);

                // Sent orders are loaded before the current order, so the controller holds both
                // when the grid is refreshed.
                documentController.LoadSentOrders(TmpDocumentsBodysSEn, dbContext);
                documentController.LoadCurrentOrder(TmpDocumentsBodysEnv, dbContext, false);
                dataGridListView.ModifyList(documentController.GetList());

                if (documentController.Count > 0)
                {
                    MoveTableHeaders();

                    mainWindow.SetStartRequest(true);

                    SetTotalValue(documentController.VirtualTotal);

                    // Here the subtotal passed in is the controller's SubTotal, where
                    // ReloadRequest passes the summed total.
                    SetSubTotalAndServices(documentController.SubTotal, true, dbContext);
                }
                else
                {
                    this.ShowGridConfigurations(false);
                }

                if (SolroMex.XDProgram == XDProg.GastroBar
                    || SolroMex.XDProgram == XDProg.Restaurante
                    || SolroMex.XDProgram == XDProg.Hotel)
                {
                    // The label is set only for the GastroBar, Restaurante and Hotel programs. The
                    // delivery board shows translated text in place of its number.
                    mainWindow.labelBoardNumber.LabelProp = tableNumber.ToString();
                    if (tableNumber == DeliveryBoardNumber)
                    {
                        mainWindow.labelBoardNumber.Text = Language.Translate(20162);
                    }
                }

                // GlobalBoardNumber is set before the board is marked, so the marking and later
                // reads of the global refer to the same table.
                GlobalVars.GlobalBoardNumber = tableNumber;
                new TableManager(dbContext).MarkBoardExclusivityIfLocksAreEnabled(tableNumber,
                    IniFile.Terminal, true, 0, true);
                mainWindow.fixedController.ShowAll();

                #endregion
            }
            catch (Exception exp)
            {
                Log.Write(exp);
                throw;
            }
        }
    }
}
