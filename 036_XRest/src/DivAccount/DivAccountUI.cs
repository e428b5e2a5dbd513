/*
 * Splits a table's bill into shares in a dialog and closes the account share by share. The
 * constructor loads cashier accounts and payment types, CreateTable builds one row per share
 * across seven column boxes, and DivEquals fills in the amounts. After that, RefreshValEntrys
 * spreads the remainder over the later rows whenever a row is edited. The pay button checks that
 * the shares add up to the total. It then hands off to DivByValue, which bills each share through
 * a table-wide discount and re-priced per-tax lines, or to DivByQuantity, which splits line
 * quantities into separate saved, paid and printed documents. Rows are paired across columns only
 * by the number at the end of each widget's name.
 */
using Gdk;
using Gtk;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Collections;
using static RalnoRa.Utils.Localization;
using XRest.Util;
using Widget = Gtk.Widget;
using RalnoRa.PosDevices;

namespace XRest.DivAccount
{
    /// <summary>
    /// Runs as a top-level dialog window. The summary entries entryTotal, entryEntregue and
    /// entryFalta hold the running totals as text, and every later step parses them again rather
    /// than keeping decimals. They must therefore stay in the culture's currency format, as written
    /// by ToString("0.00").
    /// </summary>
    public class DivAccountUI : Gtk.Window
    {
        #region Class DivAccountUI

        #region private 
        /// <summary>
        /// Shared NLog logger for the class; each pay path logs its start, completion and errors
        /// with the board number.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Table lines for the Quantity option, loaded once by DivEquals from TmpDocumentsTables;
        /// under Equal and Value it stays null. DivByQuantity splits these lines and
        /// HandleRemainingQuantities writes their reduced quantities back.
        /// </summary>
        private List<DocumentBodyBE> _documentBodiesList;
        /// <summary>
        /// Per-tax totals handed in by the caller, summed into totalHolder. DivByValue builds one
        /// line per element and reads element i alongside line i, so the two lists must keep the
        /// same order.
        /// </summary>
        private List<DocumentBodyTotalByTaxWithTaxBE> listTotalsByTax;
        /// <summary>
        /// Sum of the per-tax totals, set once in the constructor; groups of 30.00 and 12.50 give
        /// 42.50. Every proportion and share is computed against totalHolder plus serviceTaxValue.
        /// </summary>
        private decimal totalHolder;
        /// <summary>
        /// Service tax added on top of totalHolder. It stays zero unless DivEquals, in the Quantity
        /// option, finds the service tax conditions met; it then feeds entryTotal, the share
        /// amounts and the pricing in DivByValue.
        /// </summary>
        private decimal serviceTaxValue;

        // objetos da tabela central
        Entry entryValor;
        /// <summary>
        /// Row widgets are reassigned on every pass of CreateTable, so these fields only reference
        /// the last row built. Code that needs a given row finds it by name in the column boxes
        /// instead.
        /// </summary>
        ComboBox combo;
        Entry entryKeyId;
        Entry entryVat;
        XDctrButtonWT btAdd;
        XDctrButtonWT btSearch;

        /// <summary>
        /// Customers picked for rows, keyed by their VAT text. AddCustomer and SelectCustomer
        /// overwrite an existing key, so two rows with the same VAT resolve to the most recent
        /// pick. DivByValue and FillDocumentsPaymentInfo look up a row's entity here by its
        /// entryVat text.
        /// </summary>
        Dictionary<string, Entity> entitiesDictionary = new Dictionary<string, Entity>();
        /// <summary>
        /// Black, applied to the insensitive state of the three summary entries so their text stays
        /// readable while they are disabled.
        /// </summary>
        Gdk.Color texColor = new Gdk.Color(0x00, 0x00, 0x00);

        // guarda mesa de origem
        int BoardNumber;
        // empregado
        int EmployeeNumber;

        // tabela de contentores
        ScrolledWindow sw;
        /// <summary>
        /// Viewport and scrolled window that wrap the share grid; OnBtDivClicked destroys sw and
        /// CreateTable rebuilds both.
        /// </summary>
        Viewport vp;
        HBox hbox;
        /// <summary>
        /// Column boxes of the share grid. Each starts with a header label at child 0 and then
        /// holds one widget per row in the same order, so child i+1 of every column belongs to the
        /// same row. RemoveMissingEntries and ContinueDivision rely on that alignment.
        /// </summary>
        VBox vboxVal;
        VBox vboxKey;
        VBox vboxTipo;
        VBox vboxCli;
        VBox vboxCliVat;
        VBox vboxSearch;
        VBox vboxAdd;
        VBox _mainVBox;
        HBox _hButtonBox;

        /// <summary>
        /// Saves the table object; DivByValue and HandleRemainingQuantities use it to persist
        /// status, totals and head counts.
        /// </summary>
        private readonly SaleZoneAreaObjectProvider _szaoProvider = new SaleZoneAreaObjectProvider();
        
        // botão Pagar
        XDctrButtonWT btPagar;
        // botão Div
        XDctrButtonWT btDiv;
        // botão Cancelar
        XDctrButtonWT btCancelar;

        /// <summary>
        /// Reassigned for each of the three summary lines packed into _mainVBox.
        /// </summary>
        HBox _entrysHbox;
        VBox _tableBox;
        Fixed _mainFixed;
        Entry entryTotal, entryEntregue, entryFalta;
        Label labelFalta, labelEntregue, labelTotal;
        /// <summary>
        /// Number of editable shares. Row names start at entryVal0, so the editable rows are
        /// numbered from _nonFiscalAdvanceCount to nDiv + _nonFiscalAdvanceCount - 1.
        /// RemoveMissingEntries decrements it as paid rows are removed.
        /// </summary>
        int nDiv;
        // definir lista de pagamento
        private string[] paymentMethodList;
        /// <summary>
        /// Active payment types in sort order. paymentMethodList holds their descriptions in the
        /// same order, so a row combo's Active index is also the index into this list.
        /// </summary>
        private List<PaymentTypeBE> paymentTypes;
        /// <summary>
        /// Chooses the split mode: Equal and Value pay through DivByValue, while Quantity pays
        /// through DivByQuantity and uses the line loading in DivEquals.
        /// </summary>
        private DivAccountOption _option;
        /// <summary>
        /// Online cashier accounts behind the destination combo, with a placeholder of Id 0 at
        /// index 0. Combo position n is list element n, and paying while the placeholder is
        /// selected is refused.
        /// </summary>
        private List<BusinessAccount> _onlineCashierAccounts;
        /// <summary>
        /// Set only when offline. The constructor stops early when it can't be resolved; otherwise
        /// it is the only destination offered.
        /// </summary>
        private BusinessAccount _offlineDefaultAccount;
        private readonly TerminalProvider _terminalProvider = new TerminalProvider();
        /// <summary>
        /// Destination cashier picker; its Active index drives GetSelectedCashierAccount.
        /// </summary>
        private ComboBoxXD _destinationCashierComboBox;
        /// <summary>
        /// Non-fiscal advance lines, shown first in the grid as locked rows carrying their own
        /// Total; null when none were passed.
        /// </summary>
        private readonly List<DocumentBodyBE> _nonFiscalAdvanceList;
        /// <summary>
        /// Sum and count of the advances, left at zero when the list is null. The count offsets the
        /// row numbering, and the sum is taken off the amount DivEquals divides.
        /// </summary>
        private decimal _totalNonFiscalAdvance;
        private int _nonFiscalAdvanceCount;

        #endregion private

        // Contrutor
        public DivAccountUI(Gtk.Window parent, int boardNumber, int employeeNumber, 
            List<DocumentBodyTotalByTaxWithTaxBE> totalsByTax, int nClientes, 
            DivAccountOption option, List<DocumentBodyBE> nonFiscalAdvanceList = null) : base(Gtk.WindowType.Toplevel)
        {
            // The window is a borderless dialog kept centred over its parent.
            Modal = true;
            Parent = parent;
            TransientFor = parent;
            TypeHint = WindowTypeHint.Dialog;
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;

            // Fields are stored before any widget is built, because CreateTable and DivEquals read
            // nDiv, _option and the tax totals.
            listTotalsByTax = totalsByTax;
            BoardNumber = boardNumber;
            EmployeeNumber = employeeNumber;
            nDiv = nClientes;
            _option = option;

            Modal = false;

            SetSizeRequest(ViewUtils.scale(650), ViewUtils.scaleHeight(580));
            
            _nonFiscalAdvanceList = nonFiscalAdvanceList;
            // With advances of 10.00 and 15.00 the sum is 25.00 and the count 2, so the editable
            // rows start at entryVal2.
            if (nonFiscalAdvanceList != null)
            {
                _totalNonFiscalAdvance = nonFiscalAdvanceList.Sum(o => o.Total);
                _nonFiscalAdvanceCount = nonFiscalAdvanceList.Count;
            }

            Logger.Debug("{Method}: tableID:{tableID}.", nameof(DivAccountUI), boardNumber);
            var businessAccountProvider = new BusinessAccountProvider();
            // A null result from the provider becomes an empty list, leaving only the placeholder
            // below.
            var allAccounts = businessAccountProvider.GetAll() ?? new ();
            // Placeholder at index 0 with Id 0, so combo positions line up with list positions for
            // online accounts.
            _onlineCashierAccounts = new List<BusinessAccount> { new () { Id = 0, Name = Language.Translate(10493) } };
            _onlineCashierAccounts.AddRange(allAccounts.FindAll(b => b.IsOnlineCashier()));
            
            // Offline, the destination is fixed to the terminal's configured default account. If
            // the terminal has none, or the account can't be loaded, a message is shown and the
            // window is disposed. The constructor then returns before any widget or handler
            // exists.
            if (GlobalVars.IsOffline)
            {
                var terminal = new TerminalProvider().Get(IniFile.Terminal);
                var offlineId = terminal.OfflineDefaultAccountId;
                if (!offlineId.HasValue)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(63),
                        Language.Translate(46293) + ".");
                    Dispose();
                    return;
                }

