/*
 * Runs a modal, borderless dialog where up to eight tables or cards are gathered in a 2x4 grid so
 * that their bills can be pre-billed or paid either together or one by one. An empty slot button
 * asks for a board number, either by click through KeyboardDG or by typing into ShowInputBox.
 * LoadWidget then locks the board under the dialog's lock group, validates it, totals its
 * temporary document lines and swaps the slot for an XDctrBoardDetail widget. It also records a
 * PaymanyStruct in dicListItems, which is keyed by board number. The running sums,
 * UpdateTotalValue and the static PaymanyChanged event keep the total label and any subscribers in
 * step as boards are added, removed or have their service and minimum-consumption flags toggled.
 * The four action handlers read dicListItems, set shared GlobalVars flags around calls into
 * ItemsSelectionWT, reset those flags in finally blocks, and release every lock through
 * TableUnlockAll on cancel, close or a completed payment.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using Gtk;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using Screen = Gdk.Screen;
using Gdk;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Business;
using NLog;
using RalnoRa.Framework;
using System.Linq;
using Key = Gdk.Key;

namespace XRest
{
    /// <summary>
    /// Dialog holding the multi-board payment grid; every instance shares the static database clone
    /// and the providers built from it.
    /// </summary>
    public class MultiplePaymentsDG : Dialog
    {
        /// <summary>
        /// Static initialisers run in textual order, so this clone must be declared before the two
        /// provider fields that take it as their context; it is created once per process, when the
        /// type is first used.
        /// </summary>
        static RalnoRa.Data.DbUniversal _dbContext = RalnoRa.Data.Db.CurrentDatabase.Clone();
        private static readonly RalnoRa.Data.SaleZoneAreaObjectProvider _szaoProvider = new RalnoRa.Data.SaleZoneAreaObjectProvider(_dbContext);
		private static readonly RalnoRa.Business.DocumentBodyBO _documentBodyBO = new RalnoRa.Business.DocumentBodyBO(_dbContext);
		/// <summary>
		/// Running sum of each loaded board's totalWithServiceTax. LoadWidget adds to it and
		/// OnRemoveItem subtracts the removed widget's Total; minimum consumption is kept apart in
		/// SumTotalMinConsuption.
		/// </summary>
		private decimal SumTotal = 0;
        private decimal SumTotalMinConsuption = 0;
        private Gtk.Window mainWindow;
        static NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One entry per loaded board, keyed by board number. OnClick and the input box check
        /// ContainsKey before calling LoadWidget, because the Add at the end of LoadWidget throws
        /// on a duplicate key.
        /// </summary>
        private Dictionary<int, PaymanyStruct> dicListItems;
        private Button buttonAdd;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonDocType;
        private XDctrButtonWT buttonCustomers;
        private XDctrButtonWT buttonPayUnic;
        private XDctrButtonWT buttonPaySeparate;
        private XDctrButtonWT buttonScontaSeparate;
        private XDctrButtonWT buttonScontaUnic;
        /// <summary>
        /// Used only to apply barcode masks in the input box; if its construction fails in the
        /// constructor it stays null, and the mask call then ends in that handler's catch block.
        /// </summary>
        CommandReceiver _commandReceiver;
        /// <summary>
        /// Together with _leftControlPress, lets OnKeyRealise swallow a J released as part of
        /// Ctrl+J instead of opening the input box.
        /// </summary>
        Key _lastKeyRelese = 0;
        bool _leftControlPress = false;
        Gtk.Window win;
        Gtk.Entry entryInputBox;
        /// <summary>
        /// Set by an FCONTA_ code typed in the input box so that OnButtonPayUnicClicked builds one
        /// payment line itself, of type _paimentTypeId, instead of running the payment dialog; the
        /// pay handler clears it again.
        /// </summary>
        bool _isFromKEyboard = false;
        int _paimentTypeId = 0;
        private Gtk.Fixed _mainFixed;
        private Gtk.Table tableBase;
        private Gtk.VBox _mainVbox;
        private Gtk.HBox _hBoxButton;
        private Gtk.HBox _hBoxLabel;
        public Gtk.Label labelTotalValue;
        private int _totalPersons;
        /// <summary>
        /// Obtained once in the constructor; every lock taken by TableLock carries it, so
        /// TableUnlockAll can release all of this dialog's boards in a single call.
        /// </summary>
        private readonly int _lockGroupId;
        private List<int> _lockedTables = new List<int>();

        /// <summary>
        /// Subscribers receive the live dictionary, not a snapshot, together with the grand total.
        /// </summary>
        public delegate void EventHandlerPaymanyChanged(Dictionary<int, PaymanyStruct> dic, decimal total);
        /// <summary>
        /// Static, so a handler attached here is raised by every instance of the dialog until it is
        /// detached.
        /// </summary>
        public static event EventHandlerPaymanyChanged PaymanyChanged;

        /// <summary>
        /// Raised after a board is added in LoadWidget and after one is removed in OnRemoveItem;
        /// the null check skips the call when nobody is subscribed.
        /// </summary>
        private void OnPaymanyChanged(Dictionary<int, PaymanyStruct> dic, decimal total)
        {
            if (PaymanyChanged != null)
            {
                PaymanyChanged(dic, total);
            }
        }

        /// <summary>
        /// Builds the layout before any data is loaded. LoadWindow zeroes the label, LoadButtons
        /// fills the eight slots, key handlers are attached, and only then is the CommandReceiver
        /// created. The CommandReceiver needs the parent to be a MainWindow; a failed cast is
        /// logged and leaves the receiver null.
        /// </summary>
        public MultiplePaymentsDG(string title, Gtk.Window parent, DialogFlags flags, params object[] button_data)
            : base(title, parent, flags, button_data)
        {
            // Fetched before anything can call TableLock, because each lock taken by this dialog
            // is tagged with this id.
            _lockGroupId = RalnoRa.Business.TableManager.GetLockGroupId();
            this.mainWindow = parent;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            // The dialog's built-in VBox is taken out so that _mainFixed, added further down, can
            // be the window's single child.
            this.Remove(this.VBox);
            // Trimmed and upper-cased before comparing, so any spacing or case of the setting in
            // the ini file selects full screen.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                this.Fullscreen();
            }

            this.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            _mainFixed = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            // Two rows by four homogeneous columns, one cell for each of the eight slot positions
            // used by LoadButtons and InsertOnTable.
            tableBase = new Gtk.Table(2, 4, true);

            _mainVbox = new Gtk.VBox();
            _mainVbox.BorderWidth = (uint)ViewUtils.scale(10);
            _mainVbox.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            _hBoxButton = new Gtk.HBox();
            _hBoxLabel = new Gtk.HBox();
            labelTotalValue = new Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(labelTotalValue, true, SkinUtilsUI.Font.FontSize.H3);

            buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
            buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCancelClicked);

            buttonDocType = new XDctrButtonWT(RenderIcon("gtk-justify-center", IconSize.LargeToolbar, ""), Language.Translate(10412));
            buttonDocType.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDocTypeClicked);

            buttonCustomers = new XDctrButtonWT(RenderIcon("gtk-justify-center", IconSize.LargeToolbar, ""), Language.Translate(4235));
            buttonCustomers.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCustomersClicked);

            buttonPayUnic = new XDctrButtonWT(RenderIcon("gtk-justify-center", IconSize.LargeToolbar, ""), Language.Translate(12254));
            buttonPayUnic.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonPayUnicClicked);

            buttonPaySeparate = new XDctrButtonWT(RenderIcon("gtk-copy", IconSize.LargeToolbar, ""), Language.Translate(12255));
            buttonPaySeparate.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonPaySeparateClicked);

            buttonScontaSeparate = new XDctrButtonWT(RenderIcon("gtk-copy", IconSize.LargeToolbar, ""), Language.Translate(46048));
            buttonScontaSeparate.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonScontaSeparateClicked);

            buttonScontaUnic = new XDctrButtonWT(RenderIcon("gtk-justify-center", IconSize.LargeToolbar, ""), Language.Translate(46047));
            buttonScontaUnic.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonScontaUnicCliked);

            //MENU BOTTONS
            this._mainVbox.PackStart(tableBase, true, true, 0);
            // Packed from the end, so the total label sits at the right edge of its row.
            this._hBoxLabel.PackEnd(labelTotalValue, false, false, 2);
            this._hBoxButton.PackStart(buttonDocType, true, true, 2);
            this._hBoxButton.PackStart(buttonCustomers, true, true, 2);
            this._hBoxButton.PackStart(buttonScontaUnic, true, true, 2);
            this._hBoxButton.PackStart(buttonScontaSeparate, true, true, 2);
            this._hBoxButton.PackStart(buttonPayUnic, true, true, 2);
            this._hBoxButton.PackStart(buttonPaySeparate, true, true, 2);
            this._hBoxButton.PackStart(buttonCancel, true, true, 2);

            this._mainVbox.PackStart(_hBoxLabel, true, true, 5);
            this._mainVbox.PackStart(_hBoxButton, true, true, 5);

            _mainFixed.Put(this._mainVbox, 0, 0);
            this.Add(_mainFixed);

            // Created before LoadWindow and LoadButtons so that no handler wired during
            // construction can see a null dictionary.
            dicListItems = new Dictionary<int, PaymanyStruct>();
            LoadWindow();
            LoadButtons();

            // The release handler decides between Ctrl+J, opening the input box and ignoring the
            // key; the press handler only records that left Ctrl went down.
            this.KeyReleaseEvent += this.OnKeyRealise;
            this.KeyPressEvent += delegate (object o, KeyPressEventArgs args)
            {
                if (args.Event.Key == Key.Control_L)
                    _leftControlPress = true;
            };
            Logger.Debug("{Method}:", "MultiplePaymentsDG");
            this.ShowAll();
            try
            {
                // The cast to MainWindow throws when the parent is another window type; the catch
                // only logs it, so the dialog still opens, but without barcode-mask support.
                _commandReceiver = new CommandReceiver((MainWindow)mainWindow);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

        }

        /// <summary>
        /// Shows the customer chooser without waiting for it (Show rather than Run), so this
        /// handler returns at once.
        /// </summary>
        private void OnButtonCustomersClicked(XDctrButtonWT button)
        {
            CustomerChooserUI customerDlgUI = new CustomerChooserUI("Teste", this, true, DialogFlags.DestroyWithParent);
            customerDlgUI.Show();
        }

        /// <summary>
        /// Hands document-type selection to the ItemsSelectionWT singleton, with this dialog as the
        /// owner.
        /// </summary>
        void OnButtonDocTypeClicked(XDctrButtonWT button)
        {
            ItemsSelectionWT.GetInstance().DOCTYPE(string.Empty, this);
        }

        /// <summary>
        /// Only puts the label into its zero state; the real totals arrive as boards are loaded.
        /// </summary>
        void LoadWindow()
        {
            SetTotalValue(0.00m);
        }

        /// <summary>
        /// Creates eight slot buttons named "1" to "8" and fills the table row by row. For example,
        /// i = 5 gives the name "6" at column 1, row 1, which is the same cell InsertOnTable uses
        /// for position 6. The buttonAdd field ends up pointing at the last button created.
        /// </summary>
        void LoadButtons()
        {
            uint _row = 0, _col = 0;
            for (int i = 0; i < 8; i++)
            {
                buttonAdd = new Gtk.Button(Language.Translate(12248));
                buttonAdd.SetSizeRequest(ViewUtils.scale(245), ViewUtils.scaleHeight(330));
                // The name carries the slot position; OnClick and the input box read it back with
                // Convert.ToInt32 to decide where the board widget goes.
                buttonAdd.Name = (i + 1).ToString();
                buttonAdd.Clicked += this.OnClick;
                // Keeps keyboard focus off the slot buttons.
                buttonAdd.CanFocus = false;
                tableBase.Attach(buttonAdd, _col, _col + 1, _row, _row + 1, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                _col++;
                // Wraps to the next row after four columns; eight buttons therefore end at row 1,
                // column 3.
                if (_col >= 4)
                {
                    _col = 0;
                    _row++;
                }
            }
            tableBase.ShowAll();
        }

        /// <summary>
        /// Loads one board into a slot. It rejects numbers of zero or below, locks the board,
        /// creates its record when missing, validates the card, may insert an entry-price line and
        /// rejects prepaid cards. It then totals the temporary document lines, works out the
        /// minimum-consumption top-up and replaces the slot button with an XDctrBoardDetail. Last,
        /// it updates the running sums, stores a PaymanyStruct and raises PaymanyChanged. Each
        /// early return after the validation step releases the lock first.
        /// </summary>
        void LoadWidget(int boardNumber, int position, Button buttonAdd)
        {
            // Negative and zero board numbers get different messages and never reach the lock or
            // the database.
            if (boardNumber < 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(6023));
                return;
            }
            if (boardNumber == 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14313));
                return;
            }
            decimal total, totalMinimum;
            total = totalMinimum = 0;

            bool lockObtained = false;
            // Only a board that already has a record is locked here; a board without one is locked
            // after TouchTable below.
            if (_szaoProvider.Exists(boardNumber))
            {
                lockObtained = TableLock(boardNumber);
                if (lockObtained == false)
                {
                    return;
                }
            };

            List<RalnoRa.Entities.DocumentBodyBE> listTmp = new List<RalnoRa.Entities.DocumentBodyBE>();
            // Either lookup may return null; the steps below branch on both the board record and
            // the card series.
            RalnoRa.Entities.SaleZoneAreaObjectBE szao = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
            RalnoRa.Entities.SeriesDiscountBE cardSerie = RalnoRa.Business.TableManager.GetInstance().GetSeriesDiscountForTable(boardNumber);

            // A card series limited to initialised cards refuses a board with no existing record,
            // before TouchTable would create one.
            if (szao == null && cardSerie != null && cardSerie.InitializedCardsOnly == true)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(12282));
                return;
            }

            // When the board has no record, TouchTable is called, the board is locked, and the
            // record is selected again so that szao reflects the stored row.
            if (szao == null)
            {
                RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().TouchTable(boardNumber);
                lockObtained = this.TableLock(boardNumber);
                if (lockObtained == false)
                {
                    return;
                }

                szao = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
            }

            // Checks activation, card lock and the open-once rule; the board is unlocked on
            // failure because a lock is held by now.
            var result = ValidateIfCardCanBeUsed(boardNumber, szao, cardSerie);
            if (result == false)
            {
                TableUnlock(boardNumber);
                return;
            }

            SeriesDiscountProvider gg = new SeriesDiscountProvider(_dbContext);

            var seriesDiscountBE = cardSerie;
            // An entry price is charged only when the series defines a positive one and
            // VerifyEntryPrice reports it is not yet in place. The line is inserted and sent
            // through ENVIA. The global employee and board numbers are saved beforehand and
            // written back afterwards, so the values they held before the call are what remain
            // set.
            if (seriesDiscountBE != null && seriesDiscountBE.EntryPrice > 0.0m && gg.VerifyEntryPrice(szao.Id, seriesDiscountBE.PrepaidCards) == false)
            {
                int employeeNumber = RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber;
                int boardNumber2 = RalnoRa.Utils.GlobalVars.GlobalBoardNumber;
                Function.InsertEntryPriceForConsumption(szao.Id, RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber, seriesDiscountBE.EntryPrice, true, _dbContext);
                ItemsSelectionWT.GetInstance().ENVIA(_dbContext, szao.Id, employeeNumber, false, true, IniFile.Terminal);
                RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber = employeeNumber;
                RalnoRa.Utils.GlobalVars.GlobalBoardNumber = boardNumber2;
            }

            // Prepaid-card series are refused only after the entry-price step above has run.
            if (seriesDiscountBE != null && seriesDiscountBE.PrepaidCards == true)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20427));
                TableUnlock(boardNumber);
                return;
            }

            RalnoRa.Entities.SeriesDiscountBE quantityItem = null;
            // The minimum-price check works from the board record when it carries a card series id
            // above zero, and from the board number otherwise. Both overloads fill quantityItem by
            // ref, and that value later supplies MinConsumption.
            bool flagPrice = ((szao != null) && (szao.CardSerieId > 0)) ? Function.VerifyMinimumPrice(szao, ref quantityItem) : Function.VerifyMinimumPrice(boardNumber, ref quantityItem);

            RalnoRa.Data.SalesDocumentProvider SalesDocumenteProvider = new RalnoRa.Data.SalesDocumentProvider(_dbContext);
            // Lines are read from the temporary table for this board, then passed through
            // GetDocumentsBodyMountList before they are totalled.
            List<RalnoRa.Entities.DocumentBodyBE> list = SalesDocumenteProvider.GetAllTableDocuments("TmpDocumentsTables", boardNumber);
            list = RalnoRa.Business.DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(list);

            decimal documentsTotalNoDiscount = 0;
            // Worked example for one menu line: Total 10 with children 2 and 3 gives totalValue
            // 15; at a DiscountValue of 10 the line adds 13.5 to total. Lines matched by
            // IsAdvanceForTableOrEcoTax instead subtract the undiscounted 15. Lines matched by
            // IsEntryPrice also add their discounted value to totalMinimum.
            foreach (var item in list)
            {
                decimal totalValue = CalculateTotalValue(item);

                // Leaves the global discount percentage at the last positive DiscountValue met in
                // this loop.
                UpdateGlobalDiscountPercentage(item);

                if (IsEntryPrice(item, quantityItem))
                {
                    totalMinimum += CalculateDiscountedValue(totalValue, item.DiscountValue);
                }

                if (IsAdvanceForTableOrEcoTax(item))
                {
                    total -= totalValue;
                }
                else
                {
                    total += CalculateDiscountedValue(totalValue, item.DiscountValue);
                }
                listTmp.Add(item);
            }

            // Lines are ordered by description for display in the board widget.
            listTmp.Sort((X, Y) => X.ItemDescription.CompareTo(Y.ItemDescription));

            #region Tax Service

            bool serviceTaxActive = Function.VerifyServiceTax(_dbContext, boardNumber);
            decimal serviceTax = 0.0m;
            decimal serviceTaxAmount = 0M;

            // The per-board service tax is worked out only for Brazil; elsewhere serviceTaxAmount
            // stays 0 and totalWithServiceTax equals total.
            if (GlobalVars.GlobalIsBrazil)
            {
                serviceTaxAmount = CalculateIndividualServiceTax(boardNumber, listTmp);
            }
            
            decimal totalWithServiceTax = (GlobalVars.GlobalIsBrazil && serviceTaxActive) ? total + serviceTaxAmount : total;
            // The global service-tax rate is passed to the widget and stored as Tax, whichever
            // branch ran above.
            serviceTax = GlobalVars.GlobalServiceTax;


            #endregion

            // Removes the slot button passed in (the parameter, not the buttonAdd field), which
            // frees its cell for the board widget.
            this.tableBase.Remove(buttonAdd);
            decimal totalMinimumWithOutEcoTaxes = Function.GetTotalNotMinimum(listTmp);
            decimal totalMinConsumption = 0;
            if (quantityItem != null)
            {
                // Top-up needed to reach the minimum. For example, MinConsumption 50, total 40,
                // totalMinimumWithOutEcoTaxes 5 and totalMinimum 0 give 50 - (40 - 5 - 0) = 15.
                // Once the counted amount reaches 50, Math.Max clamps the result to 0.
                totalMinConsumption = Math.Max(0, (quantityItem.MinConsumption - (total - totalMinimumWithOutEcoTaxes - totalMinimum)));
            }

            // RetailPrice on each listed line is overwritten with its line total, including menu
            // children, without the discount; this is the same sum CalculateTotalValue produces.
            foreach (var item in listTmp)
            {
                decimal value = 0.0m;
                if (item != null && item.ItemType == (int)ItemType.Menu && item.ChildrenMenu != null && item.ChildrenMenu.Count > 0)
                    value = item.Total + item.ChildrenMenu.Sum(c => c.Total);
                else value = item.Total;
                item.RetailPrice = value;
            }

            // The widget's displayed total includes the minimum-consumption top-up but not the
            // service tax; the service amount and the total with service are passed separately.
            var boardDetail = new XDctrBoardDetail(boardNumber, listTmp, (total + totalMinConsumption), serviceTax, serviceTaxAmount, totalWithServiceTax, totalMinConsumption, position, serviceTaxActive, flagPrice);
            boardDetail.XDExitButtonClick += this.OnRemoveItem;
            boardDetail.XDChangePriceEvent += this.OnChangeMinimumPrice;
            boardDetail.XDChangeServiceEvent += this.OnChangeServiceTax;
            boardDetail.SetSizeRequest(ViewUtils.scale(245), ViewUtils.scaleHeight(330));
            InsertOnTable(position, boardDetail);

            // SumTotal takes the total with service, which includes service only in Brazil when
            // the tax is active; the top-up goes into its own sum.
            this.SumTotal = this.SumTotal + totalWithServiceTax;
            this.SumTotalMinConsuption = this.SumTotalMinConsuption + totalMinConsumption;

            SetTotalValue(this.SumTotal + this.SumTotalMinConsuption);

            // EmployeeNumber comes from the creator of the first sorted line and falls back to 1
            // when there are none; NumberPersons falls back to 1 when there is no board record.
            var paimanyStruct = new PaymanyStruct()
            {
                BoardNumber = boardNumber,
                EmployeeNumber = ((listTmp != null) && (listTmp.Count > 0) ? listTmp[0].CreationUserId : 1),
                Position = position,
                ListDocuments = listTmp,
                SubTotal = total,
                Total = totalWithServiceTax,
                Service = serviceTaxAmount,
                Tax = serviceTax,
                BoardDetailWT = boardDetail,
                FlagService = serviceTaxActive,
                FlagPrice = flagPrice,
                MinConsumption = totalMinConsumption,
                NumberPersons = (szao != null) ? szao.NumberPersons : 1
            };

            // Throws if the board is already present; both callers check ContainsKey first.
            dicListItems.Add(boardNumber, paimanyStruct);

            OnPaymanyChanged(dicListItems, this.SumTotal + this.SumTotalMinConsuption);
        }

        /// <summary>
        /// Runs three checks in order: card activated, card not locked, and, for open-once series,
        /// board not closed. The first failure shows its message and returns false.
        /// </summary>
        bool ValidateIfCardCanBeUsed(int boardNumber, SaleZoneAreaObjectBE szao, SeriesDiscountBE cardSerie)
        {
            if (RalnoRa.Business.TableManager.GetInstance().VerifyCardActivated(boardNumber) == false)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(12308));
                return false;
            }

            if (Function.VerifyCardIsLocked(boardNumber.ToString()) != null)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(6019));
                return false;
            }

            // This check reads szao.Status, so it depends on LoadWidget having selected the board
            // record again after TouchTable.
            if (cardSerie != null && cardSerie.OpenTablesOnce == true
            && szao.Status == (int)BoardStatus.Closed)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(12283));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the children's totals to a menu line. For example, a menu Total of 8 with children
        /// 1.5 and 2.5 returns 12; any other item returns its own Total.
        /// </summary>
        decimal CalculateTotalValue(DocumentBodyBE item)
        {
            decimal totalValue = item.Total;
            if (item != null && item.ItemType == (int)ItemType.Menu && item.ChildrenMenu != null && item.ChildrenMenu.Count > 0)
            {
                totalValue += item.ChildrenMenu.Sum(o => o.Total);
            }
            return totalValue;
        }

        /// <summary>
        /// A zero or negative DiscountValue leaves the global untouched, so the global keeps the
        /// last positive value seen.
        /// </summary>
        void UpdateGlobalDiscountPercentage(DocumentBodyBE item)
        {
            if (item != null && item.DiscountValue > 0)
            {
                GlobalVars.GlobalDiscountPercentage = item.DiscountValue;
            }
        }

        /// <summary>
        /// True only for the literal key id "9016", and only when a series was found and does not
        /// count the entry price as consumption.
        /// </summary>
        bool IsEntryPrice(DocumentBodyBE item, SeriesDiscountBE seriesDiscountBE)
        {
            return item.ItemKeyId == "9016" && seriesDiscountBE != null && !seriesDiscountBE.EntryPriceAsConsumption;
        }

        /// <summary>
        /// True for the literal key id "9017" or for an item found in the global item dictionary
        /// that is flagged as an informative or undeductible eco tax; items missing from the
        /// dictionary return false.
        /// </summary>
        bool IsAdvanceForTableOrEcoTax(DocumentBodyBE item)
        {
            return item.ItemKeyId == "9017"
                || (GlobalVars.GlobalDictionaryItems.ContainsKey(item.ItemKeyId)
                    && (GlobalVars.GlobalDictionaryItems[item.ItemKeyId].IsInformativeEcoTax()
                        || GlobalVars.GlobalDictionaryItems[item.ItemKeyId].IsUndeductableEcoTax()));
        }

        /// <summary>
        /// Treats discountValue as a percentage: 20 at a discount of 10 gives 20 - 2 = 18; a
        /// discount of 0 returns the value unchanged.
        /// </summary>
        decimal CalculateDiscountedValue(decimal totalValue, decimal discountValue)
        {
            return totalValue - (totalValue * (discountValue / 100));
        }

        /// <summary>
        /// The amount is formatted with the active currency's mask. Each call also resets the font
        /// to Sans 18, replacing the H3 font set in the constructor.
        /// </summary>
        public void SetTotalValue(decimal total)
        {
            this.labelTotalValue.Text = string.Format("{0} = {1}", Language.Translate(12252), string.Format("{0:" + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", total));
            this.labelTotalValue.ModifyFont(Pango.FontDescription.FromString("Sans 18"));
        }

        /// <summary>
        /// Positions 1 to 4 map to columns 0 to 3 of row 0 and positions 5 to 8 to row 1, the same
        /// layout LoadButtons produces. Any other position attaches nothing, but ShowAll still
        /// runs.
        /// </summary>
        public void InsertOnTable(int position, Gtk.Widget widget)
        {
            switch (position)
            {
                case 1:
                    tableBase.Attach(widget, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
                case 2:
                    tableBase.Attach(widget, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
                case 3:
                    tableBase.Attach(widget, 2, 3, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
                case 4:
                    tableBase.Attach(widget, 3, 4, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
                case 5:
                    tableBase.Attach(widget, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
                case 6:
                    tableBase.Attach(widget, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
                case 7:
                    tableBase.Attach(widget, 2, 3, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
                case 8:
                    tableBase.Attach(widget, 3, 4, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 2, 2);
                    break;
            }

            tableBase.ShowAll();
        }

        /// <summary>
        /// Asks for a board number through KeyboardDG. The slot's position comes from the clicked
        /// button's Name. The board is loaded only if it is not already in dicListItems, and after
        /// any accepted entry UpdateTotalValue recomputes the label from the stored flags.
        /// </summary>
        protected void OnClick(object sender, EventArgs e)
        {
            Button button = (Button)sender;

            KeyboardDG kdg = new KeyboardDG(GlobalVars.GlobalTranslateConfigLangBE.Translate(), "0", this, DialogFlags.DestroyWithParent);

            int result = kdg.Run();
            if (result == (int)ResponseType.Accept)
            {
                // GetCardNumber turns the typed text into the board number used as the dictionary
                // key and passed to LoadWidget for validation.
                int boardNumber = Function.GetCardNumber(kdg.Value.ToString());
                int position = Convert.ToInt32(button.Name);

                if (!dicListItems.ContainsKey(boardNumber))
                {
                    LoadWidget(boardNumber, position, button);
                }
                else
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(12250, GlobalVars.GlobalTranslateConfigLangBE.Translate()));
                }
                UpdateTotalValue();
            }
        }

        /// <summary>
        /// Unlocks every board held by this dialog's lock group; a failure there is only logged, so
        /// the dialog is destroyed either way.
        /// </summary>
        protected void OnButtonCancelClicked(object sender)
        {
            try
            {
                this.TableUnlockAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            this.Destroy();
        }

        /// <summary>
        /// Produces one combined pre-bill. The lines of every non-empty board are copied into a
        /// temporary board whose id is derived from the terminal, and each source board is set to
        /// Scont status. With more than one board a uniform average discount is applied, and SCONTA
        /// is called with a comma-separated list of board numbers. The finally block deletes the
        /// temporary lines and the temporary board whether or not this succeeded.
        /// </summary>
        protected void OnButtonScontaUnicCliked(object sender)
        {
            // With no boards loaded the button does nothing.
            if (dicListItems.Values.Count() == 0)
            {
                return;
            }

            // In Brazil, when the loaded boards disagree on applying service tax, the user must
            // confirm that the first board's choice applies to the whole pre-bill; answering No
            // stops here.
            if (SolroMex.ClientCountryCode == (int)ClientLicenesCountry.Brazil)
            {
                bool serviceActive = dicListItems.Values.First().FlagService;
                bool flagServices = dicListItems.Any(x => x.Value.FlagService != serviceActive);
                if (flagServices == true)
                {
                    string message = "\"Pré-conta Única\" irá respeitar a aplicação da taxa de serviço definida na primeira mesa/cartão.\n\"" + (serviceActive == true ? "APLICAR TAXA DE SERVIÇO" : "NÃO APLICAR TAXA DE SERVIÇO") + "\" \n Deseja continuar a operação?";
                    if (MessageDG.ShowQuestionYesNo(this, "Taxa de Serviço", message) == MessageDG.MessageResponse.No)
                    {
                        return;
                    }
                }
            }

            Logger.Debug("{Method}:", "OnButtonScontaUnicCliked");
            SaleZoneAreaObjectBE szao = null;
            SalesDocumentProvider salesProvider = new SalesDocumentProvider();
            
            try
            {
                // Boards without document lines are skipped for copying and for the board-number
                // list.
                var PaymaniesStructList = dicListItems.Values.Where(x => x.ListDocuments.Count > 0).ToList();
                // Created before the loop because every board's lines are copied into this
                // record's id.
                szao = CreateTmpTable();

                int employeeNumber = 0;
                // The employee is taken from the first dictionary entry even when that entry has
                // no lines.
                employeeNumber = dicListItems.Values.First().EmployeeNumber;
                string boardNumbers = "";
                foreach (var item in PaymaniesStructList)
                {
                    // Builds a list such as "3, 7, 12" that is passed to SCONTA with the pre-bill.
                    if (boardNumbers == "")
                    {
                        boardNumbers = item.BoardNumber.ToString();
                    }
                    else
                    {
                        boardNumbers += ", " + item.BoardNumber.ToString();
                    }
                    RalnoRa.Business.DocumentBodyBO.GetInstance().CopyToTemporaryTable("TmpDocumentsTables", item.BoardNumber, szao.Id);
                    UpdateBoard(item.BoardNumber, BoardStatus.Scont);
                }
                List<DocumentBodyBE> listDocumentBody = salesProvider.GetAllDocumentBody("TmpDocumentsTables", szao.Id);
                // Counts all loaded boards, empty ones included, when deciding whether to apply
                // the average discount.
                if (dicListItems.Count > 1)
                {
                    CalculateAverageDiscount(listDocumentBody);
                }
                // The pre-bill is produced through the current database, not the cloned context
                // used by the providers.
                ItemsSelectionWT.GetInstance().SCONTA(RalnoRa.Data.Db.CurrentDatabase, szao.Id, employeeNumber, false, IniFile.Terminal, null, false, null, boardNumbers);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                Logger.Error(ex, "OnButtonScontaUnicCliked");
                MessageDG.ShowExclamation(this, Language.Translate(46049), ex.ToString());
            }
            finally
            {
                // Cleanup runs only when CreateTmpTable returned, so a failure before that leaves
                // nothing to delete.
                if (szao != null)
                {
                    RalnoRa.Business.DocumentBodyBO.GetInstance().DeleteFromTemporaryTable("TmpDocumentsTables", szao.Id);
                    RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbDelete(szao);
                }
                Logger.Debug("{Method}: Completed", "OnButtonScontaUnicCliked");
            }
        }

        /// <summary>
        /// Spreads the overall discount evenly over the product lines. Lines whose ItemType lies in
        /// the enum range ServiceTax..GrossGaming, or equals Minconsumo, are excluded from both
        /// sums and from the update. For example, Total 200 against TotalAmount 180 at 2 decimal
        /// places gives 20 / 200 * 100 = 10.00, and every remaining line is saved with
        /// DiscountValue 10 in the temporary table. A zero total returns early so that no division
        /// by zero occurs.
        /// </summary>
        private void CalculateAverageDiscount(List<DocumentBodyBE> documentBodys)
        {
            var items = documentBodys.Where(b => !(b != null && ((b.ItemType >= (int)ItemType.ServiceTax &&
                b.ItemType <= (int)ItemType.GrossGaming)
                || b.ItemType == (int)ItemType.Minconsumo))).ToList();
            decimal totalAmount = items.Sum(x => x.TotalAmount);
            decimal totalValue = items.Sum(x => x.Total);
            if (totalValue == 0)
            {
                return;
            }

            // The difference is rounded to currency precision before dividing, and the percentage
            // is rounded again, both away from zero at the midpoint.
            decimal discount = Math.Round(Math.Round(totalValue - totalAmount, GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero) / totalValue * 100, GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

            foreach (var item in items)
            {
                item.DiscountValue = discount;
                new SalesDocumentProvider().DocumentBodyUpdate(item, "TmpDocumentsTables");
            }
        }

        /// <summary>
        /// Selects the board record, sets its status and saves it through the static provider.
        /// </summary>
        void UpdateBoard(int boardNumber, BoardStatus status)
        {
            var szao = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
            szao.Status = Convert.ToInt32(status);
            DataOperationsManager.Save(_szaoProvider, szao);
        }

        /// <summary>
        /// The id is the negated terminal number, for example -3 for terminal 3. Board numbers
        /// entered in the grid are always above zero, so this id cannot clash with a loaded board,
        /// and each terminal gets its own id. Service tax is suspended unless the first board
        /// applies it. The person count treats 0 or less as 1, so boards with 2, 0 and 4 persons
        /// give 7.
        /// </summary>
        SaleZoneAreaObjectBE CreateTmpTable()
        {
            int id = -1 * IniFile.Terminal;

            var szao = new RalnoRa.Entities.SaleZoneAreaObjectBE();
            szao.Id = id;
            szao.ServiceTxSuspended = !dicListItems.Values.First().FlagService;
            szao.NumberPersons = dicListItems.Values.Sum(x => x.NumberPersons <= 0 ? 1 : x.NumberPersons);
            DataOperationsManager.Save(_szaoProvider, szao, true);
            return szao;
        }

        /// <summary>
        /// Produces one pre-bill per non-empty board, in dictionary order. Each board's service
        /// flag is passed on through GlobalTmpServiceTaxes, where 1 means apply and 2 means don't.
        /// An exception stops the remaining boards, and the finally block puts the flag back to 0.
        /// </summary>
        protected void OnButtonScontaSeparateClicked(object sender)
        {
            if (dicListItems.Values.Count() == 0)
            {
                return;
            }
            Logger.Debug("{Method}:", "OnButtonScontaSeparateClicked");
            try
            {
                var PaymaniesStructList = dicListItems.Values.Where(x => x.ListDocuments.Count > 0).ToList();

                foreach (var item in PaymaniesStructList)
                {
                    if (SolroMex.ClientCountryCode == (int)ClientLicenesCountry.Brazil)
                    {
                        // In Brazil the cached board's ServiceTxSuspended is set from the board's
                        // own flag before its pre-bill is printed.
                        var board = GlobalVars.GlobalListBoardsBD.SingleOrDefault(o => o.Id == item.BoardNumber);
                        if (board != null)
                        {
                            board.ServiceTxSuspended = !item.FlagService;
                        }
                    }

                    GlobalVars.GlobalTmpServiceTaxes = item.FlagService == true ? 1 : 2;
                    ItemsSelectionWT.GetInstance().SCONTA(RalnoRa.Data.Db.CurrentDatabase, item.BoardNumber, item.EmployeeNumber, false, IniFile.Terminal, null);
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                Logger.Error(ex, "OnButtonScontaSeparateClicked");
                MessageDG.ShowExclamation(this, Language.Translate(46049), ex.ToString());
            }
            finally
            {
                GlobalVars.GlobalTmpServiceTaxes = 0;
                Logger.Debug("{Method}: Completed", "OnButtonScontaSeparateClicked");
            }
        }

        /// <summary>
        /// Pays every loaded board with one document. It checks permissions, confirms mixed service
        /// flags (Brazil), totals the boards and refuses locked cards. It collects the payment,
        /// picks and checks the document type and fiscal limits, then merges all lines into the
        /// first board and closes that board through FECHA_CONTA_N. After that it finalises every
        /// board and releases the locks. On a failure during closing, ResetDocuments restores the
        /// first board's original lines and the dialog stays open. The finally block resets the
        /// shared GlobalVars flags on every path.
        /// </summary>
        protected void OnButtonPayUnicClicked(object sender)
        {
            Logger.Debug("{Method}:", "OnButtonPayUnicClicked");
            try
            {
                // Single requires exactly one employee entry matching the current global number;
                // otherwise it throws into the outer catch, which logs the error, and nothing is
                // paid.
                var employee = RalnoRa.Utils.GlobalVars.GlobalListEmployee.Single(l => l.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
                // The employee needs at least one of ForceCloseAccount or CloseAccount to
                // continue.
                if (employee != null
                    && Function.ValidatePermission(employee, Permission.ForceCloseAccount) == false
                    && Function.ValidatePermission(employee, Permission.CloseAccount) == false)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
                    return;
                }
                // In Brazil, when the boards disagree on applying service tax, the first board's
                // choice applies after the user confirms; answering No stops here.
                if (SolroMex.ClientCountryCode == (int)ClientLicenesCountry.Brazil)
                {
                    var firstPaymany = dicListItems.Values.First();
                    bool serviceActive = firstPaymany.FlagService;
                    bool flagServices = dicListItems.Any(x => x.Value.FlagService != serviceActive);
                    if (flagServices == true)
                    {
                        string message = "\"Pagar Fatura Única\" irá respeitar a aplicação da taxa de serviço definida na primeira mesa/cartão.\n\"" + (serviceActive == true ? "APLICAR TAXA DE SERVIÇO" : "NÃO APLICAR TAXA DE SERVIÇO") + "\" \n Deseja continuar a operação?";
                        if (MessageDG.ShowQuestionYesNo(this, "Taxa de Serviço", message) == MessageDG.MessageResponse.No)
                        {
                            return;
                        }
                    }
                }

                string valueTableLocked = "";
                decimal total = 0;
                decimal totalService = 0;
                // Worked example: board A has SubTotal 30 and Service 3; board B has SubTotal 20,
                // Service 2, MinConsumption 10 and FlagPrice set. With the first board's service
                // flag on, the total is 30 + 20 + 10 + (3 + 2) = 65. With that flag off, no
                // service is added at all.
                foreach (var item in dicListItems.Values)
                {
                    total = total + item.SubTotal;
                    if (dicListItems.Values.First().FlagService == true) totalService = totalService + item.Service;
                    if (item.FlagPrice == true)
                    {
                        total = total + item.MinConsumption;
                    }

                    // Board numbers of locked cards are gathered into a list such as "4,9", and
                    // the payment is refused with that list when it is not empty.
                    if (Function.VerifyCardIsLocked(item.BoardNumber.ToString()) != null)
                    {
                        if (valueTableLocked != "")
                        {
                            valueTableLocked += ",";
                        }
                        valueTableLocked = valueTableLocked + item.BoardNumber.ToString();
                    }
                }
                total += totalService;
                if (valueTableLocked != "")
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(6019) + "\n" + valueTableLocked);
                    return;
                }

                List<InvoicePaymentDetailsBE> listPayments = new List<InvoicePaymentDetailsBE>();
                // Created on both paths, because its CashierAccount and the dialog object itself
                // are passed on to the closing call later.
                PaymentWT paymentDialog = new PaymentWT(this, 0, total, false, null, true);
                decimal exchange = 0;
                decimal delivered = 0;

                ResponseType response;
                
                // On the keyboard path one payment line covers the whole total, using the payment
                // type from the FCONTA_ code; its mechanism defaults to "NU" when the type defines
                // none. An unknown type id shows an error and is treated as Cancel.
                if (_isFromKEyboard)
                {
                    var paymenttTypeBE = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == _paimentTypeId);
                    if (paymenttTypeBE == null)
                    {
                        MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(42461));
                        response = ResponseType.Cancel;
                    }
                    else
                    {
                        listPayments.Add(new InvoicePaymentDetailsBE(
                            0, 0, 0,
                            GlobalVars.GlobalActualCurrency.Id,
                            GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                            paymenttTypeBE.Id, total,
                            string.IsNullOrEmpty(paymenttTypeBE.PaymentMechanism) ? "NU" : paymenttTypeBE.PaymentMechanism,
                            false,
                            paymenttTypeBE.SendToCheckingAccount,
                            0.0m));

                        response = ResponseType.Accept;
                    }
                }
                else
                {
                    response = (ResponseType)paymentDialog.Run();
                    listPayments = paymentDialog.ListInvoiceDetails;
                    exchange = paymentDialog.Exchange;
                    delivered = paymentDialog.Delivered;
                }
                // Cleared on both paths, so the next use of the pay button runs the payment dialog
                // again unless a new FCONTA_ code sets it.
                _isFromKEyboard = false;

                // Continues only for an accepted response with at least one payment line.
                if ((int)response == (int)ResponseType.Accept
                    && listPayments != null
                    && listPayments.Count > 0)
                {
                    ItemsSelectionWT.GetInstance().totalPriceValue = 0;

                    int boardNumber = 0;
                    int employeeNumber = 0;

                    decimal minilDiscyoukVal = 0;
                    decimal minimumPrice = 0;

                    SeriesDiscountBE quantityItem = new SeriesDiscountBE();

                    // The board the dictionary enumerates first becomes the target that receives
                    // all the lines and is invoiced.
                    int boardIdToVerifySeriesDiscount = dicListItems.Values.First().BoardNumber;

                    XConfigBE config;
                    RalnoRa.Data.XConfigMemoryHelper configH = new RalnoRa.Data.XConfigMemoryHelper();
                    config = configH.Get(IniFile.ConfigID);
                    int documentTypeId = 0;
                    XConfigDocumentsTypesBE documentTypeBE;

                    SaleZoneAreaObjectBE bp = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardIdToVerifySeriesDiscount);
                    // Snapshot of the target board's lines taken before any merging;
                    // ResetDocuments writes it back if closing fails.
                    List<DocumentBodyBE> firstDocumentBodyBEList = (new SalesDocumentProvider().GetAllTableDocuments("TmpDocumentsTables", boardIdToVerifySeriesDiscount));
                    if (bp == null)
                    {
                        bp = new SaleZoneAreaObjectBE();
                        bp.Id = boardIdToVerifySeriesDiscount;
                    }

                    // The document type is taken from the first positive value in this order: the
                    // globally selected type, the board default, the employee default, the
                    // terminal default, and finally 1.
                    if (GlobalVars.GlobalSelectedDocumentTypeId > 0)
                    {
                        documentTypeId = GlobalVars.GlobalSelectedDocumentTypeId;
                    }
                    else if (bp.DefaultDocumentTypeId > 0)
                    {
                        documentTypeId = bp.DefaultDocumentTypeId;
                    }
                    else if (employee.DefaultDocumentTypeId > 0)
                    {
                        documentTypeId = employee.DefaultDocumentTypeId;
                    }
                    else if (IniFile.TerminalConfiguration.DefaultDocumentTypeId > 0)
                    {
                        documentTypeId = IniFile.TerminalConfiguration.DefaultDocumentTypeId;
                    }
                    else
                    {
                        documentTypeId = 1;
                    }

                    string resultMessage = "";
                    documentTypeBE = Function.GetDocumentTypeById(documentTypeId);
                    // For Portugal, documents with key ids "VB" or "VD" are refused once the
                    // session date reaches the cutoff checked in the code.
                    if (SolroMex.ClientCountryCode == (int)ClientLicenesCountry.Portugal)
                    {
                        if (documentTypeBE.KeyId == "VB" || documentTypeBE.KeyId == "VD")
                        {
                            if (config.SessionDate >= new DateTime(2013, 1, 1))
                            {
                                resultMessage = "O Decreto-Lei n.º197/2012, que altera o Código do IVA, evidencia que os sujeitos passivos não podem emitir e entregar documentos de natureza diferente de Factura para titular a transmissao de bens ou prestação de serviços aos respectivos adquirentes ou destinatários, sob pena de aplicação das penalidades legalmente previstas. Este diploma entra em vigor a 1 de Janeiro de 2013, por isso, este documento não poderá ser emitido.";
                                MessageDG.ShowExclamation(this, Constant.ApplicationName, resultMessage);
                                return;
                            }
                        }
                    }

                    // The document type's limit is converted to the active currency, and both
                    // sides are rounded to 2 places. If the total is above the limit the payment
                    // stops, with one message for invoice type "FS" and another for every other
                    // type.
                    if (Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(documentTypeBE.LimitValue), 2) < Math.Round(total, 2))
                    {
                        if (documentTypeBE.InvoiceType == "FS")
                            MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, "O valor da Fatura Simplificada é superior ao definido no Artigo 40 do CIVA como admissível para emissão deste documento, com este conjunto de artigos e valores.\nTerá que emitir uma Fatura.");
                        else
                            MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, "O valor do documento ultrapassa o limite definido nas configurações de documentos.\nNão é possível concluir a operação.");

                        return;
                    }

                    // Above the full-information limit the customer must meet the full fiscal-data
                    // requirements. When the customer's VAT equals the literal checked here, a
                    // customer chooser is run, and outside Brazil the payment continues only if
                    // the chosen customer meets the requirements. Any other customer that fails
                    // outside Brazil gets a customer editor, and the payment stops. In Brazil a
                    // customer that fails, other than the one with that VAT literal, does not stop
                    // the payment.
                    if (Math.Round(documentTypeBE.FullInfoLimit, 2) < Math.Round(total, 2))
                    {
                        var teste = RalnoRa.Business.EntityValidator.CustomerMeetsFullFiscalDataRequirements(GlobalVars.GlobalCustomer);
                        if (teste == false)
                        {
                            if (GlobalVars.GlobalCustomer.Vat == "999999990")
                            {
                                CustomerChooserUI customerChooser = new CustomerChooserUI("", this, true, DialogFlags.Modal);
                                int value = customerChooser.Run();
                                if (value != (int)ResponseType.Accept)
                                {
                                    return;
                                }

                                if (RalnoRa.Business.EntityValidator.CustomerMeetsFullFiscalDataRequirements(GlobalVars.GlobalCustomer) == false
                                && SolroMex.ClientCountryCode != (int)ClientLicenesCountry.Brazil)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                if (SolroMex.ClientCountryCode != (int)ClientLicenesCountry.Brazil)
                                {
                                    var customer = GlobalVars.GlobalCustomer;

                                    CustomerTempUI customerTempUI = new CustomerTempUI(mainWindow, false, customer, "",false);
                                    customerTempUI.ShowAll();
                                    return;
                                }
                            }
                        }
                    }
                    else if (Math.Round(documentTypeBE.NifLimit, 2) < Math.Round(total, 2))
                    {
                        if (GlobalVars.GlobalCustomer.Vat == "999999990" || GlobalVars.GlobalCustomer.Vat == "")
                        {
                            ItemsSelectionWT.GetInstance().CONTRIBUINTE();
                            return;
                        }
                    }

                    _totalPersons = 0;
                    bool flagService = false;
                    if (dicListItems.Values != null && dicListItems.Values.Count > 0)
                    {
                        flagService = dicListItems.Values.First().FlagService;
                    }

                    // The first board seen sets boardNumber and employeeNumber for the whole
                    // payment. minilDiscyoukVal sums the subtotals, and minimumPrice sums the
                    // top-ups of boards with FlagPrice. Persons count 0 or less as 1, so boards
                    // with 2, 0 and 4 give 7. The observation string grows as the board label
                    // followed by "3,5,8", and every other board's lines are copied into the
                    // target board's temporary rows.
                    foreach (var t in dicListItems.Values)
                    {
                        boardNumber = (boardNumber == 0) ? t.BoardNumber : boardNumber;
                        employeeNumber = (employeeNumber == 0) ? t.EmployeeNumber : employeeNumber;
                        minilDiscyoukVal = minilDiscyoukVal + t.SubTotal;

                        if (t.FlagPrice == true)
                        {
                            minimumPrice = minimumPrice + t.MinConsumption;
                        }
                        _totalPersons += (t.NumberPersons <= 0 ? 1 : t.NumberPersons);

                        if (RalnoRa.Utils.GlobalVars.GlobalPaymanyObsString != "")
                        {
                            RalnoRa.Utils.GlobalVars.GlobalPaymanyObsString += "," + t.BoardNumber.ToString();
                        }

                        else
                        {
                            RalnoRa.Utils.GlobalVars.GlobalPaymanyObsString = GlobalVars.GlobalTranslateConfigLangBE.Translate() + " " + t.BoardNumber.ToString();
                        }

                        if (t.BoardNumber != boardNumber)
                        {
                            RalnoRa.Business.DocumentBodyBO.GetInstance().CopyToTemporaryTable("TmpDocumentsTables", t.BoardNumber, boardNumber);
                        }
                    }

                    {
                        List<DocumentBodyBE> documentBodys;
                        SalesDocumentProvider salesProvider = new SalesDocumentProvider();
                        documentBodys = salesProvider.GetAllTableDocuments("TmpDocumentsTables", boardNumber);
                        // With more than one board, the merged lines receive the uniform discount
                        // from CalculateAverageDiscount before closing.
                        if (dicListItems.Count > 1)
                        {
                            CalculateAverageDiscount(documentBodys);
                        }
                    }
                    
                    // These globals carry the merged payment's context into ItemsSelectionWT.
                    // GlobalTmpServiceTaxes and GlobalTmpMinimumPrice use 1 for yes and 2 for no,
                    // and the finally block puts them back to 0.
                    ItemsSelectionWT.GetInstance().totalPriceValue += minimumPrice;
                    GlobalVars.GlobalTmpServiceTaxes = flagService == true ? 1 : 2;
                    GlobalVars.GlobalTmpMinimumPrice = (minimumPrice > 0) ? 1 : 2;
                    GlobalVars.GlobalPaymany = true;
                    GlobalVars.GlobalPAYMANYService = totalService;
                    GlobalVars.GlobalServiceTaxPrice = GlobalVars.GlobalPAYMANYService;

                    {
                        // The target board's record receives the total person count and is created
                        // when missing; ServiceTxSuspended is set on the object after it has been
                        // saved.
                        SaleZoneAreaObjectBE boardPayment = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardIdToVerifySeriesDiscount);
                        if (boardPayment == null)
                        {
                            boardPayment = new SaleZoneAreaObjectBE();
                            boardPayment.Id = boardIdToVerifySeriesDiscount;
                            boardPayment.NumberPersons = _totalPersons;
                            DataOperationsManager.Save(_szaoProvider, boardPayment, true);
                        }
                        else
                        {
                            boardPayment.NumberPersons = _totalPersons;
                            DataOperationsManager.Save(_szaoProvider, boardPayment);
                        }
                        boardPayment.ServiceTxSuspended = !flagService;

                        try
                        {
                            // Cleared first so that a non-null value after closing comes from this
                            // payment; it is then used to remove the paid lines from the tables.
                            GlobalVars.GlobalLastSaleInformation = null;
                            // The payment type passed to the closing call is taken from the first
                            // payment line only.
                            var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == listPayments[0].PaymentTypeId);
                            // When any minimum-consumption top-up applies, its line is inserted on
                            // the target board. PCONSUMO_FLAG is then set around FECHA_CONTA_N and
                            // cleared on both outcomes; a failed close restores the first board's
                            // lines and returns.
                            if (GlobalVars.GlobalTmpMinimumPrice == 1)
                            {
                                if (minimumPrice > 0)
                                {
                                    Function.InsertMinimumConsumptionPrice(boardIdToVerifySeriesDiscount, employeeNumber, minimumPrice, false, RalnoRa.Data.Db.CurrentDatabase.Clone());
                                }
                                MainWindow.PCONSUMO_FLAG = true;
                                if (ItemsSelectionWT.GetInstance().FECHA_CONTA_N(boardIdToVerifySeriesDiscount, employeeNumber, paymentType, false, IniFile.Terminal, 1, listPayments, false, false, false,
                                    exchange, delivered, 0, GlobalVars.GlobalCustomer, paymentDialog.CashierAccount, null, paymentDialog, null, null, true, true) == false)
                                {
                                    ResetDocuments(boardIdToVerifySeriesDiscount, firstDocumentBodyBEList, bp.NumberPersons, employeeNumber);
                                    MainWindow.PCONSUMO_FLAG = false;
                                    return;
                                }
                                MainWindow.PCONSUMO_FLAG = false;
                                if (GlobalVars.GlobalLastSaleInformation != null)
                                {
                                    RalnoRa.Business.DocumentBodyBO.GetInstance().RemovePaidLinesFromTables(GlobalVars.GlobalLastSaleInformation.DocumentGuid);
                                }
                            }
                            else
                            {
                                // Without a top-up the invoice is built from billing properties.
                                // The flag named for releasing the terminal's board locks before
                                // setting a new lock is turned off; this dialog's locks are
                                // released through TableUnlockAll after success.
                                LR_Business.InvoiceGeneration.XRestInvoiceProperties invoiceProperties = LR_Business.InvoiceGeneration.InvoicingHelper.GenerateBillingProperties(boardNumber, employeeNumber, paymentType, false, IniFile.Terminal, 1, listPayments, false, false, false,
                                    exchange, delivered, 0, GlobalVars.GlobalCustomer, ItemsSelectionWT.GetInstance().GetTotalValue(), paymentDialog.CashierAccount, null, paymentDialog, null, null, true, true);
                                invoiceProperties.ResetAllFlagsSetup.ReleaseBoardsLockForTerminalBeforeSettingNewLock = false;

                                if (ItemsSelectionWT.GetInstance().FECHA_CONTA_N(invoiceProperties) == false)
                                {
                                    ResetDocuments(boardIdToVerifySeriesDiscount, firstDocumentBodyBEList, bp.NumberPersons, employeeNumber);
                                    return;
                                }

                                if (GlobalVars.GlobalLastSaleInformation != null)
                                {
                                    RalnoRa.Business.DocumentBodyBO.GetInstance().RemovePaidLinesFromTables(GlobalVars.GlobalLastSaleInformation.DocumentGuid);
                                }
                            }

                            // After a successful close every board is closed and shown as
                            // Finalized. When transaction history is on, each line of a board
                            // other than the target is logged as moved into it. The temporary rows
                            // of those other boards are deleted.
                            foreach (var t in dicListItems.Values)
                            {
                                RalnoRa.Business.TableManager.GetInstance().CloseBoard(t.BoardNumber);
                                ItemsSelectionWT.GetInstance().mainWindow.UpdateBoards(t.BoardNumber, decimal.MinValue, BoardStatus.Finalized);
                                if (GlobalVars.GlobalTransactionHistory == true)
                                {
                                    foreach (RalnoRa.Entities.DocumentBodyBE doc in t.ListDocuments)
                                    {
                                        RalnoRa.Entities.TransactionHistoryBE tb = new RalnoRa.Entities.TransactionHistoryBE();
                                        if (GlobalVars.GlobalCustomer != null)
                                        {
                                            tb.EntityKeyId = GlobalVars.GlobalCustomer.KeyId;
                                            tb.EntityDescription = GlobalVars.GlobalCustomer.Name;
                                        }
                                        tb.InitialTable = t.BoardNumber;
                                        tb.FinalTable = boardNumber;
                                        tb.Employee = employeeNumber;
                                        tb.ItemKeyId = doc.ItemKeyId;
                                        tb.Quantity = doc.Quantity;
                                        tb.TransactionValue = doc.Total;
                                        tb.Date = DateTime.Now;
                                        tb.Function = "PAYMANY";

                                        if (tb.InitialTable != tb.FinalTable)
                                        {
                                            new RalnoRa.Data.Providers.TransactionHistoryProvider().Insert(tb);
                                        }
                                    }
                                }

                                RalnoRa.Utils.GlobalVars.GlobalPaymanyObsString = "";

                                if (t.BoardNumber != boardNumber)
                                {
                                    // The board number is an int, so the command text holds only
                                    // digits.
                                    RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand("delete from TmpDocumentsTables where SaleZoneAreaObjectId = " + t.BoardNumber.ToString() + ";");
                                }
                            }
                            GlobalVars.GlobalPAYMANYService = 0;
                            GlobalVars.GlobalServiceTaxPrice = 0;
                        }
                        catch (Exception e)
                        {
                            MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(43993));
                            ResetDocuments(boardIdToVerifySeriesDiscount, firstDocumentBodyBEList, bp.NumberPersons, employeeNumber);
                            Log.Write(e);
                            return;
                        }

                        // Sets the main screen's total. For example, with SumTotal 65,
                        // minilDiscyoukVal 60 and minimumPrice 10: both flags on gives 75, minimum
                        // only gives 70, service only gives 65, and neither gives 60.
                        if (GlobalVars.GlobalTmpMinimumPrice == 1 && GlobalVars.GlobalTmpServiceTaxes == 1)
                        {
                            ItemsSelectionWT.GetInstance().SetTotalValue(SumTotal + minimumPrice);
                        }
                        else if (GlobalVars.GlobalTmpMinimumPrice == 1 && GlobalVars.GlobalTmpServiceTaxes != 1)
                        {
                            ItemsSelectionWT.GetInstance().SetTotalValue(minilDiscyoukVal + minimumPrice);
                        }
                        else if (GlobalVars.GlobalTmpMinimumPrice != 1 && GlobalVars.GlobalTmpServiceTaxes == 1)
                        {
                            ItemsSelectionWT.GetInstance().SetTotalValue(SumTotal);
                        }
                        else
                        {
                            ItemsSelectionWT.GetInstance().SetTotalValue(minilDiscyoukVal);
                        }
                        TableUnlockAll();
                        this.Destroy();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Logger.Error(ex, "OnButtonPayUnicClicked");
            }
            finally
            {
                GlobalVars.GlobalTmpServiceTaxes = 0;
                GlobalVars.GlobalTmpMinimumPrice = 0;
                GlobalVars.GlobalTmpBrazilVat = null;
                GlobalVars.GlobalPaymany = false;
                Logger.Debug("{Method}: Completed", "OnButtonPayUnicClicked");
            }
        }

        /// <summary>
        /// Returns the service tax for a board as if the tax were active. The cached board's
        /// suspended and cancelled flags are cleared only for the duration of CalculateServiceTax,
        /// and the finally block restores them even when the calculation throws. Whether the amount
        /// is charged is decided later by FlagService. An unknown board returns 0.
        /// </summary>
        private static decimal CalculateIndividualServiceTax(int boardNumber, List<DocumentBodyBE> listDocuments)
        {
            var board = GlobalVars.GlobalListBoardsBD.FirstOrDefault(b => b.Id == boardNumber);
            if (board == null)
            {
                return 0.0m;
            }

            bool serviceTxSuspended = board.ServiceTxSuspended;
            bool serviceTxCanceled = board.ServiceTxCanceled;
            try
            {
                board.ServiceTxSuspended = false;
                board.ServiceTxCanceled = false;
                return _documentBodyBO.CalculateServiceTax(listDocuments, false);
            }
            finally
            {
                board.ServiceTxSuspended = serviceTxSuspended;
                board.ServiceTxCanceled = serviceTxCanceled;
            }
        }

        /// <summary>
        /// Rolls the target board back after a failed merged payment. Its temporary lines are
        /// replaced by the snapshot taken before merging, its person count is restored, and the
        /// board is sent through ENVIA. The payment globals for observations and service are then
        /// cleared.
        /// </summary>
        private static void ResetDocuments(int tableNumber, List<DocumentBodyBE> documentsFromFirstTable, int numberOfPersonsFromFirstTable, int employeeNumber)
        {
            RalnoRa.Business.DocumentBodyBO.GetInstance().DeleteFromTemporaryTable("tmpdocumentstables", tableNumber);
            var salesDocumenteProvider = new RalnoRa.Data.SalesDocumentProvider();
            documentsFromFirstTable.ForEach(document => salesDocumenteProvider.DocumentBodyInsert(document, "tmpdocumentstables"));
            ResetNumberOfPersons(tableNumber, numberOfPersonsFromFirstTable);
            ItemsSelectionWT.GetInstance().ENVIA(RalnoRa.Data.Db.CurrentDatabase.Clone(), tableNumber, employeeNumber, false, false, IniFile.Terminal);
            RalnoRa.Utils.GlobalVars.GlobalPaymanyObsString = "";
            RalnoRa.Utils.GlobalVars.GlobalPAYMANYService = 0;
            RalnoRa.Utils.GlobalVars.GlobalServiceTaxPrice = 0;
        }

        /// <summary>
        /// Updates the person count on the board's record. When DbSelect returns null, the fresh
        /// entity's Id differs from tableNumber, so it is saved as a new record with that id.
        /// </summary>
        private static void ResetNumberOfPersons(int tableNumber, int numberOfPersons)
        {
            var sao = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(tableNumber) ?? new RalnoRa.Entities.SaleZoneAreaObjectBE();
            bool isNew = (sao.Id != tableNumber);
            if (isNew == true)
            {
                sao.Id = tableNumber;
            }
            sao.NumberPersons = numberOfPersons;
            DataOperationsManager.Save(_szaoProvider, sao, isNew);
        }

        /// <summary>
        /// Pays each loaded board with its own document, all with one payment method. A
        /// checking-account method needs a real customer (key "0" opens the chooser) and a
        /// confirmed PaymentModeDG. Each board is closed through PCONSUMO when its
        /// minimum-consumption flag is set and through FECHA_CONTA_N otherwise. A failed board
        /// returns at once: boards already closed stay closed, and the dialog remains open.
        /// </summary>
        protected void OnButtonPaySeparateClicked(object sender)
        {
            Logger.Debug("{Method}:", "OnButtonPaySeparateClicked");
            try
            {
                // FirstOrDefault means a missing employee skips the permission check instead of
                // throwing.
                var employee = (UserBE)RalnoRa.Utils.GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber);
                if (employee != null
                    && Function.ValidatePermission(employee, Permission.ForceCloseAccount) == false
                    && Function.ValidatePermission(employee, Permission.CloseAccount) == false)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
                    return;
                }

                // Reset so that only this run's board totals are added to it.
                ItemsSelectionWT.GetInstance().totalPriceValue = 0;

                PaymentMethodsUI paymentMethod = new PaymentMethodsUI(mainWindow, PaymentMethodsUI.ShowOptions.ShowAll);
                paymentMethod.Modal = true;
                int response = paymentMethod.Run();
                int paymentMethodId = paymentMethod.Return;
                if (response == (int)ResponseType.Accept)
                {
                    var customer = GlobalVars.GlobalCustomer.Clone();
                    var paymentType = GlobalVars.GlobalListPaymentType.Where(x => x.Id.Equals(paymentMethodId)).FirstOrDefault();
                    if (paymentType != null && paymentType.SendToCheckingAccount == true)
                    {
                        if (customer.KeyId == "0")
                        {
                            CustomerChooserUI customerDlgUI = new CustomerChooserUI("Cliente", this, true, DialogFlags.DestroyWithParent);
                            ResponseType customerId = (ResponseType)customerDlgUI.Run();
                            if (GlobalVars.GlobalCustomer.KeyId == "0" || customerId != ResponseType.Accept)
                            {
                                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(46215));
                                return;
                            }
                            customer = GlobalVars.GlobalCustomer.Clone();
                        }
                                
                        var modeDG = new PaymentModeDG(mainWindow);
                        var okDG = modeDG.Run();
                        if (okDG != (int)ResponseType.Accept)
                        {
                            return;
                        }

                    }
                    
                    // The due date is captured once and put back before each board, so every
                    // invoice starts from the same value.
                    var dateCopy = GlobalVars.DueDateInvoice;
                    foreach (var t in dicListItems.Values)
                    {
                        GlobalVars.DueDateInvoice = dateCopy;

                        // In Brazil each board's cached ServiceTxSuspended follows its own service
                        // flag before it is closed.
                        if (SolroMex.ClientCountryCode == (int)ClientLicenesCountry.Brazil)
                        {
                            var board = GlobalVars.GlobalListBoardsBD.SingleOrDefault(o => o.Id == t.BoardNumber);
                            if (board != null)
                            {
                                board.ServiceTxSuspended = !t.FlagService;
                            }
                        }

                        GlobalVars.GlobalTmpServiceTaxes = t.FlagService == true ? 1 : 2;
                        GlobalVars.GlobalTmpMinimumPrice = t.FlagPrice == true ? 1 : 2;
                        GlobalVars.GlobalPaymany = true;
                        if (GlobalVars.GlobalTmpMinimumPrice == 1)
                        {
                            MainWindow.SetCustomer(customer);
                            PConsumoAmounts pconsumoAmounts = new PConsumoAmounts();
                            // The delivered amount for the minimum-consumption close is the
                            // board's stored Total.
                            pconsumoAmounts.DeliveredValue = t.Total;
                            PConsumoExtraParameters pconsumoExtraParameters = new PConsumoExtraParameters()
                            {
                                ExternalFunction = false,
                                CashierAccount = paymentMethod.CashierAccount
                            };
                            pconsumoExtraParameters.ResetAllFlagsSetup.ReleaseBoardsLockForTerminalBeforeSettingNewLock = false;

                            if (ItemsSelectionWT.GetInstance().PCONSUMO(RalnoRa.Data.Db.CurrentDatabase.Clone(), t.BoardNumber, t.EmployeeNumber, paymentMethod.Return, true, pconsumoAmounts, pconsumoExtraParameters) == false)
                            {
                                return;
                            }
                        }
                        else
                        {
                            LR_Business.InvoiceGeneration.XRestInvoiceProperties invoicePros = LR_Business.InvoiceGeneration.InvoicingHelper.GenerateBillingProperties(t.BoardNumber, t.EmployeeNumber, MainWindow.GeneratePaymentTypeBE(paymentMethod.Return), false, IniFile.Terminal, 1, null, false, false, false,
                                0, 0, 0, customer, ItemsSelectionWT.GetInstance().GetTotalValue(), paymentMethod.CashierAccount, null, this, null, null, true, true);
                            // The same lock-related flag as in the merged payment is turned off
                            // before each board is closed.
                            invoicePros.ResetAllFlagsSetup.ReleaseBoardsLockForTerminalBeforeSettingNewLock = false;

                            if (ItemsSelectionWT.GetInstance().FECHA_CONTA_N(invoicePros) == false)
                            {
                                return;
                            }
                        }
                        ItemsSelectionWT.GetInstance().totalPriceValue += t.Total;
                    }
                    // The main screen total becomes both running sums added together, set only
                    // after every board has closed.
                    ItemsSelectionWT.GetInstance().SetTotalValue(SumTotal + SumTotalMinConsuption);
                    TableUnlockAll();
                    this.Destroy();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Logger.Error(ex, "OnButtonPaySeparateClicked");
            }
            finally
            {
                GlobalVars.GlobalTmpServiceTaxes = 0;
                GlobalVars.GlobalTmpMinimumPrice = 0;
                GlobalVars.GlobalTmpBrazilVat = null;
                GlobalVars.GlobalPaymany = false;
                Logger.Debug("{Method}: Completed", "OnButtonPaySeparateClicked");
            }
        }

        /// <summary>
        /// Undoes LoadWidget for one board. The entry and its widget are removed, a new slot button
        /// with the same Position takes its place, and the widget's Total and MinConsumption come
        /// off the running sums. PaymanyChanged is raised and the board is unlocked. Any exception
        /// is only logged.
        /// </summary>
        protected void OnRemoveItem(XDctrBoardDetail Obj)
        {
            try
            {
                this.dicListItems.Remove(Obj.BoardNumber);
                this.tableBase.Remove(Obj);
                buttonAdd = new Gtk.Button(Language.Translate(12248));
                buttonAdd.Name = Obj.Position.ToString();
                buttonAdd.Clicked += this.OnClick;

                this.InsertOnTable(Obj.Position, buttonAdd);

                this.SumTotal = this.SumTotal - Obj.Total;
                this.SumTotalMinConsuption = this.SumTotalMinConsuption - Obj.MinConsumption;
                // UpdateTotalValue on the next line overwrites this label from the remaining
                // boards' flags.
                this.SetTotalValue(this.SumTotal);
                UpdateTotalValue();
                OnPaymanyChanged(dicListItems, SumTotal);
                TableUnlock(Obj.BoardNumber);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Stores the new minimum-consumption flag and recomputes the board's displayed total as
        /// SubTotal, plus MinConsumption when flagged, plus Service when flagged. When both flags
        /// are on and MinConsumption is positive, Service is taken off again. For example, SubTotal
        /// 40, top-up 10 and service 4 give 50 with both flags on, 44 with service only and 50 with
        /// the minimum only.
        /// </summary>
        protected void OnChangeMinimumPrice(bool newValue, int boardNumber)
        {
            var paimanyStruct = this.dicListItems[boardNumber];
            paimanyStruct.FlagPrice = newValue;
            // Written back so the change holds whether PaymanyStruct is a value type or a
            // reference type.
            this.dicListItems[boardNumber] = paimanyStruct;
            decimal valueToDisplay = 0;
            valueToDisplay += paimanyStruct.SubTotal;
            if (paimanyStruct.FlagPrice == true)
            {
                valueToDisplay += paimanyStruct.MinConsumption;
            }
            if (paimanyStruct.FlagService == true)
            {
                valueToDisplay += paimanyStruct.Service;
            }

            if (paimanyStruct.FlagPrice == true && paimanyStruct.MinConsumption > 0 && paimanyStruct.FlagService == true)
            {
                valueToDisplay -= paimanyStruct.Service;
            }

            dicListItems[boardNumber].BoardDetailWT.ChangeTotalLabel(valueToDisplay);
            UpdateTotalValue();
        }

        /// <summary>
        /// Same recalculation and write-back as OnChangeMinimumPrice, triggered by the board
        /// widget's service-tax toggle instead.
        /// </summary>
        protected void OnChangeServiceTax(bool newValue, int boardNumber)
        {
            var paimanyStruct = this.dicListItems[boardNumber];
            paimanyStruct.FlagService = newValue;
            this.dicListItems[boardNumber] = paimanyStruct;
            decimal valueToDisplay = 0;
            valueToDisplay += paimanyStruct.SubTotal;
            if (paimanyStruct.FlagPrice == true)
            {
                valueToDisplay += paimanyStruct.MinConsumption;
            }
            if (paimanyStruct.FlagService == true)
            {
                valueToDisplay += paimanyStruct.Service;
            }

            if (paimanyStruct.FlagPrice == true && paimanyStruct.MinConsumption > 0 && paimanyStruct.FlagService == true)
            {
                valueToDisplay -= paimanyStruct.Service;
            }

            dicListItems[boardNumber].BoardDetailWT.ChangeTotalLabel(valueToDisplay);
            UpdateTotalValue();
        }

        /// <summary>
        /// Opens a small, undecorated modal window whose read-only entry echoes what is typed;
        /// BarcodeString starts with the key that opened it.
        /// </summary>
        private void ShowInputBox(string FirtChar)
        {
            BarcodeString = FirtChar;
            win = new Gtk.Window(Gtk.WindowType.Toplevel);

            win.Modal = true;
            win.CanFocus = false;
            win.Decorated = false;
            win.TransientFor = this;
            win.TypeHint = Gdk.WindowTypeHint.Dialog;

            win.WindowPosition = WindowPosition.CenterAlways;
            entryInputBox = new Gtk.Entry();
            entryInputBox.HeightRequest = 60;
            entryInputBox.WidthRequest = 300;
            entryInputBox.Text = BarcodeString;
            entryInputBox.IsEditable = false;
            entryInputBox.ModifyFont(Pango.FontDescription.FromString("Arial 20"));
            win.Add(entryInputBox);

            win.ShowAll();

            entryInputBox.KeyReleaseEvent += this.OnInpupBoxKeyRelese;

            win.ShowAll();
        }

        /// <summary>
        /// Backspace removes the last character, and letters, digits and special characters are
        /// appended. On Enter, barcode masks are applied when any exist and the text is then
        /// handled as a command or as a board number. The commands are "APAGA" (remove a board),
        /// "SAIR" (cancel the dialog) and "FCONTA_&lt;id&gt;" (pay all with payment type id). Any
        /// other text loads the board into the last free slot found.
        /// </summary>
        private void OnInpupBoxKeyRelese(object o, KeyReleaseEventArgs args)
        {
            // Backspace on an empty string changes nothing.
            if (args.Event.Key == Key.BackSpace && BarcodeString.Length > 0)
            {
                BarcodeString = BarcodeString.Substring(0, BarcodeString.Length - 1);
                entryInputBox.Text = BarcodeString;
            }

            else if (KeyboardMapper.IsNumber(args.Event.Key) ||
                         KeyboardMapper.IsLetter(args.Event.Key) ||
                         KeyboardMapper.IsSpecialCharacter(args.Event.KeyValue))
            {
                BarcodeString += KeyboardMapper.GetCharFromKey(args.Event.KeyValue);
                entryInputBox.Text = BarcodeString;
            }
            else if (args.Event.Key == Key.Return || args.Event.Key == Key.KP_Enter)
            {
                try
                {
                    string maskString;
                    MaskTypes maskType;
                    // A mask is applied only when masks are configured and ApplyBarcodeMasks
                    // succeeds; the mask's output then replaces the typed text before any command
                    // matching.
                    if (GlobalVars.GlobalBarcodeMasksList.Count > 0 && _commandReceiver.ApplyBarcodeMasks(BarcodeString, out maskString, out maskType) == true)
                    {
                        BarcodeString = maskString;
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
                int boardNumber = Function.GetCardNumber(BarcodeString);
                #region REMOVE BOARD WITH DELETE SC CODE
                // The remove command asks for a board number only while at least one board widget
                // is present. With no board widgets it falls through and the text is handled like
                // any other input.
                if (RalnoRa.Utils.Localization.PTFunction(BarcodeString.ToUpper()).Equals("APAGA"))
                {
                    if (this.tableBase.Children.Any(a => a.GetType() == typeof(XDctrBoardDetail)))
                    {
                        String tableString = CommandReceiver.ShowRequestWindow(this, Language.Translate(42462), 15);
                        int tableInt = -1;
                        win.Destroy();
                        // Text that does not parse as a whole number shows a message and removes
                        // nothing; a number that matches no widget also removes nothing.
                        if (!Int32.TryParse(tableString, out tableInt))
                        {
                            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(42463));
                            return;
                        }

                        foreach (XDctrBoardDetail child in this.tableBase.Children.OfType<XDctrBoardDetail>())
                        {
                            if (child.BoardNumber == tableInt)
                            {
                                OnRemoveItem(child);
                                break;
                            }
                        }
                        return;
                    }
                }
                #endregion

                #region BACK TO MULTIPLE PAYMENTS SC CODE
                if (RalnoRa.Utils.Localization.PTFunction(BarcodeString.ToUpper()).Equals("SAIR"))
                {
                    win.Destroy();
                    OnButtonCancelClicked(null);
                    return;
                }
                #endregion

                #region PAYMENT BY SC
                // For example, "FCONTA_3" sets _paimentTypeId to 3; if the part after the
                // underscore does not parse, it is 0 and the pay handler reports an unknown type.
                if (RalnoRa.Utils.Localization.PTFunction(BarcodeString.ToUpper()).StartsWith("FCONTA_"))
                {
                    _isFromKEyboard = true;
                    Int32.TryParse(BarcodeString.Split('_')[1], out _paimentTypeId);
                    OnButtonPayUnicClicked(null);
                    win.Destroy();
                    return;
                }
                #endregion

                int buttonAddPosition = -1;
                // Scans from the last child backwards for a button carrying the slot label set in
                // LoadButtons; its Name gives the target position.
                for (int i = this.tableBase.Children.Length - 1; i >= 0; i--)
                {
                    if (this.tableBase.Children[i].GetType() == typeof(Gtk.Button)
                        && ((Gtk.Button)this.tableBase.Children[i]).Label == Language.Translate(12248))
                    {
                        buttonAddPosition = i;
                        break;
                    }
                }

                // With no free slot left, the input box is closed and the entry is dropped.
                if (buttonAddPosition == -1)
                {
                    win.Destroy();
                    return;
                }
                int position = Convert.ToInt32(((Gtk.Button)this.tableBase.Children[buttonAddPosition]).Name);
                if (!dicListItems.ContainsKey(boardNumber))
                {
                    LoadWidget(boardNumber, position, (Gtk.Button)this.tableBase.Children[buttonAddPosition]);
                    win.Destroy();
                }
                else
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(12250, GlobalVars.GlobalTranslateConfigLangBE.Translate()));
                    win.Destroy();
                }
            }
        }

        /// <summary>
        /// Text gathered in the input box; ShowInputBox sets it again each time the box opens.
        /// </summary>
        string BarcodeString = "";
        /// <summary>
        /// A J released after left Ctrl is swallowed, and so is any J released while the press flag
        /// is still set; the flag stays set until such a J clears it. Otherwise a printable key
        /// opens the input box, but only when the terminal has direct barcode, unlimited tables or
        /// keyboard-only mode enabled. The last released key is recorded on every other path.
        /// </summary>
        protected void OnKeyRealise(object o, KeyReleaseEventArgs args)
        {
            if ((_lastKeyRelese == Key.Control_L && args.Event.Key == Key.j)
                || (_leftControlPress == true && args.Event.Key == Key.j))
            {
                _lastKeyRelese = args.Event.Key;
                _leftControlPress = false;
                return;
            }

            if (KeyboardMapper.IsNumber(args.Event.Key) ||
                         KeyboardMapper.IsLetter(args.Event.Key) ||
                         KeyboardMapper.IsSpecialCharacter(args.Event.KeyValue))
            {
                if (IniFile.TerminalConfiguration.DirectBarcode
                    || IniFile.TerminalConfiguration.UnlimitedNumberTables
                    || IniFile.TerminalConfiguration.KeyboardOnly)
                {
                    ShowInputBox(KeyboardMapper.GetCharFromKey(args.Event.KeyValue));
                }
            }
            _lastKeyRelese = args.Event.Key;
        }

        /// <summary>
        /// Recomputes the grand total from the stored flags with the same rule as
        /// OnChangeMinimumPrice, so a board with both flags on and a positive minimum adds SubTotal
        /// plus MinConsumption with no service.
        /// </summary>
        protected void UpdateTotalValue()
        {
            decimal total = 0;
            foreach (var item in dicListItems.Values)
            {
                total += item.SubTotal;
                if (item.FlagPrice == true)
                {
                    total += item.MinConsumption;
                }
                if (item.FlagService == true)
                {
                    total += item.Service;
                }

                if (item.FlagPrice == true && item.MinConsumption > 0 && item.FlagService == true)
                {
                    total -= item.Service;
                }
            }
            SetTotalValue(total);
        }

        /// <summary>
        /// Takes a long-duration exclusivity lock for this terminal, tagged with the dialog's group
        /// id. On failure it shows a message that ends with what VerifiyBoardExclusivity returns
        /// for the board, and returns false.
        /// </summary>
        private bool TableLock(int boardNumber)
        {
            if (RalnoRa.Business.TableManager.GetInstance().MarkBoardExclusivityLocksOfLongDurationOn(boardNumber, IniFile.Terminal, _lockGroupId) == false)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14158) + " " + RalnoRa.Business.TableManager.GetInstance().VerifiyBoardExclusivity(boardNumber).ToString() + ".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Releases the lock for one board, passing the global board number as the second argument.
        /// </summary>
        private void TableUnlock(int boardNumber)
        {
            RalnoRa.Business.TableManager.GetInstance().MarkBoardExclusivityLocksOfLongDurationOff(boardNumber, GlobalVars.GlobalBoardNumber);
        }

        /// <summary>
        /// Releases every lock tagged with this dialog's group id in one call, so boards locked by
        /// any path in LoadWidget are covered.
        /// </summary>
        private void TableUnlockAll()
        {
            RalnoRa.Business.TableManager.GetInstance().MarkBoardExclusivityLocksOfLongDurationOffGroupId(this._lockGroupId, GlobalVars.GlobalBoardNumber);
            this._lockedTables.Clear();
        }

        /// <summary>
        /// Runs when the dialog's close signal fires, such as on Escape. Locks are released first,
        /// with failures only logged, before the base handler runs.
        /// </summary>
        protected override void OnClose()
        {
            try
            {
                this.TableUnlockAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            base.OnClose();
        }
    }
}
