/*
 * Shows a modal, borderless dialog where the user picks a payment type from a grid and a
 * destination cashier account from a combo box. The constructor loads the online cashier accounts.
 * In offline mode it also resolves the terminal's offline default account, and if that fails it
 * disposes the dialog before any widgets are built. MyBuild then lays out the buttons, the grid
 * filled by LoadGrid, and the cashier combo, which ManageComboBoxConfiguration may preset and
 * lock. Accepting with OK or Enter stores the payment type Id in Return and the account in
 * CashierAccount, while Cancel or Escape responds Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa;
using Gtk;
using GLib;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC;
using RalnoRa.Framework;
using static XRest.SkinUtilsUI;
using RalnoRa.BusinessAccountFlow.Utils;

using Enum = System.Enum;
namespace XRest
{
    public class PaymentMethodsUI : Gtk.Dialog
    {
        private VBox MainVBox;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonOk;

        private DataGridList<PaymentTypeBE> DataGrid;
        private List<PaymentTypeBE> ListPayment;
        /// <summary>
        /// Position in this list matches the combo box index, so index 0 is always the placeholder
        /// entry with Id 0.
        /// </summary>
        private List<BusinessAccount> _onlineCashierAccounts;
        private readonly TerminalProvider _terminalProvider = new TerminalProvider();
        /// <summary>
        /// Set only in offline mode, where it is the single entry offered by the combo box.
        /// </summary>
        private BusinessAccount _offlineDefaultAccount;
        private ComboBoxXD _destinationCashierComboBox;
        /// <summary>
        /// Holds the Id of the chosen payment type, and is assigned only when OK is accepted with a
        /// grid row selected.
        /// </summary>
        public int Return;
        private ShowOptions _showOptions = ShowOptions.ShowAll;
        public BusinessAccount CashierAccount { get; private set; }

        public PaymentMethodsUI(Window parentWin, ShowOptions showOptions = ShowOptions.ShowAll) : base(string.Empty, parentWin, DialogFlags.Modal)
        {
            _showOptions = showOptions;

            var businessAccountProvider = new BusinessAccountProvider();
            var allBusinessAccounts = businessAccountProvider.GetAll() ?? new List<BusinessAccount>();
            // The placeholder goes first so that combo index 0 means no cashier was chosen, which
            // OnButtonOkClicked rejects when online.
            _onlineCashierAccounts = new List<BusinessAccount> { new BusinessAccount { Id = 0, Name = Language.Translate(10493) } };
            _onlineCashierAccounts.AddRange(allBusinessAccounts.FindAll(b => b.IsOnlineCashier()));

            if (GlobalVars.IsOffline)
            {
                var offlineDefaultAccountId = new TerminalProvider().Get(IniFile.Terminal).OfflineDefaultAccountId;

                // With no configured id the dialog is disposed and the constructor returns before
                // MyBuild, so none of its widgets or handlers exist.
                if (offlineDefaultAccountId == null)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(63), $"{Language.Translate(46293)}.");
                    Dispose();
                    return;
                }

                var offlineDefaultAccount = businessAccountProvider.Get(Convert.ToInt32(offlineDefaultAccountId));
                if (offlineDefaultAccount == null)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), $"{Language.Translate(46282)}.");
                    Dispose();
                    return;
                }

                _offlineDefaultAccount = offlineDefaultAccount;
            }

            MyBuild();
            ShowAll();

            if (IniFile.TerminalConfiguration.KeyboardOnly)
                Focus = DataGrid.TreeView;

            if (IniFile.TerminalConfiguration.KeyboardOnly)
            {
                buttonCancel.CanFocus = false;
                buttonOk.CanFocus = false;
            }

            KeyPressEvent += OnKeyPressEvent;
        }

        private void MyBuild()
        {
            // Replaces the dialog's built-in VBox with a Fixed that holds MainVBox on a painted
            // background.
            Remove(VBox);
            SetSizeRequest(400, 400);
            WindowPosition = WindowPosition.CenterAlways;
            Decorated = false;
            MainVBox = new VBox();
            MainVBox.BorderWidth = (uint)10;
            MainVBox.SetSizeRequest(400, 400);

            HBox hbox1 = new HBox();
            hbox1.Spacing = 6;
            hbox1.BorderWidth = 5;
            // Packed at the end so the buttons stay at the bottom, while the grid and the cashier
            // row are packed from the start.
            MainVBox.PackEnd(hbox1, false, false, 0);

            // This expanding spacer takes position 0, which pushes Cancel (position 1) and OK
            // (position 2) to the right.
            hbox1.PackStart(new Fixed(), true, true, 0);

            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.HeightRequest = 40;
            buttonCancel.CanFocus = true;
            hbox1.Add(buttonCancel);
            Box.BoxChild w3 = ((Box.BoxChild)(hbox1[buttonCancel]));
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;

            buttonOk = new XDctrButtonWT(ButtonType.OK);
            buttonOk.HeightRequest = 40;
            buttonOk.CanFocus = true;
            // OK stays disabled until the grid has rows or its cursor moves.
            buttonOk.Sensitive = false;
            hbox1.Add(buttonOk);
            Box.BoxChild w4 = ((Box.BoxChild)(hbox1[buttonOk]));
            w4.Position = 2;
            w4.Expand = false;
            w4.Fill = false;

            // Must run after MainVBox is created, because LoadGrid packs the grid into it.
            LoadGrid();

            Label cashierLabel = new Label(Language.Translate(41148))
            {
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFontColor(cashierLabel);
            SkinUtilsUI.Font.SetLabelFont(cashierLabel, true, SkinUtilsUI.Font.FontSize.H3);
            _destinationCashierComboBox = new ComboBoxXD(ConstructDestinationCashierComboboxContent())
            {
                HasEntry = false,
                Active = 0
            };
            // Runs after the combo exists because it may change Active and disable the combo.
            ManageComboBoxConfiguration();
            var box = new HBox(false, ViewUtils.scale(15));
            box.PackStart(cashierLabel, false, true, 5);
            box.PackStart(_destinationCashierComboBox, true, true, 5);

            MainVBox.PackStart(box, false, false, 25);

            buttonCancel.Clicked += OnButtonCancelClicked;
            buttonOk.Clicked += OnButtonOkClicked;

            Fixed mFixed = new Fixed();
            Background.SetFixedBackgroundColor(mFixed, 400, 400);
            mFixed.Put(MainVBox, 0, 0);

            this.Add(mFixed);

            // Selecting the first row up front lets Enter accept at once without touching the
            // grid.
            if (DataGrid.DocumentList.Count > 0)
            {
                DataGrid.SelectedRow = 0;
                buttonOk.Sensitive = true;
            }
        }

        private string[] ConstructDestinationCashierComboboxContent()
        {
            if (!GlobalVars.IsOffline) return _onlineCashierAccounts.Select(c => c.Name).ToArray();

            return new[] { _offlineDefaultAccount.Name };
        }

        /// <summary>
        /// ElementAtOrDefault yields null when Active is -1, instead of throwing.
        /// </summary>
        private BusinessAccount GetSelectedCashierAccount() =>
            GlobalVars.IsOffline ? _offlineDefaultAccount : _onlineCashierAccounts.ElementAtOrDefault(_destinationCashierComboBox.Active);

        private void ManageComboBoxConfiguration()
        {
            var config = new DefaultBusinessAccountConfig(GlobalVars.IsOffline) { User = SystemSettings.CurrentUser, Terminal = _terminalProvider.Get(IniFile.Terminal) };
            var defaultCashierAccount =
                new DefaultBusinessAccountGetter(new BusinessAccountProvider()).GetDefaultBusinessAccount(config);
            // An offline default account just locks the combo and leaves Active at 0.
            if (defaultCashierAccount != null && defaultCashierAccount.Offline)
            {
                _destinationCashierComboBox.Sensitive = false;
                return;
            }

            if (defaultCashierAccount != null)
            {
                // FindIndex gives -1 if the default account is not an online cashier, which leaves
                // nothing selected, so OK then shows the warning.
                _destinationCashierComboBox.Active = _onlineCashierAccounts.FindIndex(x => x.Id == defaultCashierAccount.Id);
                _destinationCashierComboBox.Sensitive = false;
            }
        }


        /// <summary>
        /// Connecting before the default handlers lets Enter and Escape be handled first.
        /// </summary>
        [GLib.ConnectBefore()]
        protected void OnKeyPressEvent(object o, KeyPressEventArgs args)
        {
            if ((args.Event.Key == Gdk.Key.Return) || (args.Event.Key == Gdk.Key.KP_Enter))
            {
                buttonOk.Click();
                return;
            }

            if (args.Event.Key == Gdk.Key.Escape)
                buttonCancel.Click();
        }

        protected void OnButtonOkClicked(XDctrButtonWT sender)
        {
            // For example, when online with Active 0 (the placeholder) this warns and returns, but
            // offline index 0 is the real default account and passes.
            if (_destinationCashierComboBox.Active == -1 || (!GlobalVars.IsOffline && _destinationCashierComboBox.Active == 0))
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46345));
                return;
            }

            // With no selected row nothing happens and the dialog stays open.
            if (DataGrid.SelectedRow != -1)
            {
                Return = DataGrid.GetSelectedDocument().Id;
                CashierAccount = GetSelectedCashierAccount();
                this.Respond(ResponseType.Accept);
                this.Destroy();
            }
        }

        protected void OnDataGridCursorChanged(object sender, System.EventArgs e)
        {
            buttonOk.Sensitive = true;
        }

        protected void OnButtonCancelClicked(XDctrButtonWT sender)
        {
            this.Respond(ResponseType.Cancel);
            this.Destroy();
        }

        private void LoadGrid()
        {
            // Inactive types are dropped first, so the later Inactive checks match nothing more.
            ListPayment = new PaymentTypeProvider().GetAll().Where(o => !o.Inactive).ToList();

            if (ListPayment != null)
            {
                // Keeps only types in the current global currency, excludes the Hangtag mechanism
                // and sorts by SortOrder.
                ListPayment =
                    ListPayment.Where(p => p.CurrencyId == GlobalVars.GlobalActualCurrency.Id 
                        && !p.PaymentMechanism.Equals(PaymentMechanism.Hangtag.ToString())).OrderBy(p => p.SortOrder).ToList();
            }

            // CheckingAccount keeps only types sent to the checking account,
            // ExcludeCheckingAccount keeps the rest, and ShowAll keeps every type.
            if (_showOptions == ShowOptions.CheckingAccount)
            {
                ListPayment = ListPayment.Where(o => o.SendToCheckingAccount && !o.Inactive).ToList();
            }
            else if (_showOptions == ShowOptions.ExcludeCheckingAccount)
            {
                ListPayment = ListPayment.Where(o => !o.SendToCheckingAccount && !o.Inactive).ToList();
            }

            // The grid is created empty and filled through ModifyList below.
            DataGrid = new DataGridList<PaymentTypeBE>(new List<PaymentTypeBE>(),
                    new string[] {
                        "Id,Id,left,50",
                        Language.Translate(70) + ",Description, left,100"
                    });
            DataGrid.WidthRequest = 300;
            DataGrid.HeightRequest = 400;
            DataGrid.HeadersClickable = false;
            DataGrid.SetSortableAndReordenable(false, false);
            DataGrid.SetTextMargin(30);
            DataGrid.SetTextFont("Bold 12");
            DataGrid.SetScrollBarPolicy(PolicyType.Never, PolicyType.Always);

            DataGrid.ModifyList(ListPayment);
            // Any cursor move enables OK, covering the case where the grid started empty.
            DataGrid.TreeView.CursorChanged += OnDataGridCursorChanged;

            DataGrid.Spacing = 6;
            DataGrid.BorderWidth = 5;
            MainVBox.PackStart(DataGrid, true, true, 0);
            MainVBox.ShowAll();
        }

        /// <summary>
        /// Chooses which payment types LoadGrid keeps, based on their SendToCheckingAccount flag.
        /// </summary>
        public enum ShowOptions
        {
            ShowAll,
            CheckingAccount,
            ExcludeCheckingAccount
        }
    }
}
