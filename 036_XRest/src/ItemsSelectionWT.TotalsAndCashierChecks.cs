/*
 * Supports the item-selection screen: it shows totals, frees boards, clears the order grid, shows
 * or hides the barcode entry and makes sure open cashier sessions are closed. The totals go
 * through the SetTotalValue overloads. The decimal overloads format the amount with the current
 * currency mask. The text overloads also call SetDisplayTypeSerie for the current board and
 * employee. CloseCard saves the board as free and then resets the total label and board number, in
 * that order. The cashier checks choose a predicate from configuration, and ValidateCashiers keeps
 * filtering GlobalListBusinessAccount with it until no matching open session remains or the user
 * declines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
        /// <summary>
        /// When no employee is logged in (GlobalEmployeeNumber is 0), the employee page is loaded
        /// and "OpenTables" is stored as the main window's RedirectMethod. Otherwise the terminal's
        /// BoardType chooses between the simple board selection and the RVC screen.
        /// </summary>
        public void OpenTables()
        {
            if (GlobalVars.GlobalEmployeeNumber == 0)
            {
                // int.Parse throws if GlobalEmployeePageNumber is not numeric text.
                LoadPage(int.Parse(GlobalVars.GlobalEmployeePageNumber), "");
                mainWindow.RedirectMethod = "OpenTables";
            }
            else
            {
                if (IniFile.TerminalConfiguration.BoardType == "simple")
                    mainWindow.ShowBoardSelectionWT("0");
                else
                    mainWindow.ShowRVC();
            }
        }

        /// <summary>
        /// Resets a board to the free state with a zero total and saves it. If no record exists for
        /// boardNumber, a new one is created and saved with the extra true argument. Afterwards the
        /// total label shows translated message 12292 at font size 20, and the main window's board
        /// number is set to 0.
        /// </summary>
        public void CloseCard(int boardNumber, DbUniversal dbContext)
        {
            SaleZoneAreaObjectBE boardBEClose = new SaleZoneAreaObjectBE();
            SaleZoneAreaObjectProvider provider = new SaleZoneAreaObjectProvider(dbContext);
            boardBEClose = provider.Get(boardNumber);
            if (boardBEClose != null)
            {
                // Description is the board number as text, so board 12 is saved with the
                // description "12". SaleZoneAreaId is always 1 here.
                boardBEClose.Id = boardNumber;
                boardBEClose.Description = boardNumber + "";
                boardBEClose.SaleZoneAreaId = 1;
                boardBEClose.Terminal = IniFile.Terminal;
                boardBEClose.Status = Convert.ToInt32(BoardStatus.Free);
                boardBEClose.Total = new Decimal(0.00);
                boardBEClose.SubTotalReference = "";
                boardBEClose.InvoiceObs = "";
                boardBEClose.CustomerKeyId = "";
                boardBEClose.SaleZoneAreaObjectId1 = 0;
                boardBEClose.SaleZoneAreaObjectId2 = 0;
                DataOperationsManager.Save(provider, boardBEClose);
            }
            else
            {
                // In this branch InvoiceObs and the two linked object ids are not assigned, so
                // they keep whatever the constructor gives them.
                boardBEClose = new SaleZoneAreaObjectBE();
                boardBEClose.Id = boardNumber;
                boardBEClose.Description = boardNumber + "";
                boardBEClose.SaleZoneAreaId = 1;
                boardBEClose.Terminal = IniFile.Terminal;
                boardBEClose.Status = Convert.ToInt32(BoardStatus.Free);
                boardBEClose.Total = new Decimal(0.00);
                boardBEClose.SubTotalReference = "";
                boardBEClose.CustomerKeyId = "";
                DataOperationsManager.Save(provider, boardBEClose, true);
            }
            SetTotalValue(Language.Translate(12292), 20, dbContext);
            mainWindow.SetBoardNumber(0, false, true, dbContext);
        }

        public void ClearTableArrow()
        {
            // Same as calling the overload with true, so the information panel is also cleared.
            ClearTableArrow(true);
        }

        public void ClearTableArrow(bool clearInformation)
        {
            // The grid is removed from the fixed container before it is rebound and put back at
            // the same scaled position (0, 136). A GTK widget can have only one parent, so it
            // cannot be put back while still attached.
            mainWindow.fixedController.Remove(dataGridListView);
            documentController.Clear();
            dataGridListView.ModifyList(documentController.GetList());
            dataGridListView.ReConnectData();
            MoveTableHeaders();
            mainWindow.fixedController.Put(dataGridListView, ViewUtils.scale(0), ViewUtils.scaleHeight(136));
            ShowGridConfigurations(false);
            // Passing false keeps the current information-panel text while the grid is still
            // emptied.
            if (clearInformation)
            {
                Function.SetInformation("");
            }
            // Clears any pending keyboard input and the barcode text. The box is hidden here as
            // well, although SetBarcodeBoxText with an empty string already hides it.
            mainWindow.keyboardMapper.ClearString();
            SetBarcodeBoxText(string.Empty);
            SetBarcodeBoxVisible(false);
        }

        public void SetPageNumber(int pageNumber)
        {
            // When switching to the employee page, the page being left is saved in
            // pageNumberEmployee before pageNumber is overwritten. For example, going from page 5
            // to the employee page stores 5.
            if (pageNumber == Convert.ToInt32(GlobalVars.GlobalEmployeePageNumber))
            {
                pageNumberEmployee = this.pageNumber;
            }

            this.pageNumber = pageNumber;
            labelPageNumber.LabelProp = pageNumber.ToString();
        }

        public void SetTotalValue(decimal total)
        {
            // Calls the full overload with no series, document, board or user information.
            SetTotalValue(total, 0, 0, "", null, null);
        }

        public void SetTotalValue(decimal total, int serieId, int documentNumber,
        string documentShortDescription, SaleZoneAreaObjectBE boardBE, UserBE currentUser)
        {
            // The font shrinks by one point for every character beyond 8 in the formatted total,
            // and there is no lower bound. A 12-character string gives 22 - 4 = 18.
            int fontSize = 22;
            string strDataTotal = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total);
            if (strDataTotal.Length > 8)
            {
                fontSize -= strDataTotal.Length - 8;
            }
            Pango.FontDescription font = Function.GetFont(fontSize);
            labelTotalValue.ModifyFont(font);
            SkinUtilsUI.Font.SetLabelFontColor(labelTotalValue, "");
            labelTotalPrice.Text = strDataTotal;
            labelSeries.Text = string.Empty;
            // In the sales-by-account product, when a minimum consumption is set and the total
            // lies between 0 and that minimum inclusive, the large label shows the minimum
            // instead. For example, with a minimum of 50 and a total of 30, labelTotalValue shows
            // 50 and labelTotalPrice shows 30.
            if (SolroMex.XDProduct == RalnoRa.License.XDProducts.SalesByAccount &&
                minConsumptionValue > decimal.Zero && total >= decimal.Zero &&
                total <= minConsumptionValue)
            {
                labelTotalValue.Text = minConsumptionValue.ToString(GlobalVars.GlobalActualCurrency.MaskCurrency(false, true));
            }
            else
            {
                labelTotalValue.Text = strDataTotal;
            }
        }

        public void SetTotalValue(string msg, int fontSize = 22, DbUniversal dbContext = null)
        {
            // With no context given, the current database is used for the series display.
            if (dbContext == null)
            {
                dbContext = Db.CurrentDatabase;
            }

            // Text messages are drawn in the skin's font colour, unlike the decimal overload,
            // which sets the label colour through SkinUtilsUI.
            SetTotalValue(dbContext, msg, SkinBO.GetInstance().SkinBE.SkinFontColor, fontSize);
        }

        private void SetTotalValue(DbUniversal dbContext, string msg, Gdk.Color color, int fontSize)
        {
            Pango.FontDescription font = Function.GetFont(fontSize);
            labelTotalValue.ModifyFont(font);
            labelTotalPrice.Text = msg;
            labelTotalPrice.ModifyFg(Gtk.StateType.Normal, color);
            // labelSeries is emptied before SetDisplayTypeSerie is called for the current board
            // and employee. Both labels end up with the same message and colour.
            labelSeries.Text = "";
            SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, dbContext);
            labelTotalValue.Text = msg;
            labelTotalValue.ModifyFg(Gtk.StateType.Normal, color);
        }

        public void SetSubTotalAndServices(decimal total, bool show, DbUniversal dbContext)
        {
            decimal valueService = 0, valueTotal = 0;
            // The service amount is calculated only for Brazil. If the current board's service tax
            // is cancelled or suspended, the method returns before any label is touched.
            if (GlobalVars.GlobalIsBrazil)
            {
                var boardBE = new SaleZoneAreaObjectBO(dbContext).DbSelect(GlobalVars.GlobalBoardNumber);
                if (boardBE != null)
                {
                    if (boardBE.ServiceTxCanceled || boardBE.ServiceTxSuspended)
                    {
                        return;
                    }
                }
                // The service tax is calculated from the document lines when there is no delivery
                // dialog or when delivery service tax is enabled. Otherwise the service amount is
                // zero.
                if (DeliveryModuleDG == null || GlobalVars.GlobalDeliveryServiceTax)
                {
                    valueService = new DocumentBodyBO(dbContext).CalculateServiceTax(documentController.GetList(), false, false, false);
                }
                else
                {
                    valueService = 0;
                }
                // The tiny amount added keeps valueTotal from being exactly zero in this branch.
                // With total 0 and service 0, valueTotal is 0.000000001, so the zero check below
                // does not hide it.
                valueTotal = total + valueService + (decimal)0.000000001;
            }

            // Display is forced off outside Brazil, when service-tax calculation is disabled, or
            // when valueTotal stays at its initial 0.
            if (!GlobalVars.GlobalIsBrazil)
            {
                show = false;
            }
            if (!GlobalVars.GlobalCalculateServiceTax)
            {
                show = false;
            }
            if (valueTotal == new Decimal(0.00))
            {
                show = false;
            }

            if (show)
            {
                // The large total shows the document's TotalWithoutAdvance, not the total
                // argument.
                SetTotalValue(documentController.TotalWithoutAdvance);
                // If a fixed service value is forced and the virtual subtotal is not zero, the
                // value is shown as a percentage of it; a forced 5 on a subtotal of 50 shows
                // 10.00%. The subtotal check avoids dividing by zero. Otherwise a forced
                // percentage (any value other than -1) is used, and failing that the global rate.
                var serviceTax = GlobalVars.ForcedServiceTaxValue != -1 && documentController.VirtualSubTotal != 0 ?
                    GlobalVars.ForcedServiceTaxValue * 100 / documentController.VirtualSubTotal :
                    GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax;
                labelA9.Text = Language.Translate(12256) + @" [" + serviceTax.ToString("0.00") + @"%]";
                labelA10.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", valueService);
            }
        }

        public string GetTotalValue()
        {
            // Returns the text on the label, which may be a message or the minimum-consumption
            // value rather than the document total.
            return labelTotalValue.Text;
        }

        /// <summary>
        /// Pede a quantidade ao utilizador e desconta a tara indicada.
        /// Retorna falso se o pedido for cancelado ou o resultado não for positivo.
        /// </summary>
        public bool ItemRequiresQuantity(decimal kerbWeight = 0)
        {
            // Opens the numeric keyboard with 0 as the initial value. The dialog is destroyed as
            // soon as it loses focus.
            KeyboardDG keyboard = new KeyboardDG(RalnoRa.Utils.Localization.Language.Translate(10302), "0", mainWindow,
                Gtk.DialogFlags.DestroyWithParent);
            keyboard.FocusOutEvent += delegate
            {
                keyboard.Destroy();
            };

            if (keyboard.Run() == (int)ResponseType.Accept)
            {
                // The tare is subtracted from the entered value. For example, 1.250 with a tare of
                // 0.250 sets the quantity to 1.000, while 1.000 with a tare of 1.000 gives 0 and
                // returns false without setting anything.
                if (keyboard.Value - kerbWeight <= 0)
                {
                    return false;
                }
                else
                {
                    mainWindow.SetQuantity(StringUtils.StringToDouble(keyboard.Value - kerbWeight));
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public void ClearBufferDigit()
        {
            // GlobalBuffer is read before it is emptied, so any buffered text is shown once on the
            // total label at size 32.
            GlobalVars.GlobalDigit = string.Empty;

            if (!string.IsNullOrEmpty(GlobalVars.GlobalBuffer))
            {
                SetTotalValue(GlobalVars.GlobalBuffer, 32);
            }

            GlobalVars.GlobalBuffer = string.Empty;
        }

        /// <summary>
        /// Atualiza as informações do documento, SubTotal, Taxas, Descontos, Promoções no Grid que se encontra no topo da tela.
        /// </summary>
        public void UpdateGridInformation(bool useVirtual = false)
        {
            // Without a document controller there is nothing to summarise, so the information
            // panel is left as it is.
            if (documentController == null)
            {
                return;
            }
            //Verifica se a mesa possui dispensa de taxa de serviço.
            decimal serviceTax = GlobalVars.GlobalServiceTax;
            // Uses the cached GlobalListBoardsBD list rather than a database query. The rate is
            // zeroed only when the current board is found there with its service tax cancelled or
            // suspended.
            if (GlobalVars.GlobalBoardNumber > 0)
            {
                var board = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == GlobalVars.GlobalBoardNumber);
                if (board != null)
                {
                    if (board.ServiceTxCanceled || board.ServiceTxSuspended)
                    {
                        serviceTax = 0;
                    }
                }
            }

            // valueService carries the service-tax rate, not an amount, into SetInformation.
            decimal subtotal = 0, taxes = 0, discounts = 0, valueService = serviceTax, totalPrice = 0;
            var valueWithDiscount = GetInstance().documentController.VirtualTotalServiceTax;
            var valueDiscountPercentage = GlobalVars.GlobalDiscountPercentage;
            var minConsumptionReceived = 0.0000000m;
            decimal FaltanParaChegar = 0;

            int itemCount = 0;

            //Consumação mínima
            var serie = new SeriesDiscountBE();
            // VerifyMinimumPrice fills serie with the board's minimum-consumption settings. Lines
            // that do not count toward the minimum are then subtracted from totalPriceValue, and
            // the shortfall is clamped at zero. With a minimum of 100, totalPriceValue 80 and
            // non-counting lines of 10, 70 counts and 30 remains. At 120 counted, 0 remains.
            Function.VerifyMinimumPrice(GlobalVars.GlobalBoardNumber, ref serie);
            //Subtrai o total não minimum do total do doc
            var totalNotMinimum = Function.GetTotalNotMinimum(documentController.GetList());
                    
            //Realiza os calculos para consumo mínimo
            FaltanParaChegar = (serie.MinConsumption - (totalPriceValue - totalNotMinimum)) > decimal.Zero
                ? serie.MinConsumption - (totalPriceValue - totalNotMinimum)
                : decimal.Zero;
            minConsumptionReceived = serie.MinConsumption;
            itemCount = documentController.ItemsCount;

            // The virtual figures are used when requested, and that path also refreshes the large
            // total with VirtualTotal. The other path leaves the total label unchanged.
            if (useVirtual)
            {
                subtotal = documentController.VirtualSubTotal;
                taxes = documentController.VirtualTotalTaxes;
                discounts = documentController.VirtualTotalDiscounts;
                SetTotalValue(documentController.VirtualTotal);
            }
            else
            {
                subtotal = documentController.SubTotal;
                taxes = documentController.TotalTaxes;
                discounts = documentController.TotalDiscounts;
            }
                    
            // A zero subtotal clears the panel instead of showing a row of zero figures.
            if (subtotal != decimal.Zero)
            {
                Function.SetInformation(subtotal, taxes, discounts, valueDiscountPercentage, FaltanParaChegar, minConsumptionReceived, valueService, valueWithDiscount, itemCount);
            }
            else
            {
                Function.SetInformation("");
            }
        }

        public void SetBarcodeBoxVisible(bool visible)
        {
            // The entry is created once, on first use, and reused afterwards.
            if (barcodeBox == null)
            {
                barcodeBox = new Entry();
                barcodeBox.IsEditable = true;
                barcodeBox.WidthRequest = ViewUtils.scale(245);
                barcodeBox.HeightRequest = ViewUtils.scaleHeight(50);
                barcodeBox.ModifyFont(FontDescription.FromString("Arial 25"));
            }

            // The Contains checks make repeated calls with the same value do nothing. In unscaled
            // units, the grid starts at 136 and its height drops from 388 to 338, ending at 474,
            // where the 50-high box is placed. Hiding the box restores the 388 height.
            if (visible && !mainWindow.fixedController.Children.Contains(barcodeBox))
            {
                mainWindow.fixedController.Put(barcodeBox, ViewUtils.scale(0), ViewUtils.scaleHeight(474));
                mainWindow.fixedController.ShowAll();
                dataGridListView.WidthRequest = ViewUtils.scale(245);
                dataGridListView.HeightRequest = ViewUtils.scaleHeight(338);
            }
            else if (!visible && mainWindow.fixedController.Children.Contains(barcodeBox))
            {
                mainWindow.fixedController.Remove(barcodeBox);
                mainWindow.fixedController.ShowAll();
                dataGridListView.WidthRequest = ViewUtils.scale(245);
                dataGridListView.HeightRequest = ViewUtils.scaleHeight(388);
            }
        }

        public void SetBarcodeBoxText(string text)
        {
            // The text is set only if the entry already exists. An empty or null text also hides
            // the box, which creates the entry if needed.
            if (barcodeBox != null)
            {
                barcodeBox.Text = text;
            }

            if (string.IsNullOrEmpty(text))
            {
                SetBarcodeBoxVisible(false);
            }
        }

        private RalnoRa.Entities.BusinessAccount GetDefaultBusinessAccount()
        {
            // The default account is chosen by DefaultBusinessAccountGetter from the offline flag,
            // the current user and this terminal's record.
            var cfg = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                // usa validação para carregar o usuário/empresa pois podem estar com dadis alterados na memória sem refletir no dataBase
                User = SystemSettings.CurrentUser,
                Terminal = new TerminalProvider().Get(IniFile.Terminal)
            };

            return new DefaultBusinessAccountGetter(
                new BusinessAccountProvider()
                ).GetDefaultBusinessAccount(cfg);
        }

        private bool ValidateBlindCashiers()
        {
            // Returns false as soon as the user declines to close a matching open session, and
            // true once none remain.
            Predicate<BusinessAccount> cashierPredicate;
            // quando ativo não checa configuração do caixa e valida por todos
            if (IniFile.TerminalConfiguration.BlindClose)
            {
                cashierPredicate = x =>
                    _cashierAccountSessionProvider.IsOpenCashier(x.Id);
            }
            else
            {
                cashierPredicate = x =>
                    x.HasBlindConfigActive() &&
                    _cashierAccountSessionProvider.IsOpenCashier(x.Id);
            }

            return ValidateCashiers(cashierPredicate);
        }

        private bool ValidateDailySessionCashiers()
        {
            // The per-account DailySession flag is ignored when the XConfig record for this
            // ConfigID has CloseDayCashier set.
            Predicate<BusinessAccount> cashierPredicate;
            // quando ativo não checa configuração do caixa e valida por todos
            if (new XConfigProvider().Get(IniFile.ConfigID).CloseDayCashier)
            {
                cashierPredicate = x =>
                    _cashierAccountSessionProvider.IsOpenCashier(x.Id);
            }
            else
            {
                cashierPredicate = x =>
                    x.DailySession &&
                    _cashierAccountSessionProvider.IsOpenCashier(x.Id);
            }

            return ValidateCashiers(cashierPredicate);
        }

        private bool ValidateCashiers(Predicate<RalnoRa.Entities.BusinessAccount> predicate)
        {
            // Open sessions are found by filtering the in-memory account list with the given
            // predicate.
            var openSessionCashiers = GlobalVars.GlobalListBusinessAccount.FindAll(predicate);
            var defaultCashierAccount = GetDefaultBusinessAccount();
            // defaultCashier is null when there is no default account or when it is not among the
            // open sessions.
            var defaultCashier = defaultCashierAccount != null ? openSessionCashiers.FirstOrDefault(x => x.Id == defaultCashierAccount.Id) : null;

            if (defaultCashier != null)
            {
                // Só volta para a tela anterior se não for caixa padrão do pdv, ou do vendedor logado - este caixa aberto será fechado como último passo do processo, após fechar documentos
                var dialogResult = MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName,
                    Language.Translate(46747, defaultCashier.ToString()));
                // Declining to close the default cashier ends the check with false. Otherwise the
                // closing screen is run and the list is filtered again.
                if (dialogResult == MessageDG.MessageResponse.No)
                {
                    return false;
                }

                CashierClosingUI cashierClosingUI =
                    new CashierClosingUI(mainWindow, Language.Translate(10168));

                cashierClosingUI.ShowAll();
                cashierClosingUI.Run();

                openSessionCashiers = GlobalVars.GlobalListBusinessAccount.FindAll(predicate);
            }

            // Each pass lists the remaining names, for example "A, B", and asks CloseCashier to
            // handle them. If the closing screen leaves a session open, the same names are offered
            // again on the next pass.
            while (openSessionCashiers.Any())
            {
                var openSessionCashierNames = openSessionCashiers.Select(y => $"{y}");

                var cashiersName = string.Join(", ", openSessionCashierNames);

                if (!CloseCashier(cashiersName))
                {
                    return false;
                }

                openSessionCashiers = GlobalVars.GlobalListBusinessAccount.FindAll(predicate);
            }

            return true;
        }
        
        private bool CloseCashier(string openSessionCashierName)
        {
            var terminal = new TerminalProvider().Get(IniFile.Terminal);
            var user = SystemSettings.CurrentUser;

            // When the terminal or the user has a default account, the sessions cannot be closed
            // from here. A warning naming them is shown and false is returned.
            if (terminal.DefaultAccountId != 0 || user.DefaultAccountId != 0)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(46719, openSessionCashierName));
                return false;
            }
            else
            {
                var dialogResult = MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(46349, openSessionCashierName));
                if (dialogResult == MessageDG.MessageResponse.No)
                {
                    return false;
                }
                // Returns true after the closing screen ends, whatever it did. The caller filters
                // again to see whether sessions remain.
                var cashierClosingUI = new CashierClosingUI(mainWindow, Language.Translate(10168));
                cashierClosingUI.ShowAll();
                cashierClosingUI.Run();
            }

            return true;
        }
        #region Methods

        /// <summary>
        /// Generate image and place buttons on the screen.
        /// </summary>
        /// <param name="numRows">Num rows.</param>
        /// <param name="numColumns">Num columns.</param>
        /// <param name="numPage">Number current page.</param>
        private void Inicialize(int numRows, int numColumns, int numPage)
        {

            // Rebuilds the button area. The old table is removed, and a homogeneous numRows by
            // numColumns table is placed over the background image at (0, 0). A new button matrix
            // for numPage is created and cleared by reference. Convert.ToUInt32 throws on negative
            // counts.
            fixedBackground.SetSizeRequest(ViewUtils.scale(774), ViewUtils.scaleHeight(768));
            fixedBackground.HasWindow = false;

            Gtk.Image imgBackground = GTKViewUtils.GenerateImage(Constant.PathImageSystem + "page.png", ViewUtils.scale(774), ViewUtils.scaleHeight(768));

            fixedBackground.Remove(tableButtons);

            tableButtons = new Table(Convert.ToUInt32(numRows), Convert.ToUInt32(numColumns), true);
            tableButtons.RowSpacing = Constant.TableSpacing;
            tableButtons.ColumnSpacing = Constant.TableSpacing;
            tableButtons.BorderWidth = Constant.TableSpacing;
            tableButtons.SetSizeRequest(ViewUtils.scale(774), ViewUtils.scaleHeight(768));

            fixedBackground.Put(imgBackground, 0, 0);
            fixedBackground.Put(tableButtons, 0, 0);
            tableButtons.ShowAll();

            matrixButtons = new ButtonMatrixBE(numRows, numColumns, numPage);
            ButtonBO.GetInstance().ClearMatrix(ref matrixButtons);

            GetInstance().fixedInformation.ShowAll();
        }

        public void CloseButtonConfig()
        {
            // Restores the direct-barcode setting saved in OrigilalDirectBarcode when
            // configuration mode was entered.
            IniFile.TerminalConfiguration.DirectBarcode = OrigilalDirectBarcode;

            // The configuration panel is swapped back for the grid at its usual position. Focus is
            // returned to the grid and the screen events are attached again.
            mainWindow.fixedController.Remove(fixedControllerButtonConfig);
            mainWindow.fixedController.Put(dataGridListView, ViewUtils.scale(0), ViewUtils.scaleHeight(136));
            dataGridListView.CanFocus = true;
            dataGridListView.GrabFocus();
            AddAllEvents();
            // Clears the highlight on the selected button and leaves configuration mode.
            if (buttonActivo != null)
            {
                buttonActivo.Button.RemoveSelection();
            }

            buttonActivo = null;
            flagConfiguration = false;
            // An existing FamixContent only has its navigation bar refreshed. A new one is created
            // only when none exists and the current page is the FamixPlus page.
            if (FamixContent != null)
            {
                FamixContent.SetNavigationBar();
            }
            else if (FamixContent == null && pageNumber == GlobalVars.FamixPlus_PageNumber)
            {
                _famixContent = new FamixContent();
            }
        }
        #endregion Methods
    }
}
