/*
 * Maintains stored payment types in a dialog-style window: a grid lists the records from
 * PaymentTypeProvider, a row activation or Return in the id field loads one record into the edit
 * column, and Save or Delete write through the provider and then reset the form and refresh the
 * grid. The record being edited lives in _paymentType. The mechanism, currency, group, account and
 * fiscal combos map their row indexes back to values through lists and dictionaries, so those
 * collections and the combo rows must stay in the same order. Choosing a payment mechanism adds or
 * removes the bank and cashier account rows and the XD orders visibility row, and the fiscal rows
 * exist only when GlobalVars.GlobalIsBrazil is set, so every access to them sits behind that flag.
 * After a save or delete, closing the window reloads the global payment type list and the main
 * window's payment types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Data;
using RalnoRa.Entities.SyncServer;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class XConfigPaymentTypesUI : Gtk.Window
    {
        protected VBox vbox1;
        protected HBox hbox1;
        protected VBox vbox2;
        protected HBox hbox3;
        protected Label labelId;
        protected EntryXD txtId;
        protected EntryXD txtSortOrder;
        protected HBox hbox4;
        protected Label labelDescription;
        protected Entry txtDescription;
        protected HBox hbox5;
        protected CheckButton chkRequiresExchange;
        protected HBox hbox2;
        protected XDctrButtonWT keyboardButton;
        protected XDctrButtonWT buttonNew;
        protected Fixed fixed4;
        protected XDctrButtonWT buttonDelete;
        protected XDctrButtonWT buttonClose;
        protected XDctrButtonWT buttonSave;
        protected HBox hbox6;
        protected CheckButton chkSendToCheckingAccount;
        protected HBox hbox6a;
        protected HBox hboxBankAccount;
        protected HBox hboxBusinessAccount;
        protected CheckButton chkInactive;
        /// <summary>
        /// Key order must match the rows of cbPaymentMechanism: row i is the i-th key, which
        /// GetSelectedPaymentMechanism and GetPaymentMechanistIndex both rely on; mechanisms
        /// rejected by their attributes are not keys at all.
        /// </summary>
        private Dictionary<PaymentMechanism, string> _paymentMechanisms;
        protected ComboBoxXD cbPaymentMechanism;
        protected ComboBoxXD cbPgroup;
        protected ComboBoxXD cbBankAccount;
        protected ComboBoxXD cbBusinessAccount;
        protected VBox _visibilityVBox;
        protected CheckButton _visibleOnDeliveryCheckBox;
        protected HBox _visibleOnXDOrdersHBox;
        protected CheckButton _visibleOnXDOrdersCheckBox;
        protected ComboBoxXD cbCurrency;
        /// <summary>
        /// _cbBrPaymentType, _cbBrPaymentTypeProvider and txtBrPaymentTypeDescription are created
        /// only in the Brazil branch of MyBuild and stay null otherwise.
        /// </summary>
        protected ComboBoxXD _cbBrPaymentType;
        protected ComboBoxXD _cbBrPaymentTypeProvider;
        protected Entry txtBrPaymentTypeDescription;
        private Window parentWindow;
        private DataGridList<PaymentTypeBE> gridPaymentTypes;
        private List<PaymentTypeBE> _listPaymentTypes;
        private PaymentTypeProvider _paymentTypeProvider;
        /// <summary>
        /// Rows of cbBusinessAccount when the mechanism is MobileOnlinePayment: two placeholder
        /// rows first, Id 0 and Id -1, then the matching accounts.
        /// </summary>
        private List<BusinessAccount> _onlineBusinessAccounts;
        /// <summary>
        /// Rows of cbBankAccount, and of cbBusinessAccount for every mechanism other than
        /// MobileOnlinePayment; row 0 is the Id 0 placeholder.
        /// </summary>
        private List<BusinessAccount> _bankAccounts;
        /// <summary>
        /// Record currently loaded; SetBusinessAccountComboBoxActive reads its stored mechanism
        /// code and account ids to preselect the account rows.
        /// </summary>
        private PaymentTypeBE _paymentType;
        /// <summary>
        /// Set once a save or delete has gone through; OnDeleteEvent then refreshes the global data
        /// before the window closes.
        /// </summary>
        private bool reloadFlag;
        /// <summary>
        /// Keys are enum integer values with 0 prepended; row i of the matching Brazil combo is the
        /// i-th key.
        /// </summary>
        readonly Dictionary<int, string> _brazilFiscalCardBrands;
        readonly Dictionary<int, string> _brazilFiscalPaymentMethods;
        /// <summary>
        /// Last focused Entry, TextView or FormatedEntryWT recorded by ActivateKeyboard and read by
        /// OpenKeyboard.
        /// </summary>
        private object currentFocusedObject;

        public XConfigPaymentTypesUI(Window parent)
            : base(Gtk.WindowType.Toplevel)
        {
            parentWindow = parent;

            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            // A null result from GetAll becomes an empty list so the two Where filters below still
            // run. These lists and the fiscal maps are built before MyBuild because MyBuild fills
            // the bank account and Brazil combos from them.
            List<BusinessAccount> businessAccounts = new BusinessAccountProvider().GetAll() ?? new List<BusinessAccount>();

            // Placeholders come first so combo row 0 stands for Id 0 and row 1 for Id -1; Save
            // stores the Id of the selected row, so choosing a placeholder saves 0 or -1 as
            // CashierAccountId.
            _onlineBusinessAccounts = new List<BusinessAccount>() { new BusinessAccount() { Id = 0, Name = Language.Translate(10493) }, new BusinessAccount() { Id = -1, Name = Language.Translate(45084) } };
            _onlineBusinessAccounts.AddRange(businessAccounts.Where(b => b.IsOnlineCashier() || b?.Type == (int)BusinessAccount.BusinessType.CheckingAccount));

            _bankAccounts = new List<BusinessAccount>() { new BusinessAccount() { Id = 0, Name = Language.Translate(10493) } };
            // Only checking accounts follow the placeholder here; accounts that are online
            // cashiers without being checking accounts appear only in the online list.
            _bankAccounts.AddRange(businessAccounts.Where(b => b?.Type == (int)BusinessAccount.BusinessType.CheckingAccount));

            // Each map pairs an enum value with a "value - display name" label, e.g. a member with
            // value 3 becomes key 3 with a label starting "3 - ".
            _brazilFiscalCardBrands = GetEnumValueDisplayMap<FiscalCardBrand>();
            _brazilFiscalPaymentMethods = GetEnumValueDisplayMap<FiscalPaymentMethod>();

            MyBuild();

            DeleteEvent += OnDeleteEvent;
            reloadFlag = false;
            _listPaymentTypes = new List<PaymentTypeBE>();
            _paymentTypeProvider = new PaymentTypeProvider();
            // This list object is handed to the grid below; ReloadList later swaps in a freshly
            // read list through ModifyList.
            _listPaymentTypes = _paymentTypeProvider.GetAll();
            // A fresh form proposes the provider's next id and reuses it as the sort order.
            txtId.Text = _paymentTypeProvider.GetNextSugestedId().ToString();
            txtSortOrder.Text = txtId.Text;

            // Each column spec joins a translated header, a PaymentTypeBE member name and an
            // alignment with commas.
            string[] cols = {
                RalnoRa.Utils.Localization.Language.Translate(4251) + ",Id,right",
                RalnoRa.Utils.Localization.Language.Translate(310) + ",SortOrder,right",
                RalnoRa.Utils.Localization.Language.Translate(4252) + ",Description,left",
                RalnoRa.Utils.Localization.Language.Translate(4253) + ",RequiresExchangeHolder,center",
                RalnoRa.Utils.Localization.Language.Translate(613) + ",SendToCheckingAccountHolder,center",
                RalnoRa.Utils.Localization.Language.Translate(4251) + ",PaymentMechanism,center"
            };
            gridPaymentTypes = new DataGridList<PaymentTypeBE>(_listPaymentTypes, cols);
            gridPaymentTypes.RowActivated += OnRowActivated;
            gridPaymentTypes.SetColumnsResizable(true);
            gridPaymentTypes.SetSortableAndReordenable(true, true);
            gridPaymentTypes.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            // vbox2 was packed into hbox1 inside MyBuild first, so the grid, packed afterwards at
            // the start side, lands to the right of the field column and takes the extra space.
            this.hbox1.PackStart(gridPaymentTypes, true, true, 5);

            // Stays disabled until ActivateKeyboard sees a supported widget take focus.
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += OpenKeyboard;
            txtId.FocusInEvent += ActivateKeyboard;
            // Return in the id field looks that id up and loads it; see OnTxtIdKeyReleaseEvent.
            txtId.KeyReleaseEvent += OnTxtIdKeyReleaseEvent;
            txtDescription.FocusInEvent += ActivateKeyboard;

            ShowAll();
        }

        /// <summary>
        /// Builds every widget and fills _paymentMechanisms. It runs from the constructor after the
        /// account lists and fiscal maps exist, because the bank account and Brazil combos are
        /// filled from them.
        /// </summary>
        private void MyBuild()
        {
            Name = "XRest.XConfigPaymentTypesDG";
            Title = Language.Translate(4210);
            // The constructor set TypeHint to Dialog before calling this, so this Utility hint is
            // the one that stays.
            TypeHint = Gdk.WindowTypeHint.Utility;
            WindowPosition = WindowPosition.Mouse;
            BorderWidth = 3;
            Resizable = false;
            AllowGrow = false;
            Decorated = false;

            // Layout
            vbox1 = new Gtk.VBox();
            vbox1.Name = "vbox1";
            // Sizes go through ViewUtils.scale and scaleHeight so the fixed 825 by 700 layout
            // follows the display scaling.
            vbox1.BorderWidth = (uint)RalnoRa.Utils.ViewUtils.scale(10);
            vbox1.SetSizeRequest(RalnoRa.Utils.ViewUtils.scale(825), RalnoRa.Utils.ViewUtils.scaleHeight(700));

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";

            // vBox2
            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.labelId = new Gtk.Label();
            this.labelId.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            this.labelId.Name = "labelId";
            this.labelId.Xalign = 0F;
            this.labelId.LabelProp = RalnoRa.Utils.Localization.Language.Translate(4211);
            SkinUtilsUI.Font.SetLabelFont(labelId);
            SkinUtilsUI.Font.SetLabelFontColor(labelId);
            this.hbox3.PackStart(labelId, false, false, 5);
            this.txtId = new EntryXD();
            this.txtId.Format = EntryXD.FormatType.Integer;
            this.txtId.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            // Key release events must be enabled for OnTxtIdKeyReleaseEvent to receive the Return
            // key.
            this.txtId.Events = Gdk.EventMask.KeyReleaseMask;
            this.txtId.Name = "txtId";
            txtId.AcceptsNegativeSignal = false;
            this.hbox3.PackStart(txtId, false, false, 5);
            this.vbox2.PackStart(hbox3, false, false, 5);

            this.hbox4 = new Gtk.HBox();
            this.hbox4.Name = "hbox4";
            this.labelDescription = new Gtk.Label();
            labelDescription.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Xalign = 0F;
            this.labelDescription.LabelProp = RalnoRa.Utils.Localization.Language.Translate(4212);
            SkinUtilsUI.Font.SetLabelFont(labelDescription);
            SkinUtilsUI.Font.SetLabelFontColor(labelDescription);
            this.hbox4.PackStart(labelDescription, false, false, 5);
            this.txtDescription = new Gtk.Entry();
            this.txtDescription.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            this.txtDescription.CanFocus = true;
            this.txtDescription.Name = "txtDescription";
			txtDescription.IsEditable = true;
			txtDescription.InvisibleChar = '●';
			this.hbox4.PackStart(txtDescription, false, false, 5);
            this.vbox2.PackStart(hbox4, false, false, 5);

            Gtk.HBox hBoxPgroup = new Gtk.HBox();
            Gtk.Label lblPgroup = new Gtk.Label(Language.Translate(14189));
            SkinUtilsUI.Font.SetLabelFont(lblPgroup);
            lblPgroup.Xalign = 0F;
            lblPgroup.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            // Three fixed choices; the selected index itself is stored as PaymentTypeBE.Group and
            // set back as Active when loading, so the order of these entries is the stored value.
            string[] cbPgroupValues = new string[] { Language.Translate(14190), Language.Translate(14191), Language.Translate(14192) };
            cbPgroup = new ComboBoxXD(cbPgroupValues);
            cbPgroup.HasEntry = false;
            cbPgroup.Active = 0;
            cbPgroup.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);

            hBoxPgroup.PackStart(lblPgroup, false, false, 5);
            hBoxPgroup.PackStart(cbPgroup, false, false, 5);
            vbox2.PackStart(hBoxPgroup, false, false, 5);

            Gtk.HBox hBoxPaymentMechanism = new Gtk.HBox();
            Gtk.Label lblPaymentMechanism = new Gtk.Label(Language.Translate(10306));
            SkinUtilsUI.Font.SetLabelFont(lblPaymentMechanism);
            lblPaymentMechanism.Xalign = 0F;
            lblPaymentMechanism.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            // The combo rows are the dictionary values in key order, which ties row i to the i-th
            // key.
            _paymentMechanisms = GetPaymentMechanisms();
            var paymentMechanismsValues = _paymentMechanisms.Values.ToArray();
            cbPaymentMechanism = new ComboBoxXD(paymentMechanismsValues);
            cbPaymentMechanism.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);

            hBoxPaymentMechanism.PackStart(lblPaymentMechanism, false, false, 5);
            hBoxPaymentMechanism.PackStart(cbPaymentMechanism, false, false, 5);
            vbox2.PackStart(hBoxPaymentMechanism, false, false, 5);

            Gtk.HBox hBoxCurrency = new Gtk.HBox();
            Gtk.Label lblCurrency = new Gtk.Label(Language.Translate(14013));
            SkinUtilsUI.Font.SetLabelFont(lblCurrency);
            lblCurrency.Xalign = 0F;
            lblCurrency.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            // With no currency list the combo holds one null entry at row 0; Active stays 0, so
            // Save's currency check passes and CurrencyId falls back to 1.
            string[] cbCurrencyValues = new string[1];
            if (GlobalVars.GlobalCurrencyList != null)
            {
                // Row i is GlobalCurrencyList[i]: Save indexes the list with Active, and loading
                // uses IndexOf, which yields -1 and an empty selection when the record's currency
                // is not in the list.
                cbCurrencyValues = GlobalVars.GlobalCurrencyList.Select(x => x.Description).ToArray();
            }
            cbCurrency = new ComboBoxXD(cbCurrencyValues);
            cbCurrency.HasEntry = false;
            cbCurrency.Active = 0;
            cbCurrency.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);

            hBoxCurrency.PackStart(lblCurrency, false, false, 5);
            hBoxCurrency.PackStart(cbCurrency, false, false, 5);
            vbox2.PackStart(hBoxCurrency, false, false, 5);

            Gtk.HBox hBoxSortOrder = new Gtk.HBox();
            Gtk.Label lblSortOrder = new Gtk.Label(Language.Translate(310)); ;
            lblSortOrder.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            SkinUtilsUI.Font.SetLabelFont(lblSortOrder);
            lblSortOrder.Xalign = 0F;
            txtSortOrder = new EntryXD();
            txtSortOrder.HasFrame = true;
            txtSortOrder.Format = EntryXD.FormatType.Integer;
            txtSortOrder.AcceptsNegativeSignal = false;
            txtSortOrder.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);

            hBoxSortOrder.PackStart(lblSortOrder, false, false, 5);
            hBoxSortOrder.PackStart(txtSortOrder, false, false, 5);
            vbox2.PackStart(hBoxSortOrder, false, false, 5);

            // Only for Brazil; the three fiscal widgets are created in this branch alone.
            if (GlobalVars.GlobalIsBrazil)
            {
                Gtk.HBox hBoxBrPaymentType = new Gtk.HBox();
                Gtk.Label lblBrPaymentType = new Gtk.Label("Tipo de pagamento (fiscal)");
                lblBrPaymentType.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
                SkinUtilsUI.Font.SetLabelFont(lblBrPaymentType);
                lblBrPaymentType.Xalign = 0F;
                _cbBrPaymentType = new ComboBoxXD(_brazilFiscalPaymentMethods.Values.ToArray());
                _cbBrPaymentType.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
                _cbBrPaymentType.HasEntry = false;
                // Shows the description entry only when the selected fiscal key is 99. With no
                // selection Active is -1, ElementAtOrDefault returns a default pair whose key is
                // 0, and the entry is hidden. The handler reads txtBrPaymentTypeDescription,
                // created below; it only runs on a selection change after construction.
                _cbBrPaymentType.Changed += (sender, e) =>
                {

                    if (_brazilFiscalPaymentMethods.ElementAtOrDefault(_cbBrPaymentType.Active).Key == 99)
                        txtBrPaymentTypeDescription.Show();
                    else
                        txtBrPaymentTypeDescription.Hide();
                };

                hBoxBrPaymentType.PackStart(lblBrPaymentType, false, false, 5);
                hBoxBrPaymentType.PackStart(_cbBrPaymentType, false, false, 5);
                vbox2.PackStart(hBoxBrPaymentType, false, false, 5);

                Gtk.HBox hBoxBrPaymentTypeProvider = new Gtk.HBox();
                Gtk.Label lblBrPaymentTypeprovider = new Gtk.Label("Operadora de CC/CD (fiscal)");
                lblBrPaymentTypeprovider.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
                SkinUtilsUI.Font.SetLabelFont(lblBrPaymentTypeprovider);
                lblBrPaymentTypeprovider.Xalign = 0F;
                _cbBrPaymentTypeProvider = new ComboBoxXD(_brazilFiscalCardBrands.Values.ToArray());
                _cbBrPaymentTypeProvider.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
                _cbBrPaymentTypeProvider.HasEntry = false;

                hBoxBrPaymentTypeProvider.PackStart(lblBrPaymentTypeprovider, false, false, 5);
                hBoxBrPaymentTypeProvider.PackStart(_cbBrPaymentTypeProvider, false, false, 5);
                vbox2.PackStart(hBoxBrPaymentTypeProvider, false, false, 5);

                Gtk.HBox hBoxBrPaymentTypeDescription = new Gtk.HBox();
                Gtk.Label lblBrPaymentTypeDescription = new Gtk.Label("Descrição (obrigatório)");
                lblBrPaymentTypeDescription.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
                lblBrPaymentTypeDescription.Name = "labelBrPaymentTypeDescription";
                lblBrPaymentTypeDescription.Xalign = 0F;
                SkinUtilsUI.Font.SetLabelFont(lblBrPaymentTypeDescription);
                SkinUtilsUI.Font.SetLabelFontColor(lblBrPaymentTypeDescription);
                txtBrPaymentTypeDescription = new Gtk.Entry();
                txtBrPaymentTypeDescription.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
                txtBrPaymentTypeDescription.CanFocus = true;
                txtBrPaymentTypeDescription.Name = "txtBrPaymentTypeDescription";
                txtBrPaymentTypeDescription.IsEditable = true;

                hBoxBrPaymentTypeDescription.PackStart(lblBrPaymentTypeDescription, false, false, 5);
                hBoxBrPaymentTypeDescription.PackStart(txtBrPaymentTypeDescription, false, false, 5);
                vbox2.PackStart(hBoxBrPaymentTypeDescription, false, false, 5);
            }

            // Adds the delivery and XD orders rows to vbox2 at this point, which fixes the child
            // indexes RebuildPaymentTypeOptionsVBox relies on.
            BuildVisibilityCheckBoxes();

            this.hbox5 = new Gtk.HBox();
            this.hbox5.Name = "hbox5";
            this.chkRequiresExchange = new Gtk.CheckButton();
            this.chkRequiresExchange.CanFocus = true;
            this.chkRequiresExchange.Name = "chkRequiresExchange";
            this.chkRequiresExchange.Label = RalnoRa.Utils.Localization.Language.Translate(4213);
            this.chkRequiresExchange.DrawIndicator = true;
            this.chkRequiresExchange.UseUnderline = true;
            // Setting Label on a CheckButton gives it a child Label, which is why Children[0] can
            // be cast here to apply the font.
            SkinUtilsUI.Font.SetLabelFont((Gtk.Label)this.chkRequiresExchange.Children[0]);
            this.hbox5.PackStart(chkRequiresExchange, false, false, 5);
            this.vbox2.PackStart(hbox5, false, false, 5);

            this.hbox6 = new Gtk.HBox();
            this.hbox6.Name = "hbox5";
            this.chkSendToCheckingAccount = new Gtk.CheckButton();
            this.chkSendToCheckingAccount.CanFocus = true;
            this.chkSendToCheckingAccount.Name = "chkCheckingAccount";
            this.chkSendToCheckingAccount.Label = Language.Translate(14386);
            this.chkSendToCheckingAccount.DrawIndicator = true;
            this.chkSendToCheckingAccount.UseUnderline = true;
            SkinUtilsUI.Font.SetLabelFont((Gtk.Label)this.chkSendToCheckingAccount.Children[0]);
            this.hbox6.PackStart(chkSendToCheckingAccount, false, false, 5);
            this.vbox2.PackStart(hbox6, false, false, 5);


            this.hbox6a = new HBox();
            this.hbox6a.Name = "hbox6a";
            chkInactive = new Gtk.CheckButton();
            chkInactive.CanFocus = true;
            chkInactive.Name = "chkInactive";
            chkInactive.Label = Language.Translate(30975);
            chkInactive.DrawIndicator = true;
            chkInactive.UseUnderline = true;
            SkinUtilsUI.Font.SetLabelFont((Gtk.Label)this.chkInactive.Children[0]);
            this.hbox6a.PackStart(chkInactive, false, false, 5);
            this.vbox2.PackStart(hbox6a, false, false, 5);


            this.hbox1.PackStart(vbox2, false, false, 5);
            vbox1.PackStart(hbox1, true, true, 5);

            // BankAccount
            hboxBankAccount = new HBox();
            // The row is built here but not packed; RebuildPaymentTypeOptionsVBox inserts it into
            // vbox2 when the mechanism needs accounts. Colons are stripped from the translated
            // label text.
            Gtk.Label lblBankAccount = new Gtk.Label(Language.Translate(37375).Replace(":", string.Empty));
            SkinUtilsUI.Font.SetLabelFont(lblBankAccount);
            lblBankAccount.Xalign = 0F;
            lblBankAccount.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            // Row i is _bankAccounts[i], starting with the Id 0 placeholder.
            var bankAccountsValues = _bankAccounts.Select(x => x.Name).ToArray();
            cbBankAccount = new ComboBoxXD(bankAccountsValues);
            cbBankAccount.HasEntry = false;
            cbBankAccount.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);

            hboxBankAccount.PackStart(lblBankAccount, false, false, 5);
            hboxBankAccount.PackStart(cbBankAccount, false, false, 5);

            // BusinessAccount
            hboxBusinessAccount = new HBox();
            Gtk.Label lblBusinessAccount = new Gtk.Label(Language.Translate(37376).Replace(":", string.Empty));
            SkinUtilsUI.Font.SetLabelFont(lblBusinessAccount);
            lblBusinessAccount.Xalign = 0F;
            lblBusinessAccount.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);
            // Created empty; ReloadCbBusinessAccountContent fills it with the list that matches
            // the selected mechanism.
            cbBusinessAccount = new ComboBoxXD();
            cbBusinessAccount.HasEntry = false;
            cbBusinessAccount.WidthRequest = RalnoRa.Utils.ViewUtils.scale(150);

            hboxBusinessAccount.PackStart(lblBusinessAccount, false, false, 5);
            hboxBusinessAccount.PackStart(cbBusinessAccount, false, false, 5);

            // Botoes
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            this.keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            this.keyboardButton.CanFocus = true;
            this.keyboardButton.Name = "keyboardButton";
            this.hbox2.Add(this.keyboardButton);
            // Positions 0 to 5 fix the button order: keyboard, new, spacer, delete, close, save.
            Gtk.Box.BoxChild keyboardButtonChild = ((Gtk.Box.BoxChild)(this.hbox2[this.keyboardButton]));
            keyboardButtonChild.Position = 0;
            keyboardButtonChild.Expand = false;
            keyboardButtonChild.Fill = false;
            this.buttonNew = new XDctrButtonWT(RalnoRa.Utils.ButtonType.New);
            this.buttonNew.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);
            this.buttonNew.CanFocus = true;
            this.buttonNew.Name = "buttonNew";
            this.hbox2.Add(this.buttonNew);
            Gtk.Box.BoxChild buttonNewChild = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonNew]));
            buttonNewChild.Position = 1;
            buttonNewChild.Expand = false;
            buttonNewChild.Fill = false;

            // The spacer keeps Box.Add's default expand, so it takes the spare width and pushes
            // delete, close and save toward the far end.
            this.fixed4 = new Gtk.Fixed();
            this.fixed4.Name = "fixed4";
            this.fixed4.HasWindow = false;
            this.hbox2.Add(this.fixed4);
            Gtk.Box.BoxChild fixed4Child = ((Gtk.Box.BoxChild)(this.hbox2[this.fixed4]));
            fixed4Child.Position = 2;

            this.buttonDelete = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Delete);
            this.buttonDelete.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);
            // Delete starts disabled; loading an existing record enables it and CleanUp disables
            // it again.
            this.buttonDelete.Sensitive = false;
            this.buttonDelete.CanFocus = true;
            this.buttonDelete.Name = "buttonDelete";
            this.hbox2.Add(this.buttonDelete);
            Gtk.Box.BoxChild buttonDeleteChild = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonDelete]));
            buttonDeleteChild.Position = 3;
            buttonDeleteChild.Expand = false;
            buttonDeleteChild.Fill = false;

            this.buttonClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
            this.buttonClose.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);
            this.buttonClose.CanFocus = true;
            this.buttonClose.Name = "buttonClose";
            this.hbox2.Add(this.buttonClose);
            Gtk.Box.BoxChild buttonCloseChild = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonClose]));
            buttonCloseChild.Position = 4;
            buttonCloseChild.Expand = false;
            buttonCloseChild.Fill = false;

            this.buttonSave = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
            this.buttonSave.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(40);
            this.buttonSave.CanFocus = true;
            this.buttonSave.Name = "buttonSave";
            this.hbox2.Add(this.buttonSave);
            Gtk.Box.BoxChild buttonSaveChild = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonSave]));
            buttonSaveChild.Position = 5;
            buttonSaveChild.Expand = false;
            buttonSaveChild.Fill = false;
            // PackEnd keeps the button row at the bottom of vbox1.
            vbox1.PackEnd(hbox2, false, false, 5);

            this.WidthRequest = RalnoRa.Utils.ViewUtils.scale(825);
            this.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(700);

            // fixed1 paints the skin background at the scaled window size and holds the whole
            // layout at its origin.
            Fixed fixed1 = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, RalnoRa.Utils.ViewUtils.scale(825), RalnoRa.Utils.ViewUtils.scaleHeight(700));
            fixed1.Put(vbox1, 0, 0);
            this.Add(fixed1);

            buttonNew.Clicked += OnButtonNewClicked;
            buttonDelete.Clicked += OnButtonDeleteClicked;
            buttonClose.Clicked += OnButtonCloseClicked;
            buttonSave.Clicked += OnButtonSaveClicked;
            // Any change of mechanism row updates the account rows and the XD orders row.
            cbPaymentMechanism.Changed += OnPaymentMechanismChanged;
        }

        /// <summary>
        /// Builds the visibility rows inside their own _visibilityVBox so
        /// ControlVisibleOnXDOrdersAppearance can remove and re-add the XD orders row without
        /// shifting vbox2's other children.
        /// </summary>
        private void BuildVisibilityCheckBoxes()
        {
            _visibilityVBox = new VBox();
            HBox visibleOnDeliveryHBox = new HBox { Name = "visibleOnDeliveryHBox" };
            _visibleOnDeliveryCheckBox = new CheckButton
            {
                CanFocus = true,
                Name = "_visibleOnDeliveryCheckBox",
                Label = Language.Translate(20163),
                DrawIndicator = true,
                UseUnderline = true,
            };

            SkinUtilsUI.Font.SetLabelFont((Label)this._visibleOnDeliveryCheckBox.Children[0]);
            visibleOnDeliveryHBox.PackStart(_visibleOnDeliveryCheckBox, false, false, 5);
            _visibilityVBox.PackStart(visibleOnDeliveryHBox, false, false, 5);

            // Kept in a field because it is removed from and packed back into _visibilityVBox as
            // the mechanism changes.
            _visibleOnXDOrdersHBox = new HBox { Name = "_visibleOnXDOrdersHBox" };
            _visibleOnXDOrdersCheckBox = new CheckButton
            {
                CanFocus = true,
                Name = "_visibleOnXDOrdersCheckBox",
                Label = Language.Translate(47305),
                DrawIndicator = true,
                UseUnderline = true,
            };

            SkinUtilsUI.Font.SetLabelFont((Label)this._visibleOnXDOrdersCheckBox.Children[0]);
            _visibleOnXDOrdersHBox.PackStart(_visibleOnXDOrdersCheckBox, false, false, 5);
            _visibilityVBox.PackStart(_visibleOnXDOrdersHBox, false, false, 5);

            vbox2.PackStart(_visibilityVBox, false, false, 0);
        }

        /// <summary>
        /// Packs the bank and cashier account rows at the end of vbox2, then moves them to indexes
        /// 8 and 9. Without Brazil rows vbox2 holds id 0, description 1, group 2, mechanism 3,
        /// currency 4, sort order 5, visibility 6, requires exchange 7, send to checking account 8
        /// and inactive 9, so the account rows land between requires exchange and send to checking
        /// account. With the three Brazil rows at 6 to 8 they land after the card brand row and
        /// before the fiscal description row.
        /// </summary>
        private void RebuildPaymentTypeOptionsVBox()
        {
            vbox2.PackStart(hboxBankAccount, false, false, 5);
            vbox2.PackStart(hboxBusinessAccount, false, false, 5);

            // ReorderChild counts from 0 over vbox2's children in packing order.
            var hboxBankAccountIndex = 8;
            var hboxBusinessAccountIndex = 9;

            vbox2.ReorderChild(hboxBankAccount, hboxBankAccountIndex);
            vbox2.ReorderChild(hboxBusinessAccount, hboxBusinessAccountIndex);

            hboxBankAccount.ShowAll();
            hboxBusinessAccount.ShowAll();
        }

        /// <summary>
        /// Turns an enum into a value-to-label map: the values, cast to int, are zipped pairwise
        /// with the display names, each label reads "value - name", and a key 0 entry is put in
        /// front, so combo row 0 is that entry and the enum members follow in the order
        /// GetEnumValuesList yields them. Zip stops at the shorter of the two sequences.
        /// </summary>
        Dictionary<int, string> GetEnumValueDisplayMap<TEnum>() where TEnum : Enum
        {
            Type enumType = typeof(TEnum);
            return enumType.GetEnumValuesList<TEnum>().Cast<int>()
                .Zip(enumType.GetEnumDisplayNames(), (k, v) => (k, $"{k} - {v}"))
                .Prepend((0, "0 - Nenhum")).ToDictionary(k => k.Item1, v => v.Item2);
        }

        /// <summary>
        /// Lists the payment mechanisms offered in the combo. Enum.GetValues yields the members
        /// sorted by value; each takes its label text from EnumDisplayNameAttribute or, lacking
        /// one, the member name, and a failing LicenseCountryVisibilityAttribute or
        /// ModuleActiveAttribute drops it from the dictionary.
        /// </summary>
        Dictionary<PaymentMechanism, string> GetPaymentMechanisms()
        {
            var dict = new Dictionary<PaymentMechanism, string>();

            var enumType = typeof(PaymentMechanism);

            foreach (PaymentMechanism paymentMechanism in Enum.GetValues(enumType))
            {
                var memberName = Enum.GetName(enumType, paymentMechanism);
                var enumMember = typeof(PaymentMechanism).GetMember(memberName).FirstOrDefault();

                // A mechanism stays in unless one of its attributes rejects it; several failing
                // attributes have the same effect as one.
                var paymentMechanismVisible = true;
                var displayNameCode = memberName;
                if (enumMember != null)
                {
                    var customAttributes = enumMember.GetCustomAttributes(false).Cast<Attribute>();
                    foreach (var att in customAttributes)
                    {
                        if (att is EnumDisplayNameAttribute displayNameAttribute)
                        {
                            displayNameCode = displayNameAttribute.DisplayName;
                        }

                        else if (att is LicenseCountryVisibilityAttribute visibilityAttribute)
                        {
                            if (!visibilityAttribute.IsValid())
                                paymentMechanismVisible = false;
                        }

                        else if (att is ModuleActiveAttribute moduleActiveAttribute)
                        {
                            if (!moduleActiveAttribute.IsValid)
                                paymentMechanismVisible = false;
                        }
                    }
                }

                if (!paymentMechanismVisible)
                    continue;

                // The label starts with the enum name. Save stores the enum name as the code, and
                // GetPaymentMechanistIndex compares against ToString().
                dict.Add(paymentMechanism, $"{paymentMechanism} - {displayNameCode}");
            }

            return dict;
        }

        /// <summary>
        /// Loads the activated grid row into the form. A null selection, or any exception while
        /// filling the fields such as one from a null Description, resets to a blank PaymentTypeBE
        /// and cleared fields.
        /// </summary>
        private void OnRowActivated(object o, RowActivatedArgs args)
        {
            try
            {
                _paymentType = gridPaymentTypes.GetSelectedDocument();
                if (_paymentType == null)
                {
                    _paymentType = new PaymentTypeBE();
                    CleanUp();
                }
                else
                {
					txtId.Text = _paymentType.Id.ToString();
					txtDescription.Text = _paymentType.Description.ToString();
                    chkRequiresExchange.Active = _paymentType.RequiresExchange;
                    // GetPaymentMechanistIndex returns 0 for an unknown code, so such records show
                    // the first mechanism. Setting Active raises Changed only when the row
                    // actually changes, which is why the account and XD orders refreshes are also
                    // called explicitly below.
                    cbPaymentMechanism.Active = GetPaymentMechanistIndex(_paymentType.PaymentMechanism);
                    // Group is used directly as the row index of cbPgroup.
                    cbPgroup.Active = _paymentType.Group;
                    chkSendToCheckingAccount.Active = _paymentType.SendToCheckingAccount;
                    chkInactive.Active = _paymentType.Inactive;
                    _visibleOnDeliveryCheckBox.Active = _paymentType.VisibleDelivery;
                    _visibleOnXDOrdersCheckBox.Active = _paymentType.VisibleOnXDOrders;
                    // IndexOf gives -1 when the record's currency is missing from the list,
                    // leaving no selection; Save then refuses until a currency is picked.
                    cbCurrency.Active = GlobalVars.GlobalCurrencyList != null ? GlobalVars.GlobalCurrencyList.IndexOf(_paymentType.Currency()) : 0;
                    // _paymentType already holds the loaded record here, so
                    // SetBusinessAccountComboBoxActive preselects its stored accounts.
                    ControlBusinessAccountAppearance();
                    ControlVisibleOnXDOrdersAppearance();

                    if (GlobalVars.GlobalIsBrazil)
                    {
                        // FindIndex turns the stored fiscal ids back into combo rows; an id absent
                        // from the map gives -1, and Save then asks for both fiscal selections.
                        _cbBrPaymentType.Active = _brazilFiscalPaymentMethods.Keys.ToList().FindIndex(x => x == _paymentType.BrPaymentTypeId);
                        _cbBrPaymentTypeProvider.Active = _brazilFiscalCardBrands.Keys.ToList().FindIndex(x => x == _paymentType.BrPaymentTypeProviderId);
                        txtBrPaymentTypeDescription.Text = _paymentType.BrPaymentTypeDescription;
                    }

                    txtSortOrder.Text = _paymentType.SortOrder.ToString();
                    // Delete is enabled only once an existing record is on screen.
                    buttonDelete.Sensitive = true;
                }
            }
            catch (Exception)
            {
                _paymentType = new PaymentTypeBE();
                CleanUp();
            }

        }

        /// <summary>
        /// Handles both the window close and the close button. When something was saved or deleted
        /// it reloads the global payment type list and the main window's payment types before
        /// destroying the window; args is not read, so the null passed by OnButtonCloseClicked is
        /// harmless.
        /// </summary>
        private void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            if (reloadFlag)
            {
                GlobalVars.LoadListPaymentTypes();
                MainWindow.LoadPaymentType();
            }

            Destroy();
        }

        /// <summary>
        /// Resets the edit fields to a blank record's defaults: unchecked flags, both visibility
        /// boxes checked and row 0 in the mechanism, group, currency and Brazil combos. txtId and
        /// txtSortOrder are left to the caller, which sets them to the next suggested id or a
        /// loaded record, and _paymentType is not touched.
        /// </summary>
        public void CleanUp()
        {
			txtDescription.Text = "";
            buttonDelete.Sensitive = false;
            chkRequiresExchange.Active = false;
            chkSendToCheckingAccount.Active = false;
            chkInactive.Active = false;
            _visibleOnDeliveryCheckBox.Active = true;
            _visibleOnXDOrdersCheckBox.Active = true;
            // If the mechanism row changes, Changed fires and the account and XD orders rows
            // follow the first mechanism.
            cbPaymentMechanism.Active = 0;
            cbPgroup.Active = 0;
            cbCurrency.Active = 0;

            if (GlobalVars.GlobalIsBrazil)
            {
                _cbBrPaymentType.Active = 0;
                _cbBrPaymentTypeProvider.Active = 0;
            }
        }

        /// <summary>
        /// Reads all records again from the provider and hands the new list to the grid.
        /// </summary>
        public void ReloadList()
        {
            _listPaymentTypes = new List<PaymentTypeBE>();
            _listPaymentTypes = _paymentTypeProvider.GetAll();
            gridPaymentTypes.ModifyList(_listPaymentTypes);
        }

        /// <summary>
        /// Validates the form, decides between insert and update by looking the id up in the
        /// provider, then writes a new PaymentTypeBE built from the form's controls. Checks run in
        /// this order and stop at the first failure: id, description, currency, Brazil fiscal
        /// selections.
        /// </summary>
        protected void OnButtonSaveClicked(XDctrButtonWT sender)
        {
            var isNewPaymentType = false;
            int id = 0;

            try
            {
                // Convert.ToInt32 throws on empty, non-numeric or out-of-range text; that case and
                // any id of 0 or below show the same message.
                id = Convert.ToInt32(txtId.Text);
                if (id <= 0)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4214));
                    return;
                }
            }
            catch (Exception)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4214));
                return;
            }

            // Whitespace-only descriptions are rejected too, and the stored description is
            // trimmed.
            if (txtDescription.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4215));
                return;
            }

            // -1 means no currency row, for example after loading a record whose currency is not
            // in the list.
            if (cbCurrency.Active < 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14000));
                return;
            }

            if (GlobalVars.GlobalIsBrazil)
            {
                if (_cbBrPaymentType.Active < 0 || _cbBrPaymentTypeProvider.Active < 0)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, "É obrigátorio selecionar um Tipo de pagamento (fiscal) e uma Operadora de CC/CD (fiscal)");
                    return;
                }
            }

            // Only decides insert or update: a missing record or one with Id 0 counts as new.
            // Example: id 12 unknown to the provider leads to Save(..., true).
            _paymentType = _paymentTypeProvider.Get(id);

            if (_paymentType == null)
            {
                isNewPaymentType = true;
            }
            else if (_paymentType.Id == 0)
            {
                isNewPaymentType = true;
            }
            else
            {
                isNewPaymentType = false;
            }

            // A fresh object is filled from the controls, so members this form does not set keep
            // PaymentTypeBE's defaults.
            _paymentType = new PaymentTypeBE();
            _paymentType.Id = id;
            _paymentType.Description = txtDescription.Text.Trim();
            _paymentType.RequiresExchange = chkRequiresExchange.Active;
            _paymentType.SendToCheckingAccount = chkSendToCheckingAccount.Active;
            _paymentType.Inactive = chkInactive.Active;
            _paymentType.VisibleDelivery = _visibleOnDeliveryCheckBox.Active;
            _paymentType.VisibleOnXDOrders = _visibleOnXDOrdersCheckBox.Active;
            _paymentType.Group = cbPgroup.Active;
            // Active picks the matching GlobalCurrencyList entry; without a list the id falls back
            // to 1.
            _paymentType.CurrencyId = GlobalVars.GlobalCurrencyList != null ? GlobalVars.GlobalCurrencyList[cbCurrency.Active].Id : 1;
            _paymentType.SortOrder = txtSortOrder.GetInteger();

            if (GlobalVars.GlobalIsBrazil)
            {
                // The combo row maps back through key order, e.g. row 0 stores key 0, the
                // prepended entry.
                _paymentType.BrPaymentTypeId = _brazilFiscalPaymentMethods.Keys.ElementAtOrDefault(_cbBrPaymentType.Active);
                _paymentType.BrPaymentTypeProviderId = _brazilFiscalCardBrands.Keys.ElementAtOrDefault(_cbBrPaymentTypeProvider.Active);
                _paymentType.BrPaymentTypeDescription = txtBrPaymentTypeDescription.Text;
            }

            // The stored code is the enum name of the selected mechanism, for example "CC - ..."
            // gives "CC". Labels shorter than two characters store an empty code.
            if (!string.IsNullOrEmpty(cbPaymentMechanism.ActiveText) && cbPaymentMechanism.ActiveText.Length > 1)
            {
                _paymentType.PaymentMechanism = GetSelectedPaymentMechanism().ToString();
            }
            else
            {
                _paymentType.PaymentMechanism = "";
            }

            // When the account rows were hidden Active is -1, ElementAtOrDefault returns null and
            // 0 is saved; row 0 also saves 0 through its placeholder.
            _paymentType.BusinessAccountId = _bankAccounts.ElementAtOrDefault(cbBankAccount.Active)?.Id ?? 0;
            // Uses the same list that filled cbBusinessAccount for this mechanism, so the row
            // index points at the right account; for MobileOnlinePayment row 1 stores -1.
            _paymentType.CashierAccountId = GetBusinessAccountsByPaymentMechanism(GetSelectedPaymentMechanism()).ElementAtOrDefault(cbBusinessAccount.Active)?.Id ?? 0;

            _paymentTypeProvider.Save(_paymentType, isNewPaymentType);
            // Marks that closing must refresh the global lists, then clears the form, refreshes
            // the grid and proposes the next id.
            reloadFlag = true;
            CleanUp();
            ReloadList();
            txtId.Text = Convert.ToString(_paymentTypeProvider.GetNextSugestedId());
            txtSortOrder.Text = txtId.Text;

            if (txtId.CanFocus)
            {
                txtId.GrabFocus();
            }
        }

        /// <summary>
        /// Starts a blank entry: clears the fields, proposes the next suggested id as id and sort
        /// order, and focuses the description. _paymentType keeps whatever record was loaded last.
        /// </summary>
        protected void OnButtonNewClicked(XDctrButtonWT sender)
        {
            CleanUp();
            txtId.Text = Convert.ToString(_paymentTypeProvider.GetNextSugestedId());
            txtSortOrder.Text = txtId.Text;

            if (txtDescription.CanFocus)
            {
                txtDescription.GrabFocus();
            }
        }

        /// <summary>
        /// Deletes the record whose id is in txtId after fetching it again from the provider. A
        /// record with associated documents is refused with a message, an unknown id deletes
        /// nothing and shows nothing, and bad id text or provider errors are logged and reported.
        /// </summary>
        protected void OnButtonDeleteClicked(XDctrButtonWT sender)
        {
            try
            {
                _paymentType = new PaymentTypeBE();
                _paymentType.Id = Convert.ToInt32(txtId.Text);
                _paymentType = _paymentTypeProvider.Get(_paymentType.Id);

                if (_paymentType != null)
                {
                    if (_paymentTypeProvider.HasDocumentsAssociated(_paymentType.Id))
                    {
                        // The return still runs the finally block, so the form is cleared and the
                        // grid reloaded in this case too.
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(32627));
                        return;
                    }

                    _paymentTypeProvider.Delete(_paymentType);
                    reloadFlag = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(4216));
            }
            finally
            {
                // Runs on every path, whether deleted, refused or failed: clears the form, reloads
                // the grid and proposes the next id.
                CleanUp();
                ReloadList();
                txtId.Text = Convert.ToString(_paymentTypeProvider.GetNextSugestedId());
                txtSortOrder.Text = txtId.Text;

                if (txtId.CanFocus)
                {
                    txtId.GrabFocus();
                }
            }
        }

        /// <summary>
        /// Row i of cbPaymentMechanism is the i-th key; with Active at -1, ElementAtOrDefault
        /// returns the enum's default value.
        /// </summary>
        private PaymentMechanism GetSelectedPaymentMechanism()
        {
            return _paymentMechanisms.Keys.ElementAtOrDefault(cbPaymentMechanism.Active);
        }

        /// <summary>
        /// Only MobileOnlinePayment, CD and CC show the bank and cashier account rows.
        /// </summary>
        private bool IsPaymentMechanismSupported()
        {
            var supportedPaymentMechanisms = new List<PaymentMechanism>()
            {
                PaymentMechanism.MobileOnlinePayment,
                PaymentMechanism.CD,
                PaymentMechanism.CC,
            };

            return supportedPaymentMechanisms.Contains(GetSelectedPaymentMechanism());
        }

        /// <summary>
        /// Replaces the rows of cbBusinessAccount with the names from the list matching the
        /// selected mechanism, so its indexes line up with the lookup Save does through
        /// GetBusinessAccountsByPaymentMechanism.
        /// </summary>
        private void ReloadCbBusinessAccountContent()
        {
            var selectedPaymentMechanism = GetSelectedPaymentMechanism();
            var businessAccounts = GetBusinessAccountsByPaymentMechanism(selectedPaymentMechanism);
            var businessAccounstNames = businessAccounts.Select(x => x.Name).ToArray();
            cbBusinessAccount.ModifyList(businessAccounstNames);
        }

        /// <summary>
        /// MobileOnlinePayment uses the online list with its Id 0 and Id -1 placeholders; every
        /// other mechanism, CC and CD among them, uses the bank account list.
        /// </summary>
        private List<BusinessAccount> GetBusinessAccountsByPaymentMechanism(PaymentMechanism paymentMechanism)
        {
            return paymentMechanism == PaymentMechanism.MobileOnlinePayment ? _onlineBusinessAccounts : _bankAccounts;
        }

        /// <summary>
        /// Selects the stored accounts only when the chosen mechanism matches the loaded record's
        /// stored code; otherwise both combos go to placeholder row 0. Example: a record saved as
        /// CC with BusinessAccountId 5 shows row 0 after switching to CD and account 5 again after
        /// switching back, since _paymentType is unchanged. With _paymentType null the comparison
        /// fails and row 0 is chosen.
        /// </summary>
        private void SetBusinessAccountComboBoxActive()
        {
            var selectedPaymentMechanism = GetSelectedPaymentMechanism();
            if (selectedPaymentMechanism.ToString() != _paymentType?.PaymentMechanism)
            {
                cbBankAccount.Active = 0;
                cbBusinessAccount.Active = 0;
                return;
            }

            // FindIndex gives -1 for an id not in the list, leaving no row selected, and Save then
            // stores 0.
            cbBankAccount.Active = _bankAccounts.FindIndex(x => x.Id == _paymentType?.BusinessAccountId);
            cbBusinessAccount.Active = GetBusinessAccountsByPaymentMechanism(selectedPaymentMechanism).FindIndex(x => x.Id == _paymentType?.CashierAccountId);
        }

        /// <summary>
        /// Keeps the account rows in step with the mechanism. For an unsupported mechanism both
        /// selections are cleared to -1 and the rows removed from vbox2; otherwise the rows are
        /// packed back in, the cashier list refilled and the stored accounts selected, in that
        /// order because refilling replaces the rows the selection points into.
        /// </summary>
        private void ControlBusinessAccountAppearance()
        {
            if (!IsPaymentMechanismSupported())
            {
                cbBusinessAccount.Active = -1;
                cbBankAccount.Active = -1;

                vbox2.Remove(hboxBusinessAccount);
                vbox2.Remove(hboxBankAccount);

                return;
            }

            RebuildPaymentTypeOptionsVBox();
            ReloadCbBusinessAccountContent();
            SetBusinessAccountComboBoxActive();
        }


        /// <summary>
        /// Runs on every mechanism row change, including ones set in code while loading a record or
        /// clearing the form.
        /// </summary>
        protected void OnPaymentMechanismChanged(object sender, EventArgs esender)
        {
            ControlBusinessAccountAppearance();
            ControlVisibleOnXDOrdersAppearance();
        }

        /// <summary>
        /// This method has the responsability of hiding or showing the visible on XD Orders checkBox according to
        /// the mechanism selected. If the mechanism is supported, the option will be shown, otherwise it will be hidden.
        /// </summary>
        private void ControlVisibleOnXDOrdersAppearance()
        {
            var selectedPaymentMechanism = GetSelectedPaymentMechanism();

            // The selected mechanism must be in MobileOrdersConfig's supported list for the row to
            // be shown.
            var supportedMobileMechanisms = MobileOrdersConfig.GetSupportedPaymentMechanisms();

            if (!supportedMobileMechanisms.Contains(selectedPaymentMechanism))
            {
                // Only the row is removed; the checkbox keeps its Active value, and Save still
                // stores it.
                this._visibilityVBox.Remove(this._visibleOnXDOrdersHBox);
                return;
            }

            // Packed at the end of _visibilityVBox, which places it below the delivery row.
            this._visibilityVBox.PackStart(this._visibleOnXDOrdersHBox, false, false, 5);
        }

        /// <summary>
        /// Goes through the same path as closing the window, so the reload after a save or delete
        /// happens here too.
        /// </summary>
        protected void OnButtonCloseClicked(XDctrButtonWT sender)
        {
            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Reacts only to the Return key. It first clears the form and sets a blank record, then
        /// stops on empty text, rejects ids of 0 or below and loads the record when the provider
        /// has it. An unknown id becomes a new record whose Id and SortOrder equal the typed id,
        /// and focus moves to the description. Text that is not a valid integer ends in the catch
        /// message.
        /// </summary>
        protected void OnTxtIdKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return)
            {
                CleanUp();
                _paymentType = new PaymentTypeBE();

                if (txtId.Text == "") return;
                try
                {
                    int id = Convert.ToInt32(txtId.Text.Trim());

                    if (id <= 0)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4214));
                        return;
                    }

                    _paymentType = _paymentTypeProvider.Get(id);

                    if (_paymentType != null)
                    {
                        buttonDelete.Sensitive = true;

                        // Rewrites the id from the stored record, so text such as "007" is shown
                        // as 7.
                        txtId.Text = _paymentType.Id.ToString();

                        // Here a null Description is handled and shown as empty.
                        if (_paymentType.Description != null)
                        {
                            txtDescription.Text = _paymentType.Description.ToString();
                        }
                        else
                        {
                            txtDescription.Text = "";
                        }

                        chkRequiresExchange.Active = _paymentType.RequiresExchange;
                        chkSendToCheckingAccount.Active = _paymentType.SendToCheckingAccount;
                        chkInactive.Active = _paymentType.Inactive;
                        _visibleOnDeliveryCheckBox.Active = _paymentType.VisibleDelivery;
                        this._visibleOnXDOrdersCheckBox.Active = this._paymentType.VisibleOnXDOrders;
                        // As with row activation, the account rows are refreshed explicitly
                        // after the mechanism is set, and the fiscal fields are loaded.
                        cbPaymentMechanism.Active = GetPaymentMechanistIndex(_paymentType.PaymentMechanism);
                        ControlBusinessAccountAppearance();
                        ControlVisibleOnXDOrdersAppearance();

                        if (GlobalVars.GlobalIsBrazil)
                        {
                            _cbBrPaymentType.Active = _brazilFiscalPaymentMethods.Keys.ToList().FindIndex(x => x == _paymentType.BrPaymentTypeId);
                            _cbBrPaymentTypeProvider.Active = _brazilFiscalCardBrands.Keys.ToList().FindIndex(x => x == _paymentType.BrPaymentTypeProviderId);
                            txtBrPaymentTypeDescription.Text = _paymentType.BrPaymentTypeDescription;
                        }
                        cbPgroup.Active = _paymentType.Group;
                        cbCurrency.Active = GlobalVars.GlobalCurrencyList != null ? GlobalVars.GlobalCurrencyList.IndexOf(_paymentType.Currency()) : 0;
                        txtSortOrder.Text = _paymentType.SortOrder.ToString();
                    }
                    else
                    {
                        // Delete stays disabled, since CleanUp above turned it off.
                        _paymentType = new PaymentTypeBE();
                        _paymentType.Id = id;
                        _paymentType.SortOrder = id;

                        if (txtDescription.CanFocus)
                        {
                            txtDescription.GrabFocus();
                        }
                    }
                }
                catch (Exception)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, "O Código é Inválido!");
                }
            }
        }

		/// <summary>
		/// Enables the on-screen keyboard button when the widget gaining focus is an Entry,
		/// TextView or FormatedEntryWT that has focus, and remembers it for OpenKeyboard. The
		/// checks compare exact runtime types, so an instance of a subclass does not match and
		/// leaves the button disabled.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;

			if (sender.GetType() == typeof(Entry))
			{
				if ((sender as Entry).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}

			if (sender.GetType() == typeof(TextView))
			{
				if ((sender as TextView).IsFocus)
				{
					currentFocusedObject = sender;
					keyboardButton.Sensitive = true;
				}
			}

            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if ((sender as FormatedEntryWT).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }
		}

		/// <summary>
		/// Opens a keyboard for the widget remembered by ActivateKeyboard. An Entry named
		/// XDctrNumbersEntry gets the numeric keyboard with its result written back as text, other
		/// Entry widgets get the full keyboard followed by ShowAll, and a TextView gets a modal
		/// full keyboard. Nothing happens when no widget was remembered.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(Entry))
				{
					var entry = currentFocusedObject as Entry;

					if (entry.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
						decimal result = (decimal)numericKeyboard.Run();
						entry.Text = result.ToString();
					}
					else
					{
						Entry entry2 = currentFocusedObject as Entry;
						new KeyboardWT(this, ref entry2, false, true);
						ShowAll();
					}
				}
				else if (currentFocusedObject.GetType() == typeof(TextView))
				{
					var textView = currentFocusedObject as TextView;
					new KeyboardWT(this, ref textView, false, true) { Modal = true };
				}
			}
		}

        /// <summary>
        /// Turns a stored mechanism code back into a combo row by comparing it with each key's enum
        /// name in key order. Example: if the keys were CC, CD and MobileOnlinePayment, code "CD"
        /// gives 1. An empty or unknown code, or one whose mechanism was left out by its
        /// attributes, gives 0, the first row.
        /// </summary>
        private int GetPaymentMechanistIndex(String code)
        {
            for (int i = 0; i < _paymentMechanisms.Keys.Count; i++)
            {
                if (_paymentMechanisms.Keys.ElementAt(i).ToString().Equals(code))
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