                var defaultAccount = businessAccountProvider.Get(Convert.ToInt32(offlineId));
                if (defaultAccount is null)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65),
                        Language.Translate(46282) + ".");
                    Dispose();
                    return;
                }
                _offlineDefaultAccount = defaultAccount;
            }

            _mainVBox = new VBox { BorderWidth = 10 };
            _mainVBox.SetSizeRequest(ViewUtils.scale(650), ViewUtils.scaleHeight(580));

            _tableBox = new VBox();
            _hButtonBox = new HBox();
            _mainFixed = new Fixed();
            // Fixed container with the skin background at the same scaled size as the window;
            // _mainVBox is placed in it at 0,0 at the end.
            SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(650), ViewUtils.scaleHeight(580));

            btDiv = new XDctrButtonWT(ButtonType.Calculator);
            btDiv.HeightRequest = ViewUtils.scaleHeight(45);

            btCancelar = new XDctrButtonWT(ButtonType.Exit);
            btCancelar.HeightRequest = ViewUtils.scaleHeight(45);

            btPagar = new XDctrButtonWT(ButtonType.Cash);
            btPagar.HeightRequest = ViewUtils.scaleHeight(45);

            // Button row: divide on the left, an expanding invisible spacer, then cancel and pay
            // on the right.
            _hButtonBox.PackStart(btDiv, false, false, 2);
            var evBoxBtns = new EventBox { VisibleWindow = false, WidthRequest = ViewUtils.scale(50) };
            _hButtonBox.PackStart(evBoxBtns, true, true, 2);
            _hButtonBox.PackStart(btCancelar, false, false, 2);
            _hButtonBox.PackStart(btPagar, false, false, 2);

            // Shared font for the three summary entries.
            var linkWT = Pango.FontDescription.FromString("Sans 17");

            entryTotal = new();
            entryTotal.Xalign = 1;
            entryTotal.ModifyFont(linkWT);
            entryTotal.WidthRequest = ViewUtils.scale(250);

            entryEntregue = new();
            entryEntregue.Xalign = 1;
            entryEntregue.ModifyFont(linkWT);
            entryEntregue.WidthRequest = ViewUtils.scale(250);

            labelFalta = new();
            labelFalta.Xalign = 0;
            labelFalta.WidthRequest = ViewUtils.scale(200);
            SkinUtilsUI.Font.SetLabelFont(labelFalta, true, SkinUtilsUI.Font.FontSize.H1);

            entryFalta = new();
            entryFalta.Xalign = 1;
            entryFalta.ModifyFont(linkWT);
            entryFalta.WidthRequest = ViewUtils.scale(250);

            labelEntregue = new();
            labelEntregue.Xalign = 0;
            labelEntregue.WidthRequest = ViewUtils.scale(200);
            SkinUtilsUI.Font.SetLabelFont(labelEntregue, true, SkinUtilsUI.Font.FontSize.H1);

            labelTotal = new();
            labelTotal.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelTotal, true, SkinUtilsUI.Font.FontSize.H1);
            labelTotal.Text = Language.Translate(10752);
            labelTotal.WidthRequest = ViewUtils.scale(200);

            var horSep = new HSeparator();
            var hBox = new HBox();
            hBox.PackStart(horSep, true, true, 4);

            var destinationCasherLabel = new Label(Language.Translate(41148));
            SkinUtilsUI.Font.SetLabelFont(destinationCasherLabel, true, SkinUtilsUI.Font.FontSize.H1);
            destinationCasherLabel.WidthRequest = ViewUtils.scale(300);
            destinationCasherLabel.Xalign = 0;
            
            // The combo is built from the account names and first set to index 0.
            // ManageComboBoxConfiguration must run after this, since it may move the selection and
            // lock the combo.
            _destinationCashierComboBox = new ComboBoxXD(ConstructDestinationCashierComboboxContent());
            _destinationCashierComboBox.HasEntry = false;
            _destinationCashierComboBox.WidthRequest = ViewUtils.scale(250);
            _destinationCashierComboBox.Active = 0;
            
            ManageComboBoxConfiguration();

            var horSep2 = new HBox();
            horSep2.PackStart(destinationCasherLabel, true, true, 3);
            horSep2.PackEnd(_destinationCashierComboBox, false, false, 3);
            
            // Separator and destination row, packed with 25 pixels of spacing below the summary
            // lines.
            var advSep = new VBox(false, 25);
            advSep.PackStart(hBox, false, false, 0);
            advSep.PackStart(horSep2, false, false, 0);

            entryFalta.ModifyFg(StateType.Insensitive, texColor);
            entryTotal.ModifyFg(StateType.Insensitive, texColor);
            entryEntregue.ModifyFg(StateType.Insensitive, texColor);

            // preços
            totalHolder = listTotalsByTax.Sum(o => o.Total);

            // The summary entries are display-only; only the row entries accept input.
            entryTotal.Sensitive = false;
            entryFalta.Sensitive = false;
            entryEntregue.Sensitive = false;

            #region Translate
            Title = Language.Translate(4349);
            labelEntregue.Text = Language.Translate(4350);
            labelFalta.Text = Language.Translate(4351);
            #endregion

            // payment
            if (GlobalVars.GlobalListPaymentType != null)
            {
                // Only active payment types whose mechanism isn't NA are offered, ordered by
                // SortOrder; with no global list there are none.
                paymentTypes = GlobalVars.GlobalListPaymentType.Where(
                    p => !p.Inactive && !p.PaymentMechanism.Equals(nameof(PaymentMechanism.NA)))
                    .OrderBy(p => p.SortOrder).ToList();
            }
            else
            {
                paymentTypes = new List<PaymentTypeBE>();
            }

            // Descriptions in the same order as paymentTypes, used as the items of every row
            // combo.
            paymentMethodList = paymentTypes.Select(x => x.Description).ToArray();

            // Handlers are wired before the grid is built; OnBtDivClicked is also called directly
            // at the end of the constructor.
            btPagar.Clicked += OnBtPagarClicked;
            btDiv.Clicked += OnBtDivClicked;
            btCancelar.Clicked += OnBtCancelarClicked;

            // CreateTable must run before DivEquals, which writes into the row entries, and before
            // _tableBox is packed.
            CreateTable();
            // With nClientes 0, DivEquals writes no amounts, though it may still load the table
            // lines, and the share count is asked for below.
            DivEquals(nClientes);

            _mainVBox.PackStart(_tableBox, true, true, 3);

            _entrysHbox = new HBox();
            _entrysHbox.PackStart(labelTotal, true, true, 3);
            _entrysHbox.PackEnd(entryTotal, false, false, 3);
            _mainVBox.PackStart(_entrysHbox, false, false, 3);
            _entrysHbox = new HBox();
            _entrysHbox.PackStart(labelEntregue, true, true, 3);
            _entrysHbox.PackEnd(entryEntregue, false, false, 3);
            _mainVBox.PackStart(_entrysHbox, false, false, 3);

            _entrysHbox = new HBox();
            _entrysHbox.PackStart(labelFalta, true, true, 3);
            _entrysHbox.PackEnd(entryFalta, false, false, 3);
            _mainVBox.PackStart(_entrysHbox, false, false, 3);

            _mainVBox.PackStart(advSep, false, false, 25);

            _mainVBox.PackStart(_hButtonBox, false, false, 3);

            _mainFixed.Put(_mainVBox, 0, 0);

            Add(_mainFixed);

            ShowAll();

            // No share count was given, so the keyboard for it opens right after the window is
            // shown.
            if (nClientes == 0)
            {
                OnBtDivClicked(btDiv);
            }
        }

        /// <summary>
        /// Online, the combo lists every online cashier account after the placeholder. Offline, it
        /// offers only the default account, so index 0 is a real account there.
        /// </summary>
        private string[] ConstructDestinationCashierComboboxContent()
        {
            if (!GlobalVars.IsOffline)
            {
                return _onlineCashierAccounts.Select(c => c.Name).ToArray();
            }

            return new[] {_offlineDefaultAccount.Name};
        }

        /// <summary>
        /// Resolves the default business account for the current user and terminal. An offline
        /// default just locks the combo on its current selection. An online default is selected and
        /// locked; if it isn't among the online accounts, FindIndex yields -1, which leaves nothing
        /// selected and makes OnBtPagarClicked refuse to pay. Without a default, the operator
        /// chooses freely.
        /// </summary>
        private void ManageComboBoxConfiguration()
        {
            var defaultCashierConfig = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser, Terminal = _terminalProvider.Get(IniFile.Terminal)
            };
            var busAccProvider = new BusinessAccountProvider();
            var defaultCashierAccount =
                new DefaultBusinessAccountGetter(busAccProvider).GetDefaultBusinessAccount(defaultCashierConfig);
            if (defaultCashierAccount != null && defaultCashierAccount.Offline)
            {
                _destinationCashierComboBox.Sensitive = false;
                return;
            }
            if (defaultCashierAccount != null)
            {
                _destinationCashierComboBox.Active = _onlineCashierAccounts.FindIndex(x => x.Id == defaultCashierAccount.Id);
                _destinationCashierComboBox.Sensitive = false;
            }
        }

        /// <summary>
        /// Offline, returns the default account. Online, returns the element at the combo's
        /// position, or null when Active is -1 or outside the list.
        /// </summary>
        private BusinessAccount GetSelectedCashierAccount()
        {
            if (GlobalVars.IsOffline)
            {
                return _offlineDefaultAccount;
            }
            return _onlineCashierAccounts.ElementAtOrDefault(_destinationCashierComboBox.Active);
        }

        /// <summary>
        /// Changed handler of the editable row entries. After normalising the decimal separator, it
        /// sums the rows up to and including the edited one and spreads what is left of entryTotal
        /// evenly over the rows after it. It then recomputes entryEntregue and entryFalta.
        /// Assigning Text to an entry raises Changed again, so the normalisation and every row it
        /// refills pass through this handler once more.
        /// </summary>
        protected void RefreshValEntrys(object sender, EventArgs args)
        {
            Entry box = sender as Entry;

            // Empty text is left alone, which also ends the re-entry caused by ClearValEntrys and
            // by trimming invalid input below.
            if (box is null || string.IsNullOrWhiteSpace(box.Text))
            {
                return; 
            }

            // Replace the character '.' with the global decimal separator
            box.Text = box.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);

            // Only text made of digits with at most one decimal separator is used; anything else
            // is trimmed at the end of the method.
            if (ContainsNumber(box.Text))
            {
                decimal totalEntrys = 0;

                #region Preenche as entrys anteriores á edit-box com o valor dividido
                // Rows are visited in grid order, advance rows included, and the sum stops at the
                // edited row; empty rows count as zero.
                foreach (Widget wgt in vboxVal)
                {
                    if (wgt is Entry)
                    {
                        if ((wgt as Entry).Text != "")
                            totalEntrys += RalnoRa.Utils.StringUtils.StringToDecimal((wgt as Entry).Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
                        if ((wgt as Entry).Name == box.Name)
                            break;
                    }
                }

                // The row number is the name's text after the eight characters of entryVal;
                // entryVal3 gives 3.
                int nFind = Convert.ToInt32(box.Name.Remove(0, 8));
                // Each row after the edited one gets an equal part of what remains. With
                // entryTotal 100.00, four rows and entryVal0 set to 40, the sum is 40, rtotal is
                // 60 and rdiv is 3, so rows 1 to 3 get 20.00 each. Setting entryVal1 to 25 next
                // gives rtotal 35 over 2 rows, or 17.50 each.
                foreach (Widget wgt in vboxVal)
                {
                    if (wgt is Entry)
                        if (Convert.ToInt32((wgt as Entry).Name.Remove(0, 8)) > nFind)
                        {
                            decimal rtotal = RalnoRa.Utils.StringUtils.StringToDecimal(entryTotal.Text) - totalEntrys;
                            // rdiv counts the rows after the edited one: all rows, advances
                            // included, less the edited row's position plus one.
                            int rdiv = nDiv + _nonFiscalAdvanceCount - (nFind + 1);
                            if (rdiv <= 0)
                            {
                                (wgt as Entry).Text = (0).ToString("N2");
                            }
                            else
                            {
                                (wgt as Entry).Text = decimal.Round((rtotal / rdiv), 2).ToString("0.00");
                            }
                        }
                }
                #endregion

                #region Preenche o entry de entregue
                // entryEntregue is the sum of every non-empty row, advance rows included.
                decimal totalEntregue = 0;

                foreach (Widget wgt in vboxVal)
                {
                    if (wgt is Entry && (wgt as Entry).Text != "")
                        totalEntregue += RalnoRa.Utils.StringUtils.StringToDecimal((wgt as Entry).Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
                }

                entryEntregue.Text = "";
                entryEntregue.Text = totalEntregue.ToString("0.00");
                decimal calc;
                // calc is what the rows still fall short of entryTotal; a negative value means
                // they exceed it.
                calc = RalnoRa.Utils.StringUtils.StringToDecimal(entryTotal.Text) - RalnoRa.Utils.StringUtils.StringToDecimal(entryEntregue.Text);

                #region Coloca a diferença no último Widget
                // A gap of exactly 0.01 either way comes from rounding the equal parts, and it is
                // moved into the last row instead of being shown as missing. For 100.00 over three
                // rows with entryVal0 set to 33.33, the others get 66.67 / 2 = 33.335, rounded to
                // even as 33.34, for a sum of 100.01. The -0.01 is then added to the last row,
                // which ends at 33.33.
                if (calc == new decimal(1, 0, 0, true, 2) || calc == new decimal(1, 0, 0, false, 2))
                {
                    // The last row is named from the total row count, so it is the grid's final
                    // entry whether or not advances exist.
                    FindEntryAdd(vboxVal, "entryVal" + (nDiv + _nonFiscalAdvanceCount - 1).ToString(), calc);
                    entryFalta.Text = "0.00";
                }
                else
                {
                    // Any other gap, including zero, is shown as it is.
                    entryFalta.Text = (RalnoRa.Utils.StringUtils.StringToDecimal(entryTotal.Text) - RalnoRa.Utils.StringUtils.StringToDecimal(entryEntregue.Text)).ToString("0.00");
                }
                #endregion

                #endregion
            }
            else
            {
                // Invalid text loses its last character, and the assignment re-enters this
                // handler. So 1a2 becomes 1a and then 1, while -5 is trimmed to nothing because
                // the minus sign never passes ContainsNumber.
                if (box.Text.Length > 0)
                {
                    box.Text = box.Text.Substring(0, box.Text.Length - 1);
                }
            }
        }

        // cria tabela
        private void CreateTable()
        {
            // Builds the share grid from scratch: a scrolled, padded row of seven column boxes,
            // each headed by a label, then one row per advance followed by one row per editable
            // share. Every row widget is named with its row number so handlers can find its
            // partners in the other columns. Callers must set nDiv first, since it bounds the
            // editable rows.
            sw = new ScrolledWindow() 
            { 
                Name = "ScroolBarLarge"
            };
            sw.SetSizeRequest(ViewUtils.scale(500), ViewUtils.scaleHeight(320));

            vp = new Viewport();

            hbox = new HBox() { BorderWidth = 10 };
            vboxVal = new VBox() { Homogeneous = false };
            vboxVal.PackStart(new Label(Language.Translate(10153)), false, false, 3);

            vboxKey = new VBox() { Homogeneous = false };
            vboxKey.PackStart(new Label(""), false, false, 3);

            vboxTipo = new VBox() { Homogeneous = false };
            vboxTipo.PackStart(new Label(Language.Translate(10306)), false, false, 3);

            vboxCli = new VBox() { Homogeneous = false };
            vboxCli.PackStart(new Label(Language.Translate(4236)), false, false, 3);

            vboxCliVat = new VBox() { Homogeneous = false };
            vboxCliVat.PackStart(new Label(Language.Translate(2513)), false, false, 3);

            vboxSearch = new VBox() { Homogeneous = false };
            vboxSearch.PackStart(new Label(""), false, false, 3);

            vboxAdd = new VBox() { Homogeneous = false };
            vboxAdd.PackStart(new Label(""), false, false, 3);
            
            // Advance rows come first, numbered from 0. Their amount entry and keyboard button are
            // disabled and have no Changed handler, so RefreshValEntrys never rewrites them. Their
            // customer search and add buttons stay active.
            if (_nonFiscalAdvanceList != null && _nonFiscalAdvanceList.Count > 0)
            {
                for (int i = 0; i < _nonFiscalAdvanceList.Count; i++)
                {
                    //Create th Entry
                    entryValor = new Entry();
                    entryValor.Name = "entryVal" + i;
                    entryValor.WidthRequest = ViewUtils.scale(50);
                    entryValor.HeightRequest = 30;
                    entryValor.Xalign = 1;
                    entryValor.Sensitive = false;
                    // The amount is the advance's Total in N2 format. ClearValEntrys leaves it in
                    // place because the entry is insensitive.
                    entryValor.Text = _nonFiscalAdvanceList[i].Total.ToString("N2");
                    entryValor.IsEditable = _option == DivAccountOption.Value;

                    entryValor.TextInserted += (a, b) =>
                    {
                        entryValor.Text = entryValor.Text.Replace(".",
                            CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
                    };
                    
                    vboxVal.PackStart(entryValor, false, false, 5);
                    
                    //Create the calculator
                    var evBoxContainer = new XDctrButtonWT(ButtonType.Calculator)
                    {
                        Image = new Pixbuf(Constant.PathImageControls + "keyboard.png",
                            ViewUtils.scale(30),
                            ViewUtils.scaleHeight(30))
                    };
                    evBoxContainer.Name = "evBox" + i;
                    evBoxContainer.SetSizeRequest(ViewUtils.scale(35), 30);
                    evBoxContainer.Sensitive = false;
                    vboxKey.PackStart(evBoxContainer, false, false, 5);

                    // Every combo lists the same payment descriptions and starts on the first one,
                    // so Active indexes straight into paymentTypes.
                    combo = new ComboBox(paymentMethodList)
                    {
                        Name = "combo" + i, 
                        Active = 0,
                        HeightRequest = 30,
                        WidthRequest = ViewUtils.scale(100),
                    };
                    vboxTipo.PackStart(combo, false, false, 5);

                    //Create the Entry
                    entryKeyId = new Entry();
                    entryKeyId.Name = "entryKeyId" + i;
                    entryKeyId.WidthRequest = ViewUtils.scale(50);
                    entryKeyId.HeightRequest = 30;
                    entryKeyId.Sensitive = false;
                    vboxCli.PackStart(entryKeyId, false, true, 5);

                    //Create the Entry
                    entryVat = new Entry();
                    entryVat.Name = "entryVat" + i;
                    entryVat.WidthRequest = ViewUtils.scale(50);
                    entryVat.HeightRequest = 30;
                    entryVat.Sensitive = false;
                    vboxCliVat.PackStart(entryVat, false, true, 5);

                    //Create the button
                    btSearch = new XDctrButtonWT();
                    btSearch.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30));
                    btSearch.Name = "btSearch" + i;
                    btSearch.SetSizeRequest(ViewUtils.scale(30), 30);
                    btSearch.Clicked += SelectCustomer;
                    vboxSearch.PackStart(btSearch, false, false, 5);

                    //Create the button
                    btAdd = new XDctrButtonWT();
                    btAdd.Image = new Pixbuf(Constant.PathImageControls + "white_add.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30));
                    btAdd.Name = "btAdd" + i;
                    btAdd.SetSizeRequest(ViewUtils.scale(30), 30);
                    btAdd.Clicked += AddCustomer;
                    vboxAdd.PackStart(btAdd, false, false, 5);
                }
            }

            // Editable rows continue the numbering after the advances; with two advances and nDiv
            // 3 they are entryVal2 to entryVal4.
            for (int i = _nonFiscalAdvanceCount; i < nDiv + _nonFiscalAdvanceCount; i++)
            {
                //Create th Entry
                entryValor = new Entry
                {
                    Name = "entryVal" + i,
                    WidthRequest = ViewUtils.scale(50),
                    HeightRequest = 30,
                    Xalign = 1
                };
                // Only these rows recalculate the others when edited.
                entryValor.Changed += RefreshValEntrys;
                vboxVal.PackStart(entryValor, false, false, 5);

                //Create the calculator
                var evBoxContainer = new XDctrButtonWT(ButtonType.Calculator)
                {
                    Image = new Pixbuf(Constant.PathImageControls + "keyboard.png",
                        ViewUtils.scale(30),
                        ViewUtils.scaleHeight(30))
                };
                evBoxContainer.Name = "evBox" + i;
                evBoxContainer.SetSizeRequest(ViewUtils.scale(35), 30);
                // The keyboard button named evBox plus the row number fills the entryVal with the
                // same number, through OnEventBoxClicked.
                evBoxContainer.Clicked += OnEventBoxClicked;
                vboxKey.PackStart(evBoxContainer, false, false, 5);

                combo = new ComboBox(paymentMethodList)
                {
                    Name = "combo" + i, 
                    Active = 0, 
                    HeightRequest = 30,
                    WidthRequest = ViewUtils.scale(100)
                };
                vboxTipo.PackStart(combo, false, false, 5);

                //Create the Entry
                entryKeyId = new Entry();
                // The customer key and VAT entries are filled only by the search and add buttons,
                // never by typing.
                entryKeyId.Name = "entryKeyId" + i;
                entryKeyId.WidthRequest = ViewUtils.scale(50);
                entryKeyId.HeightRequest = 30;
                entryKeyId.Sensitive = false;
                vboxCli.PackStart(entryKeyId, false, true, 5);

                //Create the Entry
                entryVat = new Entry();
                entryVat.Name = "entryVat" + i;
                entryVat.WidthRequest = ViewUtils.scale(50);
                entryVat.HeightRequest = 30;
                entryVat.Sensitive = false;
                vboxCliVat.PackStart(entryVat, false, true, 5);

                //Create the button
                btSearch = new XDctrButtonWT();
                btSearch.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", ViewUtils.scale(28), ViewUtils.scaleHeight(30));
                btSearch.Name = "btSearch" + i;
                btSearch.SetSizeRequest(ViewUtils.scale(30), 30);
                // SelectCustomer and AddCustomer recover the row from the button name after
                // btSearch or btAdd.
                btSearch.Clicked += SelectCustomer;
                vboxSearch.PackStart(btSearch, false, false, 5);

                //Create the button
                btAdd = new XDctrButtonWT();
                btAdd.Image = new Pixbuf(Constant.PathImageControls + "white_add.png", ViewUtils.scale(28), ViewUtils.scaleHeight(30));
                btAdd.Name = "btAdd" + i;
                btAdd.SetSizeRequest(ViewUtils.scale(30), 30);
                btAdd.Clicked += AddCustomer;
                vboxAdd.PackStart(btAdd, false, false, 5);
            }
            
            // The amount, payment type and customer columns share the spare width; the button
            // columns keep their size.
            hbox.PackStart(vboxVal, true, true, 3);
            hbox.PackStart(vboxKey, false, false, 3);
            hbox.PackStart(vboxTipo, true, true, 3);
            hbox.PackStart(vboxCli, true, true, 3);
            hbox.PackStart(vboxCliVat, true, true, 3);
            hbox.PackStart(vboxSearch, false, false, 3);
            hbox.PackStart(vboxAdd, false, false, 3);
            // put it inside the viewport
            vp.Add(hbox);
            // then inside the scrolledwindow
            sw.Add(vp);
            // _tableBox holds only the scrolled window, which OnBtDivClicked removes before
            // calling CreateTable again.
            _tableBox.Add(sw);
            _tableBox.ShowAll();
        }

        //calcula o preco unitário
        protected void OnBtDivClicked(XDctrButtonWT sender)
        {
            // Asks for a new number of shares on a numeric keyboard. On OK, the value is converted
            // with Convert.ToInt32, which rounds to the nearest integer (3.6 becomes 4). Values
            // under 1 are ignored and values over 100 only raise a warning. A valid count replaces
            // nDiv first, because CreateTable sizes the grid from it; then the old scrolled window
            // is removed and destroyed, the grid is rebuilt and DivEquals fills it.
            try
            {
                EmployeeKeyboardWT kb = new EmployeeKeyboardWT(Language.Translate(10313), this);
                int result = 0;
                kb.OnOKClickedEvent += delegate (double Value) {

                    result = Convert.ToInt32(Value);

                    if (result < 1)
                        return;
                    if (result > 100)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(5063));
                    }
                    else
                    {
                        nDiv = result;
                        _tableBox.Remove(sw);
                        sw.Destroy();
                        sw.Dispose();
                        CreateTable();
                        DivEquals(result);
                    }
                };
            }
            catch (Exception ex)
            {
                MessageDG.ShowInfo(null, "", ex.Message);
            }
        }

        // Divide
        private void DivEquals(int result)
        {
            // Fills the editable rows with equal shares and resets the summary entries. In the
            // Quantity option it first loads the table lines once and derives the amount per share
            // from them, including any service tax. The last row absorbs the rounding gap, so the
            // rows add up to totalHolder plus serviceTaxValue less the advances. Errors are logged
            // and leave the grid as written up to that point.
            try
            {
                // Lines are loaded only on the first call. A menu line with children takes its
                // prices and amounts from the children's sums, so its TotalAmount counts its
                // components when quantities are split.
                if (_option == DivAccountOption.Quantity && _documentBodiesList == null)
                {
                    _documentBodiesList = new SalesDocumentProvider().GetAllTableDocuments("TmpDocumentsTables", BoardNumber, false);
                    foreach (DocumentBodyBE documentBody in _documentBodiesList)
                    {
                        if (documentBody.ItemType == (int)ItemType.Menu && documentBody.ChildrenMenu is {Count: > 0})
                        {
                            documentBody.RetailPrice = documentBody.ChildrenMenu.Sum(x => x.RetailPrice);
                            documentBody.NetPrice = documentBody.ChildrenMenu.Sum(x => x.NetPrice);
                            documentBody.TotalAmount = documentBody.ChildrenMenu.Sum(x => x.TotalAmount);
                            documentBody.TotalNetAmount = documentBody.ChildrenMenu.Sum(x => x.TotalNetAmount);
                        }
                    }
                }

                // Zero shares writes nothing. Both callers pass the current nDiv, so the next
                // check only guards against a larger count.
                if (result != 0)
                {
                    if (result > nDiv)
                        return;

                    decimal TotalEntregue = 0;
                    decimal totalWithFuturesAdvance = 0;
                    decimal advDif;
                    if (_nonFiscalAdvanceList != null)
                    {
                        totalWithFuturesAdvance = _nonFiscalAdvanceList.Sum(o => o.Total);
                    }
                    // Equal part of the total less the advances, rounded to two places with the
                    // default to-even rounding: 100.00 over 3 gives 33.33.
                    decimal ent =  decimal.Round((totalHolder + serviceTaxValue - totalWithFuturesAdvance) / (decimal)result, 2);

                    if (_option == DivAccountOption.Quantity)
                    {
                        // In the Quantity option the part is based on the loaded lines instead.
                        decimal total = _documentBodiesList.Sum(x => x.TotalAmount);
                        SaleZoneAreaObjectBE boardObject = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == GlobalVars.GlobalBoardNumber);
                        // Service tax applies only when the Brazil flag and service tax
                        // calculation are both on. The table must also be either not found, or
                        // found with its service tax neither cancelled nor suspended.
                        if (GlobalVars.GlobalIsBrazil && GlobalVars.GlobalCalculateServiceTax &&
                            (boardObject == null ||
                             (boardObject is {ServiceTxCanceled: false, ServiceTxSuspended: false})))
                        {
                            // The rate is the forced rate when positive, else the global rate when
                            // positive, else zero.
                            decimal valueTax = GlobalVars.ForcedServiceTax > 0
                                ? GlobalVars.ForcedServiceTax
                                : GlobalVars.GlobalServiceTax > 0 ? GlobalVars.GlobalServiceTax : 0;

                            // A forced service tax amount wins. Otherwise, when there is a rate,
                            // the tax is that percentage of the lines whose item has ServiceTxAuto
                            // set; 80.00 of such lines at a rate of 10 gives 8.00.
                            serviceTaxValue = GlobalVars.ForcedServiceTaxValue > 0
                                ? GlobalVars.ForcedServiceTaxValue
                                : 0;
                            if (valueTax > 0 && serviceTaxValue == 0)
                                serviceTaxValue = _documentBodiesList
                                    .Where(body =>
                                        GlobalVars.GlobalListItemBE
                                            .Find(item => item.KeyId == body.ItemKeyId).ServiceTxAuto)
                                    .Sum(body => body.TotalAmount) * valueTax / 100;
                        }
                        // Here the total with service tax is divided by nDiv and rounded away from
                        // zero, so a part of 12.345 becomes 12.35.
                        ent = decimal.Round((total + serviceTaxValue) / nDiv, 2, MidpointRounding.AwayFromZero);

                    }

                    // Only editable rows are cleared; advance rows keep their amounts.
                    ClearValEntrys();
                    // entryTotal shows the full bill with service tax, and entryEntregue starts at
                    // the sum of the advances.
                    entryTotal.Text = (totalHolder + serviceTaxValue).ToString("0.00");
                    entryFalta.Text = entryTotal.Text;
                    entryEntregue.Text = (TotalEntregue + totalWithFuturesAdvance).ToString("0.00");

                    int index = 0;

                    // Each Text assignment in this loop raises RefreshValEntrys on that row, which
                    // refills the later rows and the summary. The loop then overwrites the later
                    // rows one by one, so the final amounts are the ones written here.
                    foreach (Widget wgt in vboxVal)
                    {
                        if ((wgt as Entry) is Entry entry)
                        {
                            // Advance rows are insensitive and are skipped, so index counts
                            // editable rows only.
                            if (!entry.Sensitive)
                                continue;

                            index++;
                            if (index <= result)
                            {
                                // The last share takes the rounding gap. 100.00 over 3 gives 33.33
                                // twice and 33.34 last; with 20.00 of advances, 80.00 over 3 gives
                                // 26.67 twice and 26.66 last.
                                if (ent * result != totalHolder + serviceTaxValue - totalWithFuturesAdvance && index == result)
                                {
                                    advDif = ent + (totalHolder + serviceTaxValue - totalWithFuturesAdvance -
                                                    ent * result);
                                    (wgt as Entry).Text = advDif.ToString("0.00");
                                    TotalEntregue = TotalEntregue + advDif;
                                }
                                else
                                {
                                    (wgt as Entry).Text = ent.ToString("0.00");
                                    TotalEntregue += ent;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        // cancela
        protected void OnBtCancelarClicked(XDctrButtonWT sender)
        {
            // Leaves the split without paying, undoing the table preparation according to the
            // program mode. The window is destroyed in every mode.
            if (SolroMex.XDProgram == XDProg.OnSite)
            {
                // OnSite moves this terminal's lines from the tables store back to the temporary
                // one and reloads the item request.
                new DocumentBodyProvider().MoveFromTablesToTmp(IniFile.Terminal);
                ItemsSelectionWT.GetInstance().ReloadAirMenuRequest(IniFile.Terminal);
            }
            else if (SolroMex.XDProgram == XDProg.TakeAway)
            {
                // TakeAway deletes this board's lines with item key 9002 from tmpDocumentsTables,
                // then returns the main window to its start state.
                RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand("delete from tmpDocumentsTables where ItemKeyId='9002' and SaleZoneAreaObjectId=" + BoardNumber.ToString() + ";");
                ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(false);
            }
            else
            {
                ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(false);
            }
            Destroy();
        }

        // paga
        protected void OnBtPagarClicked(XDctrButtonWT sender)
        {
            // Checks the grid before paying. Nothing may be missing, a destination cashier must be
            // chosen, every row must hold a positive amount, and the rows must sum exactly to
            // entryTotal. Any failed check shows a message and returns with the window open;
            // exceptions from the chosen split path are shown the same way.
            try
            {
                // A nonzero entryFalta raises a translated error, which the catch shows.
                if (StringUtils.StringToDecimal(entryFalta.Text) != 0)
                {
                    throw new Exception(Language.Translate(10413));
                }

                // Active -1 means no account is selected; online, index 0 is the placeholder.
                if (_destinationCashierComboBox.Active == -1 ||
                    (!GlobalVars.IsOffline && _destinationCashierComboBox.Active == 0))
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46345));
                    return;
                }

                decimal totalAmountLabel = StringUtils.StringToDecimal(entryTotal.Text);
                // Every Entry of the amount column is checked, advance rows included.
                var entryBoxes = vboxVal.Children.Where(child => child is Entry).Cast<Entry>().ToList();

                decimal sumTotalAmountEntry = 0;
                foreach (Entry entry in entryBoxes)
                {
                    if (string.IsNullOrWhiteSpace(entry.Text))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(38954));
                        return;
                    }

                    // Amounts are rounded to the currency's decimal places, away from zero, before
                    // checking; with two places, 0.004 becomes 0.00 and is refused.
                    decimal vallue = Math.Round(StringUtils.StringToDecimal(entry.Text), GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    if (vallue <= 0)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(34289));
                        return;
                    }

                    sumTotalAmountEntry += vallue;
                }

                // The rounded rows must match entryTotal exactly, with no tolerance.
                if (sumTotalAmountEntry != totalAmountLabel)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(10413));
                    return;
                }

                // Equal and Value both bill through DivByValue; Quantity goes through
                // DivByQuantity.
                switch (_option)
                {
                    case DivAccountOption.Equal:
                    case DivAccountOption.Value:
                        DivByValue();
                        break;
                    case DivAccountOption.Quantity:
                        DivByQuantity();
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowInfo(this, "", ex.Message);
            }
        }
        
        /// <summary>
        /// Bills each row as its own account closing on the table. The first row is charged by
        /// discounting the table's existing lines down to that row's amount. Every later row
        /// inserts one line per tax group, priced as that group's part of the row, and closes it.
        /// Board state is reset after each closing. If a closing fails after others succeeded, the
        /// catch rebuilds the table lines for the unpaid rows, and the global discount percentage
        /// is restored on any failure.
        /// </summary>
        private void DivByValue()
        {
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(DivByValue), BoardNumber);
            var itemProvider = new ItemProvider();
            // Kept so the catch can put back the global discount that the first share overwrites.
            var originalDiscountPercentage = GlobalVars.GlobalDiscountPercentage;

            SaleZoneAreaObjectBE currentSaleZoneAreaObject = null;
            int countedDocQt = 0;
            var listDocumentBodies = new List<DocumentBodyBE>();
            var peoplePerDoc = 0;
            var sdProv = new SalesDocumentProvider();
            try
            {
                var xConfigMemHelper = new XConfigMemoryHelper();
                var xconfigBE = xConfigMemHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

                DocumentBodyBE documentbody;
                // All per-tax lines use the reserved item 9000. When it doesn't exist, it is
                // created with zero price and the first tax, then set to item type 0 with
                // ServiceTxAuto and saved.
                var dummyItem = itemProvider.Get("9000");
                if (dummyItem is null)
                {
                    ItemProvider.CreateOrUpdateReservedItem(Db.CurrentDatabase, "9000",
                        RalnoRa.Utils.Localization.Language.Translate(4348), 0,
                        GlobalVars.GlobalListTaxes[0]);
                    dummyItem = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == "9000");
                    dummyItem.ItemType = 0;
                    dummyItem.ServiceTxAuto = true;
                    itemProvider.Save(dummyItem, false);
                }

                // One template line per tax group. The shared item's five tax fields are set to
                // the group's tax before each line is built, and the line starts priced at the
                // whole group Total, from which CalculateBody derives its amounts. These lines
                // aren't stored here; they are only re-priced and inserted for later shares.
                foreach (var totalByTax in listTotalsByTax)
                {
                    dummyItem.Tax1 = totalByTax.TaxId;
                    dummyItem.Tax2 = dummyItem.Tax1;
                    dummyItem.Tax3 = dummyItem.Tax1;
                    dummyItem.Tax4 = dummyItem.Tax1;
                    dummyItem.Tax5 = dummyItem.Tax1;

                    // inicia o objecto DocumentBody
                    documentbody = new ();
                    documentbody.Session = GlobalVars.Session;
                    documentbody.Shift = xconfigBE.Shift;
                    documentbody.SaleZoneAreaObjectId = BoardNumber;
                    documentbody.SerieId = 1;
                    documentbody.Number = xconfigBE.InvoiceCounter;
                    documentbody.OrderNumber = xconfigBE.OrderCounter;
                    documentbody.SessionDate = xconfigBE.SessionDate;
                    documentbody.CreationUserId = EmployeeNumber;
                    documentbody.CloseUserId = EmployeeNumber;
                    documentbody.SortNumber = 1;			// current line number
                    documentbody.SortLevel = 1;			// current line level
                    documentbody.EntityKeyId = "0";							// client Id
                    documentbody.ItemKeyId = "9000";						// current line item id
                    documentbody.ItemGroupId = dummyItem.GroupId;			// current line item group Id
                    documentbody.ItemDescription = dummyItem.Description;	// current line item description
                    documentbody.ItemType = dummyItem.ItemType;	    // current line item type
                    documentbody.Quantity = 1;				        // current line item quantity
                    documentbody.RetailPrice = totalByTax.Total;	// current line item price
                    documentbody.TaxId = totalByTax.TaxId;					// current line item tax
                    documentbody.TaxValue = totalByTax.TaxValue;
                    documentbody.PaymentType = 1;			// current line item payment type
                    documentbody.Deleted = false;						// current line item delition indicator
                    documentbody.CreationDate = xconfigBE.SessionDate;		// current line creation date
                    documentbody.Terminal = IniFile.Terminal;			// terminal of current line
                    documentbody.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
                    documentbody.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
                    documentbody.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;
                    documentbody.Observation = string.Empty;
                    documentbody.Discount = "0";					// current line item discount
                    documentbody.DiscountValue = 0;			// current line item discount value
                    documentbody.TotalDiscounts = 0;
                    // Each template line gets its own SortKey.
                    documentbody.SortKey = StringUtils.GetUniqueId(false);	// current line item order
                    documentbody.IdShop = IniFile.TerminalConfiguration.IdShop;

                    documentbody.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
                    DocumentBodyBO.GetInstance().CalculateBody(documentbody, true);

                    listDocumentBodies.Add(documentbody);
                }

                // The table object whose invoice note, persons and status are saved as shares are
                // closed.
                currentSaleZoneAreaObject = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(BoardNumber);

                // Single throws unless exactly one employee has this number, and the catch then
                // reports it.
                var currentUser = GlobalVars.GlobalListEmployee.Single(l => l.Id == EmployeeNumber);
                var currentDocumentTypeObject =
                    RalnoRa.Business.DocumentTypeSelector.SelectEntity(currentUser, currentSaleZoneAreaObject);

                // Document limits are checked for every row before anything is billed, so one row
                // over a limit stops the whole split.
                ValidateInfo(currentDocumentTypeObject, xconfigBE);

                // The invoice note is kept and written back before each closing, since each
                // closing clears it below.
                string tempUserObservationB = currentSaleZoneAreaObject.InvoiceObs;
                // Persons are split per share, with the remainder kept on the table for now. 7
                // persons over 3 shares gives 2 each and 1 extra, so 3 stay saved until the first
                // closing.
                if (currentSaleZoneAreaObject.NumberPersons > 0)
                {
                    (peoplePerDoc, var extraPeople) = CalculatePeoplePerDoc(currentSaleZoneAreaObject);
                    currentSaleZoneAreaObject.NumberPersons = peoplePerDoc + extraPeople;

                    _szaoProvider.Save(currentSaleZoneAreaObject, false);
                }

                // True until the first billed row, which takes the discount path.
                var writeObservationB = true;
                // Every non-empty Entry of the amount column is billed in grid order, advance rows
                // included; wName is the row number after entryVal.
                foreach (Widget w in vboxVal)
                {
                    if (w.GetType() == typeof(Entry) && (w as Entry).Text != "")
                    {
                        var wName = (w as Entry).Name.Substring(8, (w as Entry).Name.Length - 8);

                        // A row whose text isn't a plain number, or that parses to zero, is
                        // skipped.
                        StringUtils.TryGetDecimal((w as Entry).Text, out decimal enteredValue);
                        if (ContainsNumber((w as Entry).Text) && enteredValue != 0)
                        {
                            #region Entidade
                            // The row's customer is a clone of the entity picked for its VAT, or
                            // otherwise entity 0 when the provider returns it. That choice becomes
                            // the main window's customer for the billing below.
                            Entry entryVat = null;
                            foreach (Widget w1 in vboxCliVat)
                            {
                                if (w1.GetType() == typeof(Entry) && w1.Name == "entryVat" + wName)
                                    entryVat = w1 as Entry;
                            }
                            if (entryVat.Text != "" && entitiesDictionary.ContainsKey(entryVat.Text))
                            {
                                MainWindow.SetCustomer(entitiesDictionary[entryVat.Text].Clone());
                            }
                            else
                            {
                                var entity = new EntityProvider().Get("0");
                                if (entity is not null)
                                    MainWindow.SetCustomer(entity);
                            }
                           
                            #endregion

                            #region Preços
                            if (writeObservationB)
                            {
                                // Without an existing discount, the percentage takes the table
                                // total down to the row: a total of 100.00 and a row of 40.00 give
                                // 60.
                                var perc = (totalHolder + serviceTaxValue - StringUtils.StringToDecimal((w as Entry).Text)) / (totalHolder + serviceTaxValue) *
                                           100;

                                // With a global discount d already applied, divHolder restores the
                                // undiscounted total, and perc2 is the full discount that leaves
                                // the row amount. For a total of 90.00 with d of 10, divHolder is
                                // 100.00; a row of 30.00 then gives perc2 of 70, perc of 60, and a
                                // global percentage of 70.
                                if (GlobalVars.GlobalDiscountPercentage > 0)
                                {
                                    var divHolder = (totalHolder + serviceTaxValue) /
                                                    (1 - GlobalVars.GlobalDiscountPercentage / 100);
                                    var perc2 = (divHolder - StringUtils.StringToDecimal((w as Entry).Text)) / divHolder *
                                                100;
                                    perc = perc2 - GlobalVars.GlobalDiscountPercentage;
                                    GlobalVars.GlobalDiscountPercentage = perc2;
                                }
                                else
                                {
                                    GlobalVars.GlobalDiscountPercentage = perc;
                                }

                                // The fixed discount value is cleared, so only the percentage
                                // applies when the table discounts are updated.
                                GlobalVars.GlobalDiscountValue = 0;
                                DocumentBodyBO.GetInstance().UpdateDiscounts(BoardNumber, perc);

                                writeObservationB = false;
                            }
                            else
                            {
                                // Later rows re-price the template lines: each tax group gets its
                                // part of the row, its Total times the row over the full total.
                                // With groups of 60.00 and 40.00 and a row of 30.00 out of 100.00,
                                // the lines get 18.00 and 12.00.
                                for (int i = 0; i < listDocumentBodies.Count; i++)
                                {
                                    listDocumentBodies[i].Quantity = 1;

                                    var tempRetailPrice = StringUtils.StringToDecimal((w as Entry).Text);
                                    tempRetailPrice = listTotalsByTax[i].Total * tempRetailPrice /
                                                      (totalHolder + serviceTaxValue);

                                    // With a group of 60.00, a row of 33.00, a rate of 10 and
                                    // totalHolder 100.00, this gives 60 * 33 / 1.1 / 100 = 18.00.
                                    if (GlobalVars.GlobalCalculateServiceTax && SolroMex.ClientCountryCode == 55)
                                    {
                                        // The scaled decimal is 100.00, so the group's part of the
                                        // share is taken net of 1 + tax/100, which overrides the
                                        // proportion above.
                                        tempRetailPrice = decimal.Round(listTotalsByTax[i].Total * StringUtils.StringToDecimal((w as Entry).Text) /
                                            (1 + GlobalVars.GlobalServiceTax / new decimal(10000, 0, 0, false, 2)) / totalHolder, 2, MidpointRounding.AwayFromZero);
                                    }

                                    listDocumentBodies[i].RetailPrice = tempRetailPrice;
                                    DocumentBodyBO.GetInstance().CalculateBody(listDocumentBodies[i], true);
                                    // A line with no tax gets a translated description instead of
                                    // the item's.
                                    if (listDocumentBodies[i].TaxValue == 0)
                                        listDocumentBodies[i].ItemDescription = Language.Translate(14192);
                                    // The same template objects are inserted once per share, so
                                    // each insert needs a new Guid.
                                    listDocumentBodies[i].Guid = Guid.NewGuid();
                                    sdProv.DocumentBodyInsert(listDocumentBodies[i], "TmpDocumentsTables");
                                }
                            }
                            #endregion

                            #region Prepara pagamento
                            // The row's combo chooses the payment type through its Active index.
                            ComboBox tempCombo = null;
                            foreach (Widget w1 in vboxTipo)
                            {
                                if (w1.GetType() == typeof(ComboBox) && w1.Name == "combo" + wName)
                                    tempCombo = w1 as ComboBox;
                            }

                            // With more than one share, the table's status is set to 1 directly in
                            // the database before each closing.
                            if (nDiv > 1)
                                RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand("update xconfigsalezonesareaobjects set status = 1 where id = " + BoardNumber.ToString() + ";");
                            var currentPaymentTypeObject = paymentTypes[tempCombo.Active];
                            GlobalVars.GlobalSelectedDocumentTypeId = currentDocumentTypeObject.Id;
                            decimal tempERead = 0;
                            decimal tempExc = 0;
                            decimal tempModdedDiscountValueOutsideLoop = 0;

                            // The kept invoice note is restored and saved, because the previous
                            // closing cleared it.
                            currentSaleZoneAreaObject.InvoiceObs = tempUserObservationB;
                            _szaoProvider.Save(currentSaleZoneAreaObject, false);
                            // Billing properties for this board, employee, payment type, current
                            // global customer and selected cashier account.
                            var billingProps = XRest.LR_Business.InvoiceGeneration.InvoicingHelper.GenerateBillingProperties(
                                BoardNumber, EmployeeNumber, currentPaymentTypeObject, false, IniFile.Terminal, 1,
                                null, false, false, true, tempERead, tempExc, tempModdedDiscountValueOutsideLoop,
                                GlobalVars.GlobalCustomer,
                                ItemsSelectionWT.GetInstance().GetTotalValue(),
                                GetSelectedCashierAccount(), null, this, null, null, true, true);
                            billingProps.ResetAllFlagsSetup.ResetBoardForceBoardZero = true;
                            billingProps.ResetAllFlagsSetup.ReleaseBoardsLockForTerminalBeforeSettingNewLock = false;
                            // A false result from FECHA_CONTA_N aborts the remaining rows through
                            // the catch.
                            if (!ItemsSelectionWT.GetInstance().FECHA_CONTA_N(billingProps))
                            {
                                throw new XRest.LR_Business.InvoiceGeneration.InvoicingAnomalyException(
                                    Language.Translate(47021));
                            }
                            #endregion

                            // countedDocQt counts the closed rows; the catch uses it to know how
                            // many were paid.
                            countedDocQt++;
                            MainWindow.SetCustomer("0");

                            MainWindow.SetCustomerLabel("");

                            // seta estados finais
                            currentSaleZoneAreaObject.Status = Convert.ToInt32(BoardStatus.Paid);
                            // After a closing, the table is reset to a paid, empty state. Its
                            // persons drop to peoplePerDoc, or to 0 once the last of the nDiv
                            // shares is closed.
                            currentSaleZoneAreaObject.Total = decimal.Zero;
                            currentSaleZoneAreaObject.SubTotalReference = "";
                            currentSaleZoneAreaObject.InvoiceObs = string.Empty;
                            currentSaleZoneAreaObject.Discount = 0.00M;
                            currentSaleZoneAreaObject.NumberPersons = nDiv == countedDocQt ? 0 : peoplePerDoc;
                            currentSaleZoneAreaObject.SaleZoneAreaObjectId1 = 0;
                            currentSaleZoneAreaObject.SaleZoneAreaObjectId2 = 0;
                            currentSaleZoneAreaObject.FreeTable = false;
                            currentSaleZoneAreaObject.CustomerKeyId = "0";

                            _szaoProvider.Save(currentSaleZoneAreaObject, false);
                        }
                    }
                }

                // With all rows closed, the main window moves to the terminal's default object and
                // the dialog closes.
                ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(IniFile.TerminalConfiguration.DefaultObjectId);

                Destroy();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Logger.Error(ex, "{Method}: tableID:{tableID}.", nameof(DivByValue), BoardNumber);
                MessageDG.ShowInfo(this, "", ex.Message);

                // After a mid-way failure, the table's lines are replaced by one set of per-tax
                // lines for each unpaid share, priced from that share's amount as above.
                if (countedDocQt > 0 && (nDiv - countedDocQt) > 0)
                {
                    // Lines are rebuilt only if template lines were built before the failure.
                    if (listDocumentBodies is {Count: > 0})
                    {
                        // unpaidShares lists the numeric, nonzero row amounts in grid order,
                        // skipping the first countedDocQt of them, which were billed.
                        var unpaidShares = vboxVal.Children.OfType<Entry>().Where(e => e.Text != "" && ContainsNumber(e.Text))
                            .Select(e => StringUtils.StringToDecimalIgnoreErrors(e.Text)).Where(v => v != 0).Skip(countedDocQt).ToList();
                        // All of the table's lines are deleted and replaced by one clone of each
                        // template line per unpaid share, priced with the same two rules as in the
                        // loop. A missing share prices at zero.
                        DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", BoardNumber);
                        for (int i = 0; i < nDiv - countedDocQt; i++)
                        {
                            var share = unpaidShares.ElementAtOrDefault(i);
                            for (int j = 0; j < listDocumentBodies.Count; j++)
                            {
                                var documentbody1 = listDocumentBodies[j].Clone(true);
                                documentbody1.RetailPrice = GlobalVars.GlobalCalculateServiceTax && SolroMex.ClientCountryCode == 55
                                    ? decimal.Round(listTotalsByTax[j].Total * share / (1 + GlobalVars.GlobalServiceTax / new decimal(10000, 0, 0, false, 2)) / totalHolder, 2, MidpointRounding.AwayFromZero)
                                    : listTotalsByTax[j].Total * share / (totalHolder + serviceTaxValue);
                                DocumentBodyBO.GetInstance().CalculateBody(documentbody1, true);
                                sdProv.DocumentBodyInsert(documentbody1, "TmpDocumentsTables");
                            }
                        }
                    }

                    // The table total is recomputed from the rebuilt lines. The out value returned
                    // with it sets the status to Occupied when positive, else to Paid.
                    if (currentSaleZoneAreaObject is not null)
                    {
                        decimal paid = 0.0M;
                        currentSaleZoneAreaObject.Total =
                            DocumentBodyBO.GetInstance()
                                .GetTableTotalWithDiscounts(BoardNumber, out paid, false, false, false);

                        currentSaleZoneAreaObject.Status = paid > 0
                            ? Convert.ToInt32(BoardStatus.Occupied)
                            : Convert.ToInt32(BoardStatus.Paid);

                        // Persons become peoplePerDoc for each unpaid share; 2 per share with 2
                        // shares left gives 4.
                        if (peoplePerDoc > 0)
                            currentSaleZoneAreaObject.NumberPersons = peoplePerDoc * (nDiv - countedDocQt);
                    }
                }

                // On any failure, the original global discount is restored and the board's
                // discounts are recalculated without a percentage.
                GlobalVars.GlobalDiscountPercentage = originalDiscountPercentage;
                DocumentBodyBO.GetInstance().UpdateDiscounts(BoardNumber);

                _szaoProvider.Save(currentSaleZoneAreaObject, false);

                // NIF
                MainWindow.SetCustomer("0");
                // The main window's customer is reset to 0 with an empty label.
                MainWindow.SetCustomerLabel("");

                // Board requests are reloaded only while a global employee and board are set.
                if (GlobalVars.GlobalEmployeeNumber > 0 && GlobalVars.GlobalBoardNumber > 0)
                {
                    ItemsSelectionWT.GetInstance()
                        .GetBoardRequests(BoardNumber, false, Db.CurrentDatabase);
                }

                // fecha a janela
                if (countedDocQt > 0 && nDiv - countedDocQt > 0)
                {
                    // The dialog closes only after a partial payment; if nothing was billed, it
                    // stays open for another try.
                    Destroy();
                }
            }
            finally
            {
                Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(DivByValue), BoardNumber);
            }
        }

        // add customer
        protected void AddCustomer(XDctrButtonWT sender)
        {
            // Opens the customer chooser and waits for it. A chosen entity is written into the key
            // and VAT entries of the button's row, the number after btAdd. It is also stored under
            // its VAT in entitiesDictionary, replacing any earlier entity with the same VAT.
            // Errors are logged without a message.
            try
            {
                CustomerChooserUI entityFinder = new CustomerChooserUI("Entity Selector", this, false, DialogFlags.DestroyWithParent);
                entityFinder.Run();
                Entity entity = entityFinder.Entity;
                if (entity is not null)
                {
                    var bindex = Convert.ToInt32(sender.Name.Replace("btAdd", ""));

                    Entry entryKeyIdFound = GetEntry(vboxCli, "entryKeyId" + bindex);
                    Entry entryVatFound = GetEntry(vboxCliVat, "entryVat" + bindex);

                    // Only the key entry is checked, since CreateTable creates the key and VAT
                    // entries together for every row.
                    if (entryKeyIdFound is not null)
                    {
                        if (!entitiesDictionary.ContainsKey(entity.Vat))
                        {
                            entitiesDictionary.Add(entity.Vat, entity);
                        }
                        else
                        {
                            entitiesDictionary[entity.Vat] = entity;
                        }

                        entryKeyIdFound.Text = entity.KeyId;
                        entryVatFound.Text = entity.Vat;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Empties the editable rows. Each emptied entry raises RefreshValEntrys, which returns at
        /// once on empty text.
        /// </summary>
        private void ClearValEntrys()
        {
            foreach (Widget wgt in vboxVal)
            {
                if (wgt.GetType() == typeof (Entry) && (wgt as Entry).Sensitive)
                {
                    (wgt as Entry).Text = "";
                }
            }
        }

        //verifica os entrys de cliente
        protected void SelectCustomer(XDctrButtonWT sender)
        {
            // Finds the key and VAT entries of the row whose number follows the eight characters
            // of btSearch, then opens the fiscal number dialog without waiting. The row is filled
            // only when the dialog's OnEntitySelect fires, which also stores the customer under
            // its VAT, as AddCustomer does.
            try
            {
                String wName = sender.Name.Substring(8, sender.Name.Length - 8);
                Entry entryKeyIdFound = null;
                Entry entryVatFound = null;
                foreach (Widget w in vboxCli)
                {
                    if (w.GetType() == typeof(Entry) && w.Name == "entryKeyId" + wName)
                    {
                        entryKeyIdFound = w as Entry;
                        break;
                    }
                }
                foreach (Widget w in vboxCliVat)
                {
                    if (w.GetType() == typeof(Entry) && w.Name == "entryVat" + wName)
                    {
                        entryVatFound = w as Entry;
                        break;
                    }
                }
                FiscalNumberRequestUI fiscalNumberRequestUi = new FiscalNumberRequestUI(this);
                fiscalNumberRequestUi.ShowAll();

                fiscalNumberRequestUi.OnEntitySelect += (Entity customer) =>
                {
                    entryKeyIdFound.Text = customer.KeyId;
                    entryVatFound.Text = customer.Vat;

                    if (!entitiesDictionary.ContainsKey(customer.Vat))
                        entitiesDictionary.Add(customer.Vat, customer);
                    else
                        entitiesDictionary[customer.Vat] = customer;
                };

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowInfo(this, RalnoRa.Utils.Constant.ApplicationName, ex.Message);
            }
        }

        // abre keboard para entrys
        protected void OnEventBoxClicked(XDctrButtonWT sender)
        {
            // The row number follows the five characters of evBox. The keyed value is written into
            // the matching amount entry, which triggers RefreshValEntrys.
            var entryName = (sender).Name;

            EmployeeKeyboardWT kb = new EmployeeKeyboardWT("", this);
            kb.OnOKClickedEvent += delegate (double Value) {
                FindEntry(vboxVal, "entryVal" + entryName.Substring(5, entryName.Length - 5), Value);
            };
        }

        // encontra o entry val com o nome que corresponde ao numero passado pelo param.
        private void FindEntry(VBox vbox, String name, double val)
        {
            // Writes the value in 0.00 format, with the current culture's separator, into every
            // Entry with the given name. CreateTable gives each row a unique name, so at most one
            // entry is set.
            foreach (Widget wgt in vbox)
            {
                Entry entry = wgt as Entry;
                if (entry != null && entry.Name == name)
                {
                    entry.Text = val.ToString("0.00");
                }
            }
        }

        // encontra o entry val com o nome que corresponde ao numero passado pelo param.
        private void FindEntryAdd(VBox vbox, String name, decimal val)
        {
            // Adds val to the amount already in the named Entry; 33.34 plus -0.01 leaves 33.33.
            foreach (Widget w in vbox)
            {
                if (w.GetType() == typeof(Entry))
                {
                    if ((w as Entry).Name != name)
                        continue;
                    decimal calculo = RalnoRa.Utils.StringUtils.StringToDecimal((w as Entry).Text);
                    (w as Entry).Text = (val + calculo).ToString("0.00");

                }
            }
        }

        // encontra o entry val com o nome que corresponde ao numero passado pelo param.
        public Entry GetEntry(VBox vbox, String name)
        {
            // Returns the first Entry with the given name, or null when the column has none.
            foreach (Widget w in vbox)
            {
                Entry entry = w as Entry;
                if (entry != null && entry.Name == name)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// True when every character is a digit or the currency decimal separator, with at most one
        /// separator; an empty string is true. With a comma separator, 12,50 passes, while 1,2,3
        /// and -5 fail. char.IsNumber also accepts other Unicode number characters.
        /// </summary>
        public bool ContainsNumber(string str)
        {
            int contCommas = 0;
            for(int i = 0; i < str.Length; i++)
            {
                if(str[i] == Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator))
                {
                    contCommas++;
                        if (contCommas > 1)
                            return false;
                }

                if(!char.IsNumber(str[i]) && str[i] != Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator))
                    return false;
                
            }
            return true;
        }

        /// <summary>
        /// Closes the table as one saved document per share, split by quantity. The steps run in a
        /// fixed order: payments are collected before any document is built, cashier sessions are
        /// authorised before anything is saved, and the table lines are reduced only after saving.
        /// Any exception rolls back the cloned context, clears the FCONTA flag and shows the error,
        /// leaving the dialog open.
        /// </summary>
        private void DivByQuantity()
        {
            // With no lines loaded there is nothing to split, and the window stays open.
            if (!ValidateDocumentBodies())
            {
                return;
            }

            // Attribute info is read onto the lines before they are cloned for the shares.
            FillBodiesAttributesInfo(_documentBodiesList);

            // All documents are built and saved through this one cloned database context.
            var context = Db.CurrentDatabase.Clone();
            Logger.Debug("{Method}: tableID:{tableID}.", nameof(DivByQuantity), BoardNumber);
            try
            {
                var setupData = InitializeDivByQuantitySetup(context);

                var processList = ProcessEntriesForDivision(setupData.TotalServiceTax);
                // Every share must come out positive after its lines are split.
                ValidateProcessedData(processList);

                // Payment dialogs and devices run here, share by share, before any document
                // exists.
                var dataList = FillDocumentsPaymentInfo(setupData.CurrentDocumentTypeObject, processList, GetSensitiveEntryNames());
                var partialDocumentsList = CreatePartialDocuments(context, setupData, dataList);

                // A refused cashier authorisation ends the split after a message, before any
                // document is saved.
                if (!AuthorizeCashierSessions(partialDocumentsList.Select(p => p.SalesDocumentManager).ToList(), context))
                {
                    return;
                }

                var partialDocumentManager = new PartialDocumentManager(context);
                var savedPartialDocumentsResponse = partialDocumentManager.SavePartialDocuments(partialDocumentsList);
                var savedDocumentsData = savedPartialDocumentsResponse.ResponseData;

                // When a save fails in Brazil, only the shares that were saved stay in dataList.
                HandleBrazilDocumentsSaveFailure(savedPartialDocumentsResponse, dataList);

                var listToPrint = savedDocumentsData.Select(s => s.SalesDocument).ToList();
                // Brazil fiscal info by document, used when each header is printed.
                var brFiscalDocumentsInfo = savedDocumentsData.ToDictionary(s => s.SalesDocument, s => s.BRFiscalDocumentInfo);

                // When fewer shares than nDiv were saved, the table keeps the quantities they
                // didn't take.
                HandleRemainingQuantities(dataList, setupData);

                // The change of the last document is passed on to the reset after a full split.
                var lastExchangeValue = PrintDocuments(listToPrint, setupData, brFiscalDocumentsInfo);

                FinalizeDivision(dataList, setupData, lastExchangeValue);
            }
            catch (Exception ex)
            {
                context.RollbackTransaction();
                SetFContaFlag(false);
                Log.Write(ex);
                Logger.Error(ex, "{Method}: tableID:{tableID}.", nameof(DivByQuantity), BoardNumber);
                MessageDG.ShowInfo(this, "", ex.Message);
            }
            finally
            {
                Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(DivByQuantity), BoardNumber);
            }
        }

        /// <summary>
        /// Also set and cleared directly around each print in ExecutePrint.
        /// </summary>
        private static void SetFContaFlag(bool isActive) => MainWindow.FCONTA_FLAG = isActive;

        /// <summary>
        /// Logs and returns false when the Quantity lines are missing or empty.
        /// </summary>
        private bool ValidateDocumentBodies()
        {
            if (_documentBodiesList == null || _documentBodiesList.Count == 0)
            {
                Log.Write("Error loading table");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gathers what every share's document needs: the config counters, the table, the employee
        /// (Single throws unless exactly one matches), the document type and series selected for
        /// them, the persons per share, and the total service tax computed from the loaded lines.
        /// </summary>
        private DivByQuantitySetupData InitializeDivByQuantitySetup(DbUniversal context)
        {
            var xConfigMemHelper = new XConfigMemoryHelper();
            var xconfigBE = xConfigMemHelper.Get(IniFile.ConfigID);

            var saleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(BoardNumber);
            var currentUser = GlobalVars.GlobalListEmployee.Single(x => x.Id == EmployeeNumber);
            var documentTypeObject = DocumentTypeSelector.SelectEntity(currentUser, saleZoneAreaObject);
            var currentDocumentSerie = DocumentSeriesSelector.Select(documentTypeObject.Id, currentUser, saleZoneAreaObject);

            (int peoplePerDoc, int extraPeople) = CalculatePeoplePerDoc(saleZoneAreaObject);
            var totalServiceTax = DocumentBodyBO.GetInstance().CalculateServiceTax(_documentBodiesList);

            return new DivByQuantitySetupData
            {
                Context = context,
                XConfigBE = xconfigBE,
                CurrentSaleZoneAreaObject = saleZoneAreaObject,
                CurrentUser = currentUser,
                CurrentDocumentTypeObject = documentTypeObject,
                CurrentDocumentSerie = currentDocumentSerie,
                PeoplePerDoc = peoplePerDoc,
                ExtraPeople = extraPeople,
                TotalServiceTax = totalServiceTax
            };
        }

        /// <summary>
        /// Builds one PartialAccountData per non-empty amount row, keyed 0, 1, 2 in grid order.
        /// Each row's share becomes a proportion of the bill, and every line's quantity is scaled
        /// by it to three decimals. The last row takes whatever quantity is left, so the rows add
        /// back to the original. Whatever remains of the share's value after its lines goes to
        /// ApplyRemainingValue.
        /// </summary>
        private Dictionary<int, PartialAccountData> ProcessEntriesForDivision(decimal totalServiceTax)
        {
            var processList = new Dictionary<int, PartialAccountData>();
            var docBodyBo = new DocumentBodyBO();

            var detailDecimalPlaces = 3;
            var i = 0;

            var entryBoxes = GetValidEntries();
            var remainingQuantities = _documentBodiesList.Select(x => x.Quantity).ToList();

            foreach (Entry entry in entryBoxes)
            {
                // The share is rounded to the currency's places, away from zero; zero or below
                // stops the split with a translated error.
                var parcialTotalAmount = Math.Round(StringUtils.StringToDecimal(entry.Text), GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                if (parcialTotalAmount <= 0)
                    throw new Exception(RalnoRa.Utils.Localization.Language.Translate(46380));

                // Proportion of the whole bill: lines totalling 90.00 with service tax of 10.00
                // and a row of 25.00 give 0.25.
                var valueProportion = parcialTotalAmount /
                                      (_documentBodiesList.Sum(x => x.TotalAmount) + serviceTaxValue);
                var serviceTax = totalServiceTax * valueProportion / _documentBodiesList.Count;
                var remainingValue = parcialTotalAmount;

                processList.Add(i, new PartialAccountData());
                var componentsGuids = new Dictionary<Guid, Guid>();
                var notYetAssignedParentGuids = new List<(Guid parentGuid, DocumentBodyBE targetBody)>();

                for (int j = 0; j < _documentBodiesList.Count; j++)
                {
                    // A line of quantity 1 over three equal shares gets 0.333, 0.333 and, on the
                    // last share, 0.333 plus the 0.001 left, which is 0.334.
                    var currentQuantity = Math.Round(_documentBodiesList[j].Quantity * valueProportion,
                        detailDecimalPlaces,
                        MidpointRounding.AwayFromZero);
                    remainingQuantities[j] -= currentQuantity;
                    if (i == entryBoxes.Count - 1)
                        currentQuantity += remainingQuantities[j];

                    // Lines with no quantity in this share are left out and not mapped.
                    if (currentQuantity == 0)
                        continue;

                    var bodyClone = _documentBodiesList[j].Clone(true);
                    // Maps the original Guid to the clone's Guid, so children in this share can
                    // point to their cloned parent.
                    componentsGuids.Add(_documentBodiesList[j].Guid, bodyClone.Guid);
                    AssignParentGuid(_documentBodiesList[j], bodyClone, componentsGuids, notYetAssignedParentGuids);

                    bodyClone.Quantity = currentQuantity;
                    bodyClone.ServiceTaxValue = serviceTax;
                    docBodyBo.CalculateBody(bodyClone, false);

                    //Keep keyboard plate items out of receipt//
                    if (ShouldIncludeBody(bodyClone))
                        processList[i].Details.Add(bodyClone);

                    // Lines excluded from the document are still subtracted here, so their value
                    // doesn't end up in the remainder.
                    remainingValue -= bodyClone.TotalAmount + bodyClone.ServiceTaxValue;
                }

                // Parents listed after their children are resolved once every line of the share
                // has a clone.
                ApplyRemainingValue(processList[i], remainingValue, docBodyBo);
                i++;
                AssignRemainingParentGuids(componentsGuids, notYetAssignedParentGuids);
            }

            return processList;
        }

        /// <summary>
        /// Top-level lines, with a Guid.Empty parent, keep no link. A parent already cloned in this
        /// share is linked at once; otherwise the pair waits for AssignRemainingParentGuids.
        /// </summary>
        private void AssignParentGuid(DocumentBodyBE sourceBody, DocumentBodyBE targetBody,
            Dictionary<Guid, Guid> mapComponentsGuids, List<(Guid parentGuid, DocumentBodyBE targetBody)> mapNotYetAssignedParentGuids)
        {
            if (sourceBody.ParentGuid == Guid.Empty)
                return;

            if (mapComponentsGuids.TryGetValue(sourceBody.ParentGuid, out var mappedParentGuid))
            {
                targetBody.ParentGuid = mappedParentGuid;
                return;
            }

            mapNotYetAssignedParentGuids.Add((sourceBody.ParentGuid, targetBody));
        }

        /// <summary>
        /// Lines with item keys 9011, 9012 or 9017, and the three keyboard menu item types, are not
        /// placed on the share's document.
        /// </summary>
        private bool ShouldIncludeBody(DocumentBodyBE body)
        {
            if (body.ItemKeyId == "9011" || body.ItemKeyId == "9012" || body.ItemKeyId == "9017")
                return false;

            return body.ItemType != (int)ItemType.MenuKeyboard &&
                   body.ItemType != (int)ItemType.MenuKeyboardPlate &&
                   body.ItemType != (int)ItemType.MenuKeyboardOption;
        }

        /// <summary>
        /// Every Entry of the amount column that has text, advance rows included, in grid order.
        /// ProcessEntriesForDivision and ValidateProcessedData both index this list, so position n
        /// matches key n.
        /// </summary>
        private List<Entry> GetValidEntries()
        {
            return vboxVal.Children
                .Where(child => child is Entry entry && !string.IsNullOrWhiteSpace(entry.Text))
                .Cast<Entry>()
                .ToList();
        }

        /// <summary>
        /// Places what is left of a share after its lines. Nothing happens for zero, or when every
        /// line has zero TotalAmount. If the last line with an amount carries no service tax, the
        /// rest becomes the document's RoundingValue; otherwise it is added to that line's service
        /// tax and the line is recalculated. A share of 25.00 whose lines total 24.98 leaves 0.02
        /// either way.
        /// </summary>
        private void ApplyRemainingValue(PartialAccountData accountData, decimal remainingValue, DocumentBodyBO documentBodyBO)
        {
            if (remainingValue == 0)
                return;

            var body = accountData.Details.LastOrDefault(x => x.TotalAmount != 0);
            if (body is null)
                return;

            if (body.ServiceTaxValue == 0)
            {
                accountData.RoundingValue = remainingValue;
                return;
            }

            body.ServiceTaxValue += remainingValue;
            documentBodyBO.CalculateBody(body, false);
        }

        /// <summary>
        /// Links waiting children to their cloned parents. Children whose parent has no clone in
        /// this share keep the ParentGuid their clone came with.
        /// </summary>
        private void AssignRemainingParentGuids(Dictionary<Guid, Guid> mapComponentsGuids,
            List<(Guid parentGuid, DocumentBodyBE targetBody)> mapNotYetAssignedParentGuids)
        {
            foreach (var mapNotYetAssignedParent in mapNotYetAssignedParentGuids)
            {
                if (mapComponentsGuids.TryGetValue(mapNotYetAssignedParent.parentGuid, out var mappedParentGuid))
                {
                    mapNotYetAssignedParent.targetBody.ParentGuid = mappedParentGuid;
                }
            }
        }

        /// <summary>
        /// Each share's lines plus rounding, rounded to the currency's places, must be above zero.
        /// Otherwise the error quotes the row's amount text, found through the same ordering as the
        /// keys.
        /// </summary>
        private void ValidateProcessedData(Dictionary<int, PartialAccountData> processList)
        {
            var entryBoxes = GetValidEntries();

            foreach (var data in processList)
            {
                decimal totalAmount = CalculateTotalAmount(data.Value.Details) + data.Value.RoundingValue;

                if (Math.Round(totalAmount, GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero) <= 0)
                    throw new Exception(RalnoRa.Utils.Localization.Language.Translate(46999, entryBoxes[data.Key].Text));
            }
        }

        /// <summary>
        /// Names of the editable rows that have text; FillDocumentsPaymentInfo pairs the n-th name
        /// with processList key n.
        /// </summary>
        private List<string> GetSensitiveEntryNames()
        {
            return GetValidEntries()
                .Where(x => x.Sensitive)
                .Select(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// Builds, without saving, one SalesDocumentManager per share on the shared context,
        /// keeping the share, its manager and the setup together.
        /// </summary>
        private List<PartialDocument> CreatePartialDocuments(DbUniversal context, DivByQuantitySetupData setupData, List<PartialAccountData> dataList)
        {
            var list = new List<PartialDocument>();
            
            foreach (var accountData in dataList)
            {
                var salesDocumentManager = CreateSalesDocumentManager(context, setupData.XConfigBE, 
                    setupData.CurrentDocumentTypeObject.Id, setupData.CurrentDocumentSerie, 
                    BoardNumber, EmployeeNumber, accountData);
                list.Add(new PartialDocument
                {
                    PartialAccountData = accountData,
                    SalesDocumentManager = salesDocumentManager,
                    SetupData = setupData
                });
            }

            return list;
        }

        /// <summary>
        /// Opening a cashier session can interrupt the flow,
        /// so it has to happen before real work.
        /// </summary>
        private bool AuthorizeCashierSessions(List<SalesDocumentManager> salesDocumentManagers, DbUniversal context)
        {
            // A null result counts as success. A failure shows its message, or a translated
            // fallback, and returns false.
            var result = AuthorizeAndInititateCashierAccountSessions(salesDocumentManagers, context);
            if (result is not null && !result.Success)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63),
                    result.GetErrorMessage() ?? Language.Translate(10161));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acts only in Brazil when the save reported failure. With no saved documents it throws,
        /// which rolls back in DivByQuantity. With some saved, it shows the error and drops the
        /// unsaved shares from dataList, so the remaining steps treat the split as partial.
        /// </summary>
        private void HandleBrazilDocumentsSaveFailure(FunctionResponse<List<SavedPartialDocument>> savedDocumentsResponse, List<PartialAccountData> dataList)
        {
            if (!GlobalVars.GlobalIsBrazil || savedDocumentsResponse.Success)
                return;

            var savedDocumentsData = savedDocumentsResponse.ResponseData;
            var allDocumentsSucceeded = savedDocumentsData is {Count: > 0};
            if (!allDocumentsSucceeded)
                throw new Exception(savedDocumentsResponse.GetErrorMessage());

            savedDocumentsResponse.ShowErrorMessage();
            KeepOnlySavedPartialDocuments(dataList, savedDocumentsData);
        }

        /// <summary>
        /// Keeps only the shares whose AccountIndex matches a saved document.
        /// </summary>
        private void KeepOnlySavedPartialDocuments(List<PartialAccountData> dataList, List<SavedPartialDocument> savedDocumentsData)
        {
            dataList.RemoveAll(d => !savedDocumentsData.Exists(s => s.PartialAccountData.AccountIndex == d.AccountIndex));
        }

        /// <summary>
        /// Every payment line goes to the selected destination account. Card lines, with mechanism
        /// CC or CD, also get a bank detail from GetPaymentBankDetail.
        /// </summary>
        private void ConfigurePaymentDetails(SalesDocument currentDocument, DbUniversal context)
        {
            foreach (var detail in currentDocument.PaymentDetails)
            {
                detail.BusinessAccountId = GetSelectedCashierAccount().Id;
                if (detail.PaymentMechanism == RalnoRa.Utils.PaymentMechanism.CC.ToString() ||
                    detail.PaymentMechanism == RalnoRa.Utils.PaymentMechanism.CD.ToString())
                {
                    detail.PaymentBankDetail = GetPaymentBankDetail(detail, currentDocument, context);
                }
            }
        }

        /// <summary>
        /// Runs only for a partial split. Each saved share's quantities are taken off the matching
        /// table line, found by item key and SortKey, and every loaded line is then rewritten to
        /// TmpDocumentsTables. Persons become peoplePerDoc per unpaid share: 2 per share, with 4
        /// shares and 3 saved, gives 2.
        /// </summary>
        private void HandleRemainingQuantities(List<PartialAccountData> dataList, DivByQuantitySetupData setupData)
        {
            if (dataList.Count == nDiv)
                return;

            var sdProv = new SalesDocumentProvider();
            for (int i = 0; i < dataList.Count; i++)
            {
                foreach (var detail in dataList[i].Details)
                {
                    var documentBody = _documentBodiesList.Find(x => x.ItemKeyId == detail.ItemKeyId && x.SortKey == detail.SortKey);
                    if (documentBody != null)
                    {
                        documentBody.Quantity -= detail.Quantity;
                        DocumentBodyBO.GetInstance().CalculateBody(documentBody, false);
                    }
                }
            }

            foreach (var documentBody in _documentBodiesList)
            {
                sdProv.DocumentBodyUpdate(documentBody, "TmpDocumentsTables");
            }
            if (setupData.PeoplePerDoc > 0)
            {
                setupData.CurrentSaleZoneAreaObject.NumberPersons = setupData.PeoplePerDoc * (nDiv - dataList.Count);
                _szaoProvider.Save(setupData.CurrentSaleZoneAreaObject, false);
            }
        }

        /// <summary>
        /// Opens the drawer once if needed, then prints each saved document whose printing is
        /// allowed, with a kitchen order when configured. The change returned is that of the last
        /// document in the list, whether or not it was printed.
        /// </summary>
        private decimal PrintDocuments(List<SalesDocument> listToPrint, DivByQuantitySetupData setupData,
            Dictionary<SalesDocument, BRFiscalDocumentInfo> brFiscalDocumentsInfo)
        {
            OpenDrawerIfNeeded(listToPrint);

            decimal lastExchangeValue = 0;

            foreach (var currentDocument in listToPrint)
            {
                var printData = PreparePrintData(currentDocument, brFiscalDocumentsInfo);
                lastExchangeValue = printData.Change;
                if (VerifyPrintingAbility(currentDocument.Entity))
                {
                    PrintKitchenOrderIfNeeded(printData.Bodies, setupData.CurrentSaleZoneAreaObject);
                    ExecutePrint(printData, setupData, currentDocument);
                }
            }

            return lastExchangeValue;
        }

        /// <summary>
        /// Reloads the saved header and lines from DocumentsHeaders and DocumentsBodys and derives
        /// the print amounts. Delivered sums the non-change payment lines, and Change sums the
        /// change lines, which are stored negative. 50.00 received with a change line of -7.50
        /// gives Delivered 50.00 and Change -7.50.
        /// </summary>
        private PrintData PreparePrintData(SalesDocument currentDocument, Dictionary<SalesDocument, BRFiscalDocumentInfo> brFiscalDocumentsInfo)
        {
            var sdProv = new SalesDocumentProvider();
            var dhProv = new DocumentHeaderProvider();
            var header = dhProv.Get(currentDocument.Guid, "DocumentsHeaders");
            // The header's payment type comes from the first payment line when that line has a
            // positive type id.
            if (currentDocument.PaymentDetails != null && currentDocument.PaymentDetails.Count > 0 &&
                currentDocument.PaymentDetails[0].PaymentTypeId > 0)
            {
                header.PaymentTypeEntity = currentDocument.PaymentDetails[0].PaymentType();
                header.InvoicePaymentDetailsList = currentDocument.PaymentDetails;
            }
            var bodies = sdProv.GetAllDocumentBodyOf(currentDocument.Guid, "DocumentsBodys");

            var delivered = currentDocument.PaymentDetails.Where(x => !x.IsChange).Sum(x => x.Total);
            var change = currentDocument.PaymentDetails.Where(x => x.IsChange).Sum(x => x.Total);

            if (brFiscalDocumentsInfo != null && brFiscalDocumentsInfo.Count > 0)
                header.BrFiscalDocumentInfo =
                    brFiscalDocumentsInfo.TryGetValue(currentDocument, out var value) ? value : null;
            
            return new PrintData
            {
                Header = header,
                Bodies = bodies,
                Delivered = delivered,
                Change = change
            };
        }

        /// <summary>
        /// Uses the first payment type that is cash (NU) or requires change; the drawer opens once
        /// if any document to print was paid with that type.
        /// </summary>
        private void OpenDrawerIfNeeded(List<SalesDocument> listToPrint)
        {
            var pTypeToDrawer = paymentTypes.Find(x => x.PaymentMechanism == PaymentMechanism.NU.ToString() || x.RequiresExchange);
            if (pTypeToDrawer is not null)
            {
                if (listToPrint.Find(y => y.PaymentType is not null && y.PaymentType.Id == pTypeToDrawer.Id) is not null)
                {
                    new Drawer(GlobalVars.GlobalEmployeeNumber);
                }
            }
        }

        /// <summary>
        /// Printed when either the table or the terminal asks for a kitchen order on closing, with
        /// lines ordered by SortKey, then Id.
        /// </summary>
        private void PrintKitchenOrderIfNeeded(List<DocumentBodyBE> bodies, SaleZoneAreaObjectBE currentSaleZoneAreaObject)
        {
            if (currentSaleZoneAreaObject.PrintOrderOnCloseAccount ||
                IniFile.TerminalConfiguration.TerminalMisc.PrintOrderOnCloseAccount)
            {
                XCPrintSystem.PrintKitchenOrder(bodies.OrderBy(x => x.SortKey).ThenBy(x => x.Id).ToList(), false);
            }
        }

        /// <summary>
        /// FCONTA_FLAG is true only while FCONTA_PRINT runs. The change is passed as a positive
        /// value, and the thread then pauses for 200 ms before the next document.
        /// </summary>
        private void ExecutePrint(PrintData printData, DivByQuantitySetupData setupData, SalesDocument currentDocument)
        {
            MainWindow.FCONTA_FLAG = true;
            ItemsSelectionWT.GetInstance().FCONTA_PRINT(printData.Header, printData.Bodies,
                printData.Delivered, Math.Abs(printData.Change), "DocumentsBodys", "",
                "DocumentsHeaders", currentDocument.SeriesEntity, currentDocument.TypeEntity,
                setupData.CurrentSaleZoneAreaObject, setupData.CurrentUser, currentDocument.Entity);
            MainWindow.FCONTA_FLAG = false;
            Thread.Sleep(200);
        }

        /// <summary>
        /// When all nDiv shares are done, the table is cleared and the dialog closes. Otherwise the
        /// paid rows are removed and the dialog stays open for the rest.
        /// </summary>
        private void FinalizeDivision(List<PartialAccountData> dataList, DivByQuantitySetupData setupData, decimal lastExchangeValue)
        {
            if (dataList.Count == nDiv)
            {
                CompleteDivision(setupData, lastExchangeValue);
                Destroy();
            }
            else
            {
                ContinueDivision(dataList);
            }
        }

        /// <summary>
        /// Deletes every table line, resets the board with the last change, then resets the global
        /// variables.
        /// </summary>
        private void CompleteDivision(DivByQuantitySetupData setupData, decimal lastExchangeValue)
        {
            DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", BoardNumber);
            ItemsSelectionWT.GetInstance().ResetAndPrepareForNewOperation(Db.CurrentDatabase, false, BoardNumber,
                setupData.CurrentSaleZoneAreaObject, setupData.XConfigBE, setupData.CurrentUser, new ResetAndPrepareForNewOperationParameters
                {
                    SerieDiscount = null,
                    DocumentHeader = null,
                    CurrentDocumentCounter = null,
                    OldDisplayValue = null,
                    Exchange = lastExchangeValue
                });
            ItemsSelectionWT.GetInstance().ResetGlobalVariables(Db.CurrentDatabase, false);
        }

        /// <summary>
        /// AccountIndex plus one is the paid row's child index in each column, because child 0 is
        /// the header.
        /// </summary>
        private void ContinueDivision(List<PartialAccountData> dataList)
        {
            var listIndex = dataList.Select(x => x.AccountIndex + 1).ToList();
            RemoveMissingEntries(listIndex);

            ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(BoardNumber, false);
        }

        /// <summary>
        /// Collects each share's customer and payment in order, running the payment dialogs and
        /// devices as it goes. A cancelled VAT prompt, or a failed or cancelled payment, stops the
        /// loop, so that share and all later ones are left out and the split becomes partial. Each
        /// kept share gets its entity, its position as AccountIndex, a payment mode and its payment
        /// lines.
        /// </summary>
        private List<PartialAccountData> FillDocumentsPaymentInfo(XConfigDocumentsTypesBE currentDocumentTypeObject, Dictionary<int, PartialAccountData> processList, List<string> entryNames)
        {
            var list = new List<PartialAccountData>();
            int index = 0;
            foreach (var wName in entryNames)
            {
                var data = processList[index];
                
                var valid = true;
                Entry entryVat = null;
                Entry entryKeyId = null;
                int paymentModeId = 0;
                // The row number after the eight characters of entryVal names the row's VAT, key
                // and combo widgets.
                var cleanName = wName.Substring(8, wName.Length - 8);

                foreach (Widget w1 in vboxCliVat)
                {
                    if (w1.GetType() == typeof(Entry) && w1.Name == "entryVat" + cleanName)
                        entryVat = w1 as Entry;
                }
                foreach (Widget w1 in vboxCli)
                {
                    if (w1.GetType() == typeof(Entry) && w1.Name == "entryKeyId" + cleanName)
                        entryKeyId = w1 as Entry;
                }
                Entity entityForDoc = null;
                // The customer is the global entity for a typed key other than 0, or else the
                // entity picked for the row's VAT.
                if (!string.IsNullOrEmpty(entryKeyId.Text) && entryKeyId.Text != "0" && GlobalVars.GlobalDictionaryEntities.ContainsKey(entryKeyId.Text.Trim()))
                    entityForDoc = GlobalVars.GlobalDictionaryEntities[entryKeyId.Text.Trim()];
                else if (entryVat.Text != "" && entitiesDictionary.ContainsKey(entryVat.Text))
                    entityForDoc = entitiesDictionary[entryVat.Text];

                // When a VAT is wanted and none is known, the keyboard asks for one; a valid
                // answer makes the global customer the share's entity.
                if (ShouldRequestVatForCustomer(entityForDoc))
                {
                    var entryDialog = new XDctrNumericKeyboardWT(this, Language.Translate(4262), true)
                    {
                        DialogValidation = EntityValidator.ValidateCustomerFromVat
                    };

                    var result = entryDialog.RunString();
                    if (entryDialog.DialogResult == RalnoRa.Framework.MessageResult.Cancel)
                        break;
                    if (!string.IsNullOrWhiteSpace(result) && Function.UseCustomerFromVat(result))
                    {
                        entityForDoc = GlobalVars.GlobalCustomer;
                    }
                }

                // If there is still no customer, entity 0 from the global list is used, or failing
                // that a built-in entity with key 0.
                if (entityForDoc is null && GlobalVars.GlobalListEntity != null)
                {
                    if (GlobalVars.GlobalListEntity.Exists(x => x.KeyId.Equals("0")))
                        entityForDoc = GlobalVars.GlobalListEntity.Find(x => x.KeyId.Equals("0"));
                }
                if (entityForDoc is null)
                {
                    entityForDoc = new Entity
                    {
                        KeyId = "0",
                        Name = "Consumidor Final",
                        Vat = "999999990"
                    };
                }

                // A non-customer entity gets a single customer type entry so the document can use
                // it.
                if (!entityForDoc.IsCustomer)
                {
                    entityForDoc.Types = new ();
                    entityForDoc.Types.Add(0, new EntityTypes
                    {
                        Id = 0,
                        Description = Language.Translate(4235)
                    });
                }

                ComboBox combo = null;
                foreach (Widget w1 in vboxTipo)
                {
                    if (w1.GetType() == typeof(ComboBox) && w1.Name == "combo" + cleanName)
                        combo = w1 as ComboBox;
                }

                var invoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
                var currentPaymentTypeObject = paymentTypes[combo.Active];
                // The amount to pay is the share's lines with service tax, plus its rounding
                // value.
                var totalAmount = CalculateTotalAmount(data.Details) + data.RoundingValue;
                // MW payments run only for documents whose cashier flow is Entry. A refused
                // request marks the share invalid; an accepted one adds a single line for the full
                // amount.
                if (currentPaymentTypeObject.PaymentMechanism == PaymentMechanism.MW.ToString() && ValidateConditionsToExecuteMBWayPayment(currentDocumentTypeObject))
                {
                    if (!PaymentModeMBwayUI.PaymentModeMBwayUIShow(entityForDoc.MobilePhone1, totalAmount, GlobalVars.GlobalActualCurrency.KeyId, DateTime.Now.ToString("yyyy/MM/dd-HH:mm:ss")))
                    {
                        valid = false;
                    }
                    else
                    {
                        invoicePaymentDetailsList.Add(
                            new InvoicePaymentDetailsBE(0, 0, 0,
                                GlobalVars.GlobalActualCurrency.Id,
                                GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                currentPaymentTypeObject.Id, totalAmount,
                                currentPaymentTypeObject.PaymentMechanism, false,
                                currentPaymentTypeObject.SendToCheckingAccount));
                    }
                }
                else
                {
                    // With a configured cash machine and a cash payment, the machine transaction
                    // is awaited. Money in becomes a payment line and money out a negative change
                    // line, each only when above zero.
                    if (CashMachine.HasConfiguredMachine && currentPaymentTypeObject.PaymentMechanism == PaymentMechanism.NU.ToString())
                    {
                        decimal delivered = default;
                        decimal exchange = default;
                        bool hasError = false;
                        EventHandler<CashMachineResponse> transactionDelegate = (sender, response) =>
                        {
                            delivered = response.MoneyIn;
                            exchange = response.MoneyOut;
                        };

                        CashMachineTransactionManager manager = new CashMachineTransactionManager();
                        manager.TransactionSuccess += transactionDelegate;
                        manager.Transact(currentDocumentTypeObject.CashierFlow, totalAmount);
                        if (!manager.WaitForCompletion())
                            hasError = true;
                        manager.TransactionSuccess -= transactionDelegate;

                        // Garante que a janela ativa não é uma waitingdialog. Assim o paymentui pode abrir.
                        // Adicionar isto em caso de erro, na prática quando o hasError tem a true dá erro numa waiting dialog.
                        WidgetUtil.EnsureActiveWindowIsNotWaitingDialog();

                        if (hasError)
                            valid = false;
                        if (delivered > 0)
                            invoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0,
                                GlobalVars.GlobalActualCurrency.Id,
                                GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                currentPaymentTypeObject.Id, delivered, "NU", false,
                                currentPaymentTypeObject.SendToCheckingAccount));
                        if (exchange > 0)
                            invoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0,
                                GlobalVars.GlobalActualCurrency.Id,
                                GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                currentPaymentTypeObject.Id, -1 * exchange, "NU",
                                true, currentPaymentTypeObject.SendToCheckingAccount));
                    }
                    else
                    {
                        // Types that require change open the change dialog. The amount received
                        // becomes one line, the change a negative line, and any tip is put on the
                        // first line.
                        if (currentPaymentTypeObject.RequiresExchange)
                        {
                            var hasCancelled = false;
                            decimal exchangeRead;
                            decimal received;
                            decimal tipValue;
                            var paymentDG = new ChangeDG(this, currentPaymentTypeObject, totalAmount, 0, true);
                            paymentDG.Run(out exchangeRead, out received, out hasCancelled, out tipValue);

                            if (hasCancelled)
                                valid = false;
                            else
                            {
                                invoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0,
                                    GlobalVars.GlobalActualCurrency.Id,
                                    GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                    currentPaymentTypeObject.Id, received,
                                    string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism)
                                        ? "NU"
                                        : currentPaymentTypeObject.PaymentMechanism, false,
                                    currentPaymentTypeObject.SendToCheckingAccount));

                                if (exchangeRead > 0)
                                    invoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0,
                                        GlobalVars.GlobalActualCurrency.Id,
                                        GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                        currentPaymentTypeObject.Id,
                                        -1 * exchangeRead,
                                        string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism)
                                            ? "NU"
                                            : currentPaymentTypeObject.PaymentMechanism, true,
                                        currentPaymentTypeObject.SendToCheckingAccount));
                                if (tipValue > 0)
                                    invoicePaymentDetailsList[0].TipValue = tipValue;
                            }
                        }
                        else if (currentPaymentTypeObject.SendToCheckingAccount)
                        {
                            // Checking-account payments need a real customer, chosen now if
                            // missing, and a payment mode from the dialog; the mode id is kept for
                            // the document.
                            valid = ValidateCustomerToAddSendToCheckingAccountPaymentyToList(ref entityForDoc);
                            if (valid)
                            {
                                var paymentModeDG = new PaymentModeDG(this);
                                if (paymentModeDG.Run() == -3)
                                {
                                    paymentModeId = paymentModeDG.PaymentModeId;
                                    invoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0,
                                        GlobalVars.GlobalActualCurrency.Id,
                                        GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                        currentPaymentTypeObject.Id,
                                        totalAmount,
                                        string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism)
                                        ? "NU"
                                        : currentPaymentTypeObject.PaymentMechanism, false,
                                        currentPaymentTypeObject.SendToCheckingAccount));
                                }
                                else
                                {
                                    valid = false;
                                }
                            }
                        }
                        else
                        {
                            // Other types go through the payment terminal purchase, and only a
                            // successful purchase adds the line.
                            var paymentDetail = new InvoicePaymentDetailsBE(0, 0, 0,
                                GlobalVars.GlobalActualCurrency.Id,
                                GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                currentPaymentTypeObject.Id, totalAmount,
                                string.IsNullOrEmpty(currentPaymentTypeObject.PaymentMechanism)
                                    ? "NU"
                                    : currentPaymentTypeObject.PaymentMechanism, false,
                                currentPaymentTypeObject.SendToCheckingAccount);
                            var payments = new List<InvoicePaymentDetailsBE> {paymentDetail};
                            if (TpaMachineTransactionHelpers.Purchase(true,
                                currentPaymentTypeObject.SendToCheckingAccount, payments,
                                false))
                            {
                                invoicePaymentDetailsList.Add(paymentDetail);
                            }
                            else
                            {
                                valid = false;
                            }
                        }
                    }
                }

                // Stops at the first share that failed; earlier shares keep their payments.
                if (!valid)
                    break;

                data.Entity = entityForDoc;
                // AccountIndex is the share's position. ContinueDivision turns it into a grid row,
                // and the Brazil save failure uses it to match saved documents.
                data.AccountIndex = index;
                data.PaymentModeId = paymentModeId;
                data.PaymentDetails = invoicePaymentDetailsList;
                list.Add(data);
                index++;
            }

            return list;
        }

        /// <summary>
        /// With the online attributes module active, lines whose item has attributes get the
        /// attributes stored for their Guid; lines with none stored are left unchanged.
        /// </summary>
        private static void FillBodiesAttributesInfo(List<DocumentBodyBE> bodies)
        {
            if (SolroMex.IsModuleActive(LicenseModules.OnlineProductAttributes))
            {
                foreach (var body in bodies)
                {
                    if (GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out var item) &&
                        item.AttributeInfo.HasAttributes)
                    {
                        var attrs = new SalesDocumentProvider().GetDetailAttributes(body.Guid);
                        if (attrs is { Count: > 0 })
                        {
                            body.AttributesInfo = new ItemDocAttributeInfo();
                            body.AttributesInfo.Attributes =
                                new SalesDocumentProvider().GetDetailAttributes(body.Guid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Integer split of the table's persons: 7 over 3 shares gives 2 each and 1 extra.
        /// </summary>
        private (int peoplePerDoc, int extraPeople) CalculatePeoplePerDoc(SaleZoneAreaObjectBE currentSaleZoneAreaObject)
        {
            var peoplePerDoc = currentSaleZoneAreaObject.NumberPersons / nDiv;
            var extraPeople = currentSaleZoneAreaObject.NumberPersons % nDiv;
            return (peoplePerDoc, extraPeople);
        }

        /// <summary>
        /// Account for a card payment: the default for this payment and document type, or else the
        /// line's own account, which ConfigurePaymentDetails has just set from the selected
        /// cashier. The deferred date is the document's creation date.
        /// </summary>
        private PaymentBankDetail GetPaymentBankDetail(InvoicePaymentDetailsBE invoicePaymentDetail, SalesDocument currentDocument, DbUniversal context)
        {
            var defaultBusinessConfig =
                new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
                {
                    User = SystemSettings.CurrentUser, Terminal = new TerminalProvider(context).Get(IniFile.Terminal),
                    CashierPayment = (invoicePaymentDetail.PaymentType(), currentDocument.TypeEntity),
                    DocumentsType = currentDocument.TypeEntity
                };
            var defaultAccount =
                new DefaultBusinessAccountGetter(new BusinessAccountProvider(context)).GetDefaultBusinessAccount(
                    defaultBusinessConfig);
            var busAccountId = defaultAccount?.Id ?? invoicePaymentDetail.BusinessAccountId;
            return new PaymentBankDetail {BusinessAccountId = busAccountId, DeferredDate = currentDocument.CreateDate};
        }

        /// <summary>
        /// Share total with service tax, used for payment amounts and validation.
        /// </summary>
        private decimal CalculateTotalAmount(List<DocumentBodyBE> documentBodies)
        {
            return documentBodies.Sum(x => x.TotalAmount + x.ServiceTaxValue);
        }

        /// <summary>
        /// Prints without asking when the terminal prints online or the customer uses electronic
        /// invoices. Otherwise it asks, and only an explicit No or no response skips the print.
        /// </summary>
        private static bool VerifyPrintingAbility(Entity entity)
        {
            if (IniFile.TerminalConfiguration.PrintOnline || entity.ElectronicInvoice)
                return true;
            
            var messageResponse = MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(),
                Constant.ApplicationName, Language.Translate(14459));
            return messageResponse != MessageDG.MessageResponse.No &&
                   messageResponse != MessageDG.MessageResponse.NoResponse;
        }
        
        /// <summary>
        /// Removes the rows whose child index is listed, walking from the last child down to 1 so
        /// that removals don't shift rows still to be visited. Each removed amount comes off both
        /// entryTotal and entryEntregue, so entryFalta stays the same, and nDiv drops by one per
        /// row.
        /// </summary>
        private void RemoveMissingEntries(List<int> listIndex)
        {
            for (int i = (vboxVal.Children.Length - 1); i > 0; i--)
            {
                if (listIndex.Contains(i))
                {
                    if (vboxVal.Children.Length > i)
                    {
                        var tempCalculo =
                            StringUtils.StringToDecimal((vboxVal.Children[i] as Entry).Text.Replace(".",
                                CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator));
                        vboxVal.Remove(vboxVal.Children[i]);

                        if (vboxKey.Children.Length > i)
                            vboxKey.Remove(vboxKey.Children[i]);
                        if (vboxTipo.Children.Length > i)
                            vboxTipo.Remove(vboxTipo.Children[i]);
                        if (vboxCli.Children.Length > i)
                            vboxCli.Remove(vboxCli.Children[i]);
                        if (vboxCliVat.Children.Length > i)
                            vboxCliVat.Remove(vboxCliVat.Children[i]);
                        if (vboxSearch.Children.Length > i)
                            vboxSearch.Remove(vboxSearch.Children[i]);
                        if (vboxAdd.Children.Length > i)
                            vboxAdd.Remove(vboxAdd.Children[i]);

                        decimal tempCont;
                        tempCont = StringUtils.StringToDecimal(
                            entryTotal.Text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)) -
                                   tempCalculo;
                        entryTotal.Text = tempCont.ToString("0.00");

                        tempCont = StringUtils.StringToDecimal(entryEntregue.Text.Replace(".",
                                    CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)) -
                                   tempCalculo;
                        entryEntregue.Text = tempCont.ToString("0.00");

                        entryFalta.Text = (StringUtils.StringToDecimal(entryTotal.Text) - StringUtils.StringToDecimal(entryEntregue.Text)).ToString("0.00");

                        entryTotal.Sensitive = false;
                        entryEntregue.Sensitive = false;
                        entryFalta.Sensitive = false;
                        nDiv--;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the customer for every non-empty row. In Portugal it then checks the row against
        /// the document type, swapping in the replacement type when the row exceeds the converted
        /// LimitValue and a replacement exists. A failed check throws and stops DivByValue before
        /// any billing.
        /// </summary>
        private void ValidateInfo(XConfigDocumentsTypesBE currentDocumentTypeObject, XConfigBE xconfig)
        {
            //Corresponde à validação do limite da página 7 da Secção D, artigo 40
            //https://info.portaldasfinancas.gov.pt/pt/informacao_fiscal/codigos_tributarios/civa_rita/Documents/CIVA.pdf
            foreach (Widget w in vboxVal)
            {
                if (w is Entry entry && !string.IsNullOrEmpty(entry.Text))
                {
                    StringUtils.TryGetDecimal((w as Entry).Text, out decimal valueInLabel);
                    // GetOrCreateCustomer may write 0 into an empty key entry as a side effect.
                    var tempCustomer = GetOrCreateCustomer(w.Name);

                    if (SolroMex.ClientCountryCode == (int) CountryCode.Portugal)
                    {
                        var documentType = Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(currentDocumentTypeObject.LimitValue), 2) < Math.Round(valueInLabel, 2) &&
                                           currentDocumentTypeObject.ReplacementDocumentTypeId > 0
                            ? Function.GetDocumentTypeById(currentDocumentTypeObject.ReplacementDocumentTypeId)
                            : currentDocumentTypeObject;

                        ValidateDocumentLimitsAndCustomerCompliance(valueInLabel, documentType, tempCustomer);
                    }
                }
            }
        }

        /// <summary>
        /// Checks in order. The customer's VAT must be valid for the country, and the row must not
        /// exceed the converted document limit. Above FullInfoLimit the customer needs full fiscal
        /// data; otherwise, above NifLimit, an empty or 999999990 VAT is refused. All comparisons
        /// round both sides to two places and are strict, so a row equal to a limit passes.
        /// </summary>
        private void ValidateDocumentLimitsAndCustomerCompliance(decimal valueInLabel, XConfigDocumentsTypesBE currentDocument, Entity tempCustomer)
        {
            if (!FunctionValidation.ValidateVat(tempCustomer.Vat, Localization.GetCountryCode(SolroMex.ClientCountryCode)))
            {
                throw new Exception(Language.Translate(34167));
            }

            if (Math.Round(GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(currentDocument.LimitValue), 2) < Math.Round(valueInLabel, 2))
            {
                if (currentDocument.InvoiceType == "FS")
                {
                    throw new Exception("O valor da Fatura Simplificada é superior ao definido no Artigo 40 do CIVA como admissível para emissão deste documento, com este conjunto de artigos e valores.\nTerá que emitir uma Fatura.");
                }
                throw new Exception("O valor do documento ultrapassa o limite definido nas configurações de documentos.\nNão é possível concluir a operação.");
            }
            if (Math.Round(currentDocument.FullInfoLimit, 2) < Math.Round(valueInLabel, 2))
            {
                if (!EntityValidator.CustomerMeetsFullFiscalDataRequirements(tempCustomer))
                {
                    throw new Exception("O tipo de documento atual obriga a especificar todos os dados do cliente quando o valor for superior a " + currentDocument.FullInfoLimit.ToString("0.00") + " .");
                }
            }
            else if (Math.Round(currentDocument.NifLimit, 2) < Math.Round(valueInLabel, 2) && (tempCustomer.Vat == "999999990" || tempCustomer.Vat == ""))
            {
                throw new Exception("O tipo de documento atual obriga a especificar um NIF quando o valor for \nsuperior a " + currentDocument.NifLimit.ToString("0.00") + " .");
            }
        }

        /// <summary>
        /// Maps entryValN to entryKeyIdN and entryVatN. An empty key is set to 0 in the row. A
        /// loaded entity takes the row's VAT when one is typed; with no entity, a bare one holding
        /// only the row's VAT is returned.
        /// </summary>
        private Entity GetOrCreateCustomer(string entryName)
        {
            var entryKeyIdFound = GetEntry(vboxCli, entryName.Replace("Val", "KeyId"));
            var entryVatFound = GetEntry(vboxCliVat, entryName.Replace("Val", "Vat"));

            if (entryKeyIdFound != null)
            {
                if (string.IsNullOrEmpty(entryKeyIdFound.Text))
                {
                    entryKeyIdFound.Text = "0";
                }
                var tempCustomer = new EntityProvider().Get(entryKeyIdFound.Text);

                if (tempCustomer != null)
                {
                    if (!string.IsNullOrWhiteSpace(entryVatFound.Text))
                        tempCustomer.Vat = entryVatFound.Text;

                    return tempCustomer;
                }
            }
            return new Entity {Vat = entryVatFound?.Text};
        }

        /// <summary>
        /// Builds an unsaved POS document for one share, with tax-included prices, the table,
        /// warehouse and session date, and the share's entity as both account and customer. Each
        /// line becomes a detail with its Guid, parent, quantity, price and service tax. Totals,
        /// header discount, payments and payment mode are then set, and the payment lines get their
        /// accounts. A share with no lines throws.
        /// </summary>
        private SalesDocumentManager CreateSalesDocumentManager(DbUniversal context, XConfigBE xConfigBE, int currentDocumentType,
            int currentDocumentSerie, int tableId, int employeeId, PartialAccountData accountData)
        {
            var sdm = new SalesDocumentManager(context, EDocumentType.Standart);
            var sdmDetail = new SalesDocumentDetailManager(sdm, true, context)
            {
                ValidateSalesBelowCostPrice = false
            };

            sdm.UsePosMode = true;
            sdm.Init(currentDocumentType, currentDocumentSerie);
            sdm.CurrentDocument.HasTaxIncludedPrices = true;
            sdm.CurrentDocument.Table = tableId;
            sdm.DefaultWarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
            sdm.CurrentDocument.CreateDate = Function.GetSessionDateTime(xConfigBE);

            sdm.SetSalesmanId(employeeId);
            sdm.SetCloseUserId(employeeId);

            sdm.SetAccount(new Account() 
            { 
                KeyId = accountData.Entity.KeyId,
                Name = accountData.Entity.Name, 
            });
            sdm.SetEntity(accountData.Entity, true);

            decimal totalIVA = 0;
            var bodies = accountData.Details;
            
            if (bodies != null && bodies.Count > 0)
            {
                ItemBE item = null;
                foreach (var body in accountData.Details)
                {
                    // Set and MenuKeyboard lines, and items missing from the global item
                    // dictionary, are not added, and their service tax isn't counted either.
                    if (body.ItemType != (int) ItemType.Set &&
                        body.ItemType != (int) ItemType.MenuKeyboard &&
                        GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out item))
                    {
                        sdmDetail.Init(false, true);
                        List<ItemAttributeElement> attrs = (body.AttributesInfo is null) ? null : body.AttributesInfo.Attributes;
                        const ItemDetailAdditionFlags currentFlags = ItemDetailAdditionFlags.RecalculateTotalsOnItemAdded |
                                                                     ItemDetailAdditionFlags.AskUserToChooseCombo |
                                                                     ItemDetailAdditionFlags.RefreshGuiOnCalculateSuccess;

                        var response = sdmDetail.SetItem(item, attrs, currentFlags);
                        if (!response.Success)
                            throw new DocumentValidationException(response.GetErrorMessage());

                        // Guids are kept so the parent links set in ProcessEntriesForDivision
                        // still hold on the document.
                        sdmDetail.CurrentDetail.Guid = body.Guid;
                        sdmDetail.CurrentDetail.ParentGuid = body.ParentGuid;
                        if (item.ItemType == (int)ItemType.Combo && body.Components != null)
                        {
                            sdmDetail.CurrentDetail.Components = body.Components;
                        }
                        sdmDetail.SetQuantity(body.Quantity, true, true);
                        // Tax-included prices were switched on above, so the retail price is used.
                        if (sdm.CurrentDocument.HasTaxIncludedPrices)
                        {
                            sdmDetail.SetPrice(body.RetailPrice);
                        }
                        else
                        {
                            sdmDetail.SetPrice(body.NetPrice);
                        }

                        sdmDetail.CurrentDetail.SystemEntryDate = body.CreationDate;
                        sdmDetail.CurrentDetail.ServiceTaxValue = body.ServiceTaxValue;
                        sdmDetail.CurrentDetail.ServiceTaxUserId = body.ServiceTaxUserId;
                        sdmDetail.CurrentDetail.TaxPointDate = body.CreationDate;
                        sdmDetail.CurrentDetail.SortLevel = body.SortLevel;
                        sdmDetail.CurrentDetail.SortKey = body.SortKey;
                        sdmDetail.CurrentDetail.DiscountPercent = new DiscountPercentage {Percentage1 = StringUtils.StringToDecimal(body.Discount)};
                        sdmDetail.CurrentDetail.LastCostPrice = body.LastCostPrice;
                        sdmDetail.CurrentDetail.AverageCostPrice = body.AverageCostPrice;
                        sdmDetail.SetUserId(body.CreationUserId);
                        sdmDetail.SetCloseUserId(employeeId);
                        sdmDetail.Commit(false, true, false);
                        totalIVA += body.ServiceTaxValue;
                    }
                }
                // The added lines' total service tax and the share's rounding value are set before
                // Calculate.
                sdm.CurrentDocument.TotalServiceTax = totalIVA;
                sdm.CurrentDocument.RoundValue = accountData.RoundingValue;
            
                sdm.Calculate();

                sdm.SetHeaderDiscountAmount(accountData.Details.Sum(x => x.HeaderDiscountAmount));

                // The document is paid as its share was (an invoice's default is the account): its payment type first,
                // which makes a payment line, then the share's payment lines.
                if (accountData.PaymentDetails is { Count: > 0 })
                    sdm.SetPaymentType(accountData.PaymentDetails[0].PaymentType());
                if (accountData.PaymentDetails != null)
                    sdm.CurrentDocument.PaymentDetails = accountData.PaymentDetails;

                if (accountData.PaymentModeId > 0 && GlobalVars.GlobalListPaymentMode.Exists(x => x.Id == accountData.PaymentModeId))
                {
                    sdm.SetPaymentMode(GlobalVars.GlobalListPaymentMode.Find(x => x.Id == accountData.PaymentModeId));
                }

                // A simplified invoice (FS) whose net total reaches the converted limit switches
                // to its replacement type, and the creation date is kept across SetType.
                if (sdm.IsSale &&
                    (Math.Round(
                            GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(
                                sdm.CurrentDocument.TypeEntity.LimitValue), 2) <= sdm.CurrentDocument.TotalNetAmount) &&
                    (sdm.CurrentDocument.TypeEntity.InvoiceType == "FS") &&
                    (sdm.CurrentDocument.TypeEntity.ReplacementDocumentTypeId > 0))
                {
                    var tempDate = sdm.CurrentDocument.CreateDate;
                    sdm.SetType(sdm.CurrentDocument.TypeEntity.ReplacementDocumentTypeId);
                    sdm.CurrentDocument.CreateDate = tempDate;
                }

                ConfigurePaymentDetails((SalesDocument)sdm.CurrentDocument, context);

                return sdm;
            }
            else
            {
                throw new Exception(Language.Translate(2012));
            }
        }

        /// <summary>
        /// Authorises and opens cashier sessions for each document against the selected destination
        /// account. It returns the first failure, or success once all documents pass.
        /// </summary>
        private FunctionResponse AuthorizeAndInititateCashierAccountSessions(List<SalesDocumentManager> salesDocumentManagers, DbUniversal dbContext)
        {
            var cashierDocumentHelper = new CashierSalesDocumentHelper(dbContext)
            {
                CashierOpeningRequester = new CashierOpeningRequester(),
                BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester()
            };
            
            for (int i = 0; i < salesDocumentManagers.Count; i++)
            {
                var doc = (SalesDocument)salesDocumentManagers[i].CurrentDocument;
                if (i == 1)
                {
                    // Don't want it to ask for the password twice,
                    // so we'll just pass the DummyPasswordRequester (that always return true).
                    cashierDocumentHelper.BusinessAccountPasswordRequester = new DummyBusinessAccountPasswordRequester();
                }

                var result = cashierDocumentHelper.AuthorizeAndInitiateCashiersFrom(doc, GetSelectedCashierAccount(), SystemSettings.CurrentUser);
                if (!result.Success)
                    return result;
            }

            return new FunctionResponse(true);
        }

        /// <summary>
        /// Called only for MW payment types; false sends the share on to the other payment
        /// branches.
        /// </summary>
        private bool ValidateConditionsToExecuteMBWayPayment(XConfigDocumentsTypesBE currentDocumentType)
        {
            // MB WAY is asked for only where the document takes money in (cashier flow Entry).
            if (currentDocumentType.CashierFlow != (int) RalnoRa.Business.DocumentTypeCashierFlow.Entry) return false;

            return true;
        }

        /// <summary>
        /// Asks for a VAT only when the terminal option is on, the country isn't Brasil, and the
        /// customer is missing or has an empty or 999999990 VAT.
        /// </summary>
        private bool ShouldRequestVatForCustomer(Entity customer)
        {
            return IniFile.TerminalConfiguration.RequestVatOnAccount
                   && SolroMex.ClientCountryCode != (int) CountryCode.Brasil
                   && (customer == null || customer.Vat == "999999990" || string.IsNullOrWhiteSpace(customer.Vat));
        }

        /// <summary>
        /// A customer other than key 0 passes at once. Otherwise the chooser runs, and its entity
        /// replaces the caller's variable when the dialog returns -3. The result is true only for a
        /// customer other than key 0.
        /// </summary>
        private bool ValidateCustomerToAddSendToCheckingAccountPaymentyToList(ref Entity customer)
        {
            if (customer is { KeyId: not "0" }) return true;
             
            var customerUi = new CustomerChooserUI("", this, true, DialogFlags.Modal);
            if (customerUi.Run() == -3)
            {
                customer = customerUi.Entity;
            }

            return customer is { KeyId: not "0" };
        }

        #endregion Class DivAccountUI

        /// <summary>
        /// Carries the reloaded header, lines and payment sums from PreparePrintData to
        /// ExecutePrint; Change holds the negative sum of the change lines.
        /// </summary>
        private sealed class PrintData
        {
            public DocumentHeaderBE Header { get; set; }
            public List<DocumentBodyBE> Bodies { get; set; }
            public decimal Delivered { get; set; }
            public decimal Change { get; set; }
        }
    }
}
