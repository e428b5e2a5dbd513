/*
 * Shows a modal dialog for entering one manual movement on a client's checking account: one of two
 * movement types, register and limit dates, an amount and a description. On Apply, FillCACustomer
 * turns the form into a CheckingAccountCustomersBE numbered from the table's current maximum. When
 * the ManualMovementsCashier setting is on, the same amount is also saved as a manual deposit or
 * withdrawal on an online cashier account picked in an extra combo. The user may then print a
 * slip, ApplyButtonClicked receives the new line and the window is destroyed. Exit raises
 * ExitButtonClicked and closes without building a line.
 */
using System;
using System.Linq;
using System.Data;
using Gtk;
using Gdk;
using System.Collections.Generic;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Framework;

namespace XRest
{
    /// <summary>
    /// Builds its whole widget tree in code and reports results only through its two events, so
    /// callers subscribe before the user can press Apply or Exit.
    /// </summary>
    public class NewCheckingAccountMovementUI : Gtk.Window
    {
        private Gtk.VBox vbox1;
        private NotebookXD notebook2;
        private Gtk.HBox hbox2;
        private Gtk.Label blClientId;
        private Gtk.Label lbClientName;
        private Gtk.Label lbClientVat;
        private Gtk.Label label2;
        private NotebookXD notebook1;
        private Gtk.HBox hbox3;
        private Gtk.VBox vbox2;
        private Gtk.Label label6;
        private Gtk.ComboBox cmbMovType;
        private Gtk.Label label10;
        private XDctrDateCalendarWT RegisterDateControl;
        private Gtk.Label label11;
        private XDctrDateCalendarWT LimitDateControl;
        private Gtk.Label label7;
        private XDctrNumbersWT EntryTotalMoviment;
        private XDctrButtonWT KeyboardButton;
        private Gtk.VBox vbox3;
        private Gtk.Label label8;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TextView DescriptionTextVeiw;
        private Gtk.Label label1;
        private Gtk.HBox hbox1;
        private Gtk.Fixed fixed1;
        private XDctrButtonWT ApplyButton;
        private XDctrButtonWT ExitButton;
        private Gtk.Fixed fix;
        /// <summary>
        /// Created only when ManualMovementsCashier is on and left null otherwise, which is why
        /// OnApplyButtonClicked checks it before use.
        /// </summary>
        private Gtk.ComboBox _destinationCashierComboBox;
        /// <summary>
        /// Kept in the same order as the entries of _destinationCashierComboBox, so the combo's
        /// Active index can be used directly as an index into this list.
        /// </summary>
        private List<BusinessAccount> _onlineCashierAccounts;
        /// <summary>
        /// Set from the combo selection just before the cashier movement is registered;
        /// RegisterManualCheckingAccountCashierMovement reads it for both the operation and its
        /// cashier session.
        /// </summary>
        private BusinessAccount _destinationCashierAccount;
        private readonly TerminalProvider _terminalProvider;
        public event ClickedEventHandler ApplyButtonClicked;
        /// <summary>
        /// Carries the newly built checking-account line to subscribers; sender is the Apply
        /// button's sender and the EventArgs argument is passed as null.
        /// </summary>
        public delegate void ClickedEventHandler(object sender, EventArgs e, CheckingAccountCustomersBE NewLine);
        public event ExitClickedEventHandler ExitButtonClicked;
        public delegate void ExitClickedEventHandler(object sender, EventArgs e);
        private Entity _client;

        /// <summary>
        /// Modal plus TransientFor keeps the dialog above the parent and blocks input to it until
        /// the window is destroyed.
        /// </summary>
        public NewCheckingAccountMovementUI(Gtk.Window parent, Entity Client) : base(Gtk.WindowType.Toplevel)
        {
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = WindowTypeHint.Dialog;

            // Both fields must be assigned before BuildWindow: the header labels read _client, and
            // SelectConfiguredDefaultCashierAccount uses _terminalProvider while the window is
            // being built.
            _client = Client;
            _terminalProvider = new TerminalProvider();
            this.BuildWindow();
        }

        /// <summary>
        /// Lays out a client header tab, a data tab with the movement fields on the left and the
        /// description on the right, and a button row, all placed inside a Fixed that draws the
        /// background. Event handlers are attached last, after ShowAll.
        /// </summary>
        public void BuildWindow()
        {

            this.Name = "XRest.NewCheckingAccountMovementUI";
            this.Title = Language.Translate(43980);
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(600);
            // The window asks for 600 by 600 scaled units; further down, the content box asks for
            // 580 and sits at an offset of 10, which leaves a margin on each side.
            this.HeightRequest = ViewUtils.scaleHeight(600);
            this.WindowPosition = WindowPosition.CenterAlways;
            // Container child XRest.NewCheckingAccountMovementUI.Gtk.Container+ContainerChild
            this.vbox1 = new Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            // Container child vbox1.Gtk.Box+BoxChild
            this.notebook2 = new NotebookXD();
            this.notebook2.Name = "notebook2";
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            // Container child hbox2.Gtk.Box+BoxChild
            this.blClientId = new Gtk.Label();
            this.blClientId.Name = "blClientId";
            this.blClientId.Xalign = 0F;
            this.blClientId.LabelProp = string.Format("ID\n" + _client.KeyId);
            this.hbox2.Add(this.blClientId);
            Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox2[this.blClientId]));
            w2.Position = 0;
            w2.Expand = false;
            w2.Fill = false;
            // Container child hbox2.Gtk.Box+BoxChild
            this.lbClientName = new Gtk.Label();
            this.lbClientName.Name = "lbClientName";
            this.lbClientName.Xalign = 0F;
            this.lbClientName.LabelProp = string.Format(Language.Translate(2501) + "\n " + _client.Name);
            this.hbox2.Add(this.lbClientName);
            Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox2[this.lbClientName]));
            w3.Position = 1;
            // Container child hbox2.Gtk.Box+BoxChild
            this.lbClientVat = new Gtk.Label();
            this.lbClientVat.Name = "lbClientVat";
            this.lbClientVat.Xalign = 0F;
            this.lbClientVat.LabelProp = string.Format(Language.Translate(2513) + "\n" + _client.Vat);
            this.hbox2.Add(this.lbClientVat);
            Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox2[this.lbClientVat]));
            w4.Position = 2;
            w4.Expand = false;
            this.notebook2.AddNewTab(Language.Translate(4254), null, this.hbox2);
            this.vbox1.Add(this.notebook2);
            Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.vbox1[this.notebook2]));
            w6.Position = 0;
            w6.Expand = false;
            // Container child vbox1.Gtk.Box+BoxChild
            this.notebook1 = new NotebookXD();
            this.notebook1.Name = "notebook1";
            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            // Container child hbox3.Gtk.Box+BoxChild
            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            // Container child vbox2.Gtk.Box+BoxChild
            this.label6 = new Gtk.Label();
            this.label6.Name = "label6";
            this.label6.Xalign = 0F;
            this.label6.LabelProp = string.Format(Language.Translate(10426));
            this.vbox2.Add(this.label6);
            Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.vbox2[this.label6]));
            w7.Position = 0;
            w7.Expand = false;
            w7.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.cmbMovType = Gtk.ComboBox.NewText();
            this.cmbMovType.AppendText(string.Format(Language.Translate(10424)));
            this.cmbMovType.AppendText(string.Format(Language.Translate(10425)));
            this.cmbMovType.Name = "cmbMovType";
            // Index 0 is the first appended entry; FillCACustomer maps it to type "C" and
            // GetCashierMovementType to ManualDeposit, and index 1 maps to "D" and
            // ManualWithdrawal.
            this.cmbMovType.Active = 0;
            this.vbox2.Add(this.cmbMovType);
            Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.vbox2[this.cmbMovType]));
            w8.Position = 1;
            w8.Expand = false;
            w8.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.label10 = new Gtk.Label();
            this.label10.Name = "label10";
            this.label10.Xalign = 0F;
            this.label10.LabelProp = string.Format(Language.Translate(10427));
            this.vbox2.Add(this.label10);
            Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.vbox2[this.label10]));
            w9.Position = 2;
            w9.Expand = false;
            w9.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.RegisterDateControl = new XDctrDateCalendarWT();
            // The register date starts at the configured session date, not at the system clock.
            this.RegisterDateControl.Value = GlobalVars.GlobalXConfigBE.SessionDate;
            this.RegisterDateControl.CanFocus = true;
            this.RegisterDateControl.Name = "RegisterDateControl";
            this.vbox2.Add(this.RegisterDateControl);
            Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.vbox2[this.RegisterDateControl]));
            w10.Position = 3;
            w10.Expand = false;
            w10.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.label11 = new Gtk.Label();
            this.label11.Name = "label11";
            this.label11.Xalign = 0F;
            this.label11.LabelProp = string.Format(Language.Translate(10428));
            this.vbox2.Add(this.label11);
            Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.vbox2[this.label11]));
            w11.Position = 4;
            w11.Expand = false;
            w11.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.LimitDateControl = new XDctrDateCalendarWT();
            // The limit date starts equal to the register date, and
            // OnRegisterDateControlDateChanged copies every later register date into it, so
            // changing the register date overwrites any limit date chosen earlier.
            this.LimitDateControl.Value = RegisterDateControl.Value;
            this.LimitDateControl.CanFocus = true;
            this.LimitDateControl.Name = "LimitDateControl";
            this.vbox2.Add(this.LimitDateControl);
            Gtk.Box.BoxChild w12 = ((Gtk.Box.BoxChild)(this.vbox2[this.LimitDateControl]));
            w12.Position = 5;
            w12.Expand = false;
            w12.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.label7 = new Gtk.Label();
            this.label7.Name = "label7";
            this.label7.Xalign = 0F;
            this.label7.LabelProp = string.Format(Language.Translate(10429));
            this.vbox2.Add(this.label7);
            Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(this.vbox2[this.label7]));
            w13.Position = 6;
            w13.Expand = false;
            w13.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.EntryTotalMoviment = new XDctrNumbersWT();
            this.EntryTotalMoviment.CanFocus = true;
            this.EntryTotalMoviment.Name = "EntryTotalMoviment";
            this.EntryTotalMoviment.FormatationType = XDctrNumbersWT.FormatType.Decimal;
            // Only non-negative amounts can be typed; whether money comes in or goes out is
            // carried by the movement type.
            this.EntryTotalMoviment.AceptNegativeSignal = false;
            Gtk.HBox HBoxTemp = new Gtk.HBox();
            HBoxTemp.Spacing = 6;
            HBoxTemp.Add(this.EntryTotalMoviment);
            this.vbox2.Add(HBoxTemp);

            // The destination-cashier combo is added only in this mode, and it must exist before
            // SelectConfiguredDefaultCashierAccount reads the account list and sets the combo.
            if (GlobalVars.GlobalXConfigBE.ManualMovementsCashier)
            {
                ConstructDestinationCashierComponents();
                SelectConfiguredDefaultCashierAccount();
            }

            // HBoxTemp, the amount row, was added before the cashier widgets were packed, so it
            // already sits at position 7 and the cashier widgets follow it.
            Gtk.Box.BoxChild w14 = ((Gtk.Box.BoxChild)(this.vbox2[HBoxTemp]));
            w14.Position = 7;
            w14.Expand = false;
            w14.Fill = false;
            this.hbox3.Add(this.vbox2);
            Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.hbox3[this.vbox2]));
            w15.Position = 0;
            w15.Expand = false;
            w15.Fill = false;

            this.KeyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            this.KeyboardButton.WidthRequest = 30;
            this.KeyboardButton.HeightRequest = 25;
            this.KeyboardButton.Name = "keyboardButton";
            HBoxTemp.Add(this.KeyboardButton);
            // Opens the numeric keypad for the amount; a confirmed value is written back with two
            // decimals, so 5 becomes "5.00" before FillCACustomer parses it again.
            this.KeyboardButton.Clicked += delegate
            {
                var Keyboard = new EmployeeKeyboardWT(Language.Translate(10202), this);
                Keyboard.OnOKClickedEvent += delegate (double Value)
                {
                    this.EntryTotalMoviment.Text = Value.ToString("0.00");
                };
            };
            // Container child hbox3.Gtk.Box+BoxChild
            this.vbox3 = new Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            // Container child vbox3.Gtk.Box+BoxChild
            this.label8 = new Gtk.Label();
            this.label8.Name = "label8";
            this.label8.Xalign = 0F;
            this.label8.LabelProp = string.Format(Language.Translate(70));
            this.vbox3.Add(this.label8);
            Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.vbox3[this.label8]));
            w16.Position = 0;
            w16.Expand = false;
            // Container child vbox3.Gtk.Box+BoxChild
            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
            // Container child GtkScrolledWindow.Gtk.Container+ContainerChild
            this.DescriptionTextVeiw = new Gtk.TextView();
            this.DescriptionTextVeiw.CanFocus = true;
            this.DescriptionTextVeiw.Name = "DescriptionTextVeiw";
            this.GtkScrolledWindow.Add(this.DescriptionTextVeiw);
            this.vbox3.Add(this.GtkScrolledWindow);
            Gtk.Box.BoxChild w18 = ((Gtk.Box.BoxChild)(this.vbox3[this.GtkScrolledWindow]));

            // The field is reassigned here, so from this point KeyboardButton refers to the
            // description keyboard button; the amount button keeps its own click handler through
            // the closure registered above.
            this.KeyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            this.KeyboardButton.WidthRequest = 50;
            this.KeyboardButton.HeightRequest = 50;
            this.KeyboardButton.Name = "keyboardButton";

            Gtk.HBox HBoxTemp2 = new Gtk.HBox();
            HBoxTemp2.PackEnd(this.KeyboardButton, false, false, 6);

            this.vbox3.PackEnd(HBoxTemp2, false, false, 6);
            Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hbox3[this.KeyboardButton]));
            w17.Position = 2;
            w17.Expand = false;
            w17.Fill = false;
            w18.Position = 1;

            // Opens the on-screen text keyboard with the description TextView passed by reference,
            // so the typed text lands directly in DescriptionTextVeiw.
            this.KeyboardButton.Clicked += delegate
            {
                new KeyboardWT(this, ref this.DescriptionTextVeiw, false, true).Modal = true;
            };


            this.hbox3.Add(this.vbox3);
            Gtk.Box.BoxChild w19 = ((Gtk.Box.BoxChild)(this.hbox3[this.vbox3]));
            w19.Position = 1;
            this.notebook1.AddNewTab(Language.Translate(14119), null, this.hbox3);
            this.vbox1.Add(this.notebook1);
            Gtk.Box.BoxChild w21 = ((Gtk.Box.BoxChild)(this.vbox1[this.notebook1]));
            w21.Position = 1;
            // Container child vbox1.Gtk.Box+BoxChild
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            // Container child hbox1.Gtk.Box+BoxChild
            this.fixed1 = new Gtk.Fixed();
            this.fixed1.Name = "fixed1";
            this.fixed1.HasWindow = false;
            this.hbox1.Add(this.fixed1);
            Gtk.Box.BoxChild w24 = ((Gtk.Box.BoxChild)(this.hbox1[this.fixed1]));
            w24.Position = 0;
            // Container child hbox1.Gtk.Box+BoxChild
            this.ApplyButton = new XDctrButtonWT(ButtonType.Ok);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Text = Language.Translate(10533);
            this.hbox1.Add(this.ApplyButton);
            Gtk.Box.BoxChild w25 = ((Gtk.Box.BoxChild)(this.hbox1[this.ApplyButton]));
            w25.Position = 1;
            w25.Expand = false;
            w25.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.ExitButton = new XDctrButtonWT(ButtonType.Cancel);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Text = Language.Translate(2023);
            this.hbox1.Add(this.ExitButton);
            Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.hbox1[this.ExitButton]));
            w26.Position = 2;
            w26.Expand = false;
            w26.Fill = false;
            this.vbox1.Add(this.hbox1);
            Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox1]));
            w27.Position = 2;
            w27.Expand = false;
            w27.Fill = false;
            // This local Fixed becomes the window's only child and holds vbox1, so the whole
            // layout is drawn over the background it is given.
            Fixed fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(600), ViewUtils.scaleHeight(600));
            this.vbox1.HeightRequest = ViewUtils.scaleHeight(580);
            this.vbox1.WidthRequest = ViewUtils.scale(580);
            fix.Put(this.vbox1, ViewUtils.scale(10), ViewUtils.scale(10));

            this.Add(fix);
            this.ShowAll();

            // Handlers are attached after ShowAll and after the initial date values are set, so
            // setting those starting values does not run OnRegisterDateControlDateChanged.
            RegisterDateControl.DateChanged += OnRegisterDateControlDateChanged;
            ExitButton.Clicked += OnExitButtonClicked;
            ApplyButton.Clicked += OnApplyButtonClicked;
        }

        /// <summary>
        /// Adds a label and a combo listing every business account for which IsOnlineCashier is
        /// true, in the order the provider returns them, and stores that same list in
        /// _onlineCashierAccounts so the indices match. The combo starts with no selection.
        /// </summary>
        private void ConstructDestinationCashierComponents()
        {
            var destinationCashierVBox = new VBox(false, 6);
            var destinationCashierLabel = new Gtk.Label(Language.Translate(46204));
            destinationCashierLabel.Xalign = 0;
            destinationCashierVBox.PackStart(destinationCashierLabel, false, false, 0);

            _onlineCashierAccounts = new List<BusinessAccount>(new BusinessAccountProvider().GetAll().Where(b => b.IsOnlineCashier()));
            _destinationCashierComboBox = new Gtk.ComboBox(_onlineCashierAccounts.Select(o => o.Name).ToArray());
            destinationCashierVBox.PackStart(_destinationCashierComboBox, false, false, 0);

            vbox2.PackStart(destinationCashierVBox, false, false, 0);
        }

        /// <summary>
        /// Looks up the default business account for the current user and terminal. If that account
        /// is offline, the combo is locked without choosing an entry. If it is online, the combo is
        /// set to its index in the online list and locked; FindIndex returns -1 when the account is
        /// not in that list, which leaves no entry chosen. With no default account found, the combo
        /// stays unlocked for the user to choose.
        /// </summary>
        private void SelectConfiguredDefaultCashierAccount()
        {
            var defaultBusinessAccountConfig = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = _terminalProvider.Get(IniFile.Terminal)
            };
            var defaultCashierAccount = new DefaultBusinessAccountGetter(new BusinessAccountProvider()).
                    GetDefaultBusinessAccount(defaultBusinessAccountConfig);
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

        protected void OnComboTypeChange(object sender, EventArgs e)
        {
            if (cmbMovType.Active == 0)
            {
                this.DescriptionTextVeiw.Buffer.Text = "RECIBO";
            }
            else
            {
                this.DescriptionTextVeiw.Buffer.Text = "FATURA";
            }
        }

        /// <summary>
        /// Keeps the limit date equal to the register date each time the latter changes.
        /// </summary>
        protected void OnRegisterDateControlDateChanged(DateTime date)
        {
            LimitDateControl.Value = date;
        }

        /// <summary>
        /// Runs in this order: build the line, register the cashier movement if that mode is on,
        /// offer printing, raise ApplyButtonClicked, then destroy the window. Any failure before
        /// printing shows a message and returns with the window still open, so the user can correct
        /// the form.
        /// </summary>
        protected void OnApplyButtonClicked(object sender)
        {
            CheckingAccountCustomersBE myItem = this.FillCACustomer();
            // FillCACustomer returns null when it caught an exception while building the line.
            if (myItem == null)
            {
                MessageDG.ShowError(this, Language.Translate(613), Language.Translate(10431));
                return;
            }

            if (_destinationCashierComboBox != null && GlobalVars.GlobalXConfigBE.ManualMovementsCashier)
            {
                // -1 means no cashier is selected, which also happens when the combo was locked
                // without a selection; the user must pick a cashier before anything is registered.
                if (_destinationCashierComboBox.Active == -1)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46360));
                    return;
                }
                _destinationCashierAccount = _onlineCashierAccounts.ElementAtOrDefault(_destinationCashierComboBox.Active);
                // The cashier movement is saved before the print question, so answering No there
                // does not undo it.
                FunctionResponse RegisterManualCheckingAccountCashierMovementResponse = 
                    RegisterManualCheckingAccountCashierMovement(myItem);
                if (!RegisterManualCheckingAccountCashierMovementResponse.Success)
                {
                    MessageDG.ShowError(this, Language.Translate(65), 
                        RegisterManualCheckingAccountCashierMovementResponse.GetErrorMessage() ?? Language.Translate(10161));
                    return;
                }
            }

            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(10430)) == MessageDG.MessageResponse.Yes)
            {
                string temp = string.Empty;
                string temp2 = string.Empty;
                // A failed lookup, such as no match or more than one match for Single, is
                // swallowed and leaves that value empty, so printing still goes ahead with a blank
                // VAT or employee name.
                try
                {
                    temp = GlobalVars.GlobalListEntity.Single(x => x.KeyId == myItem.CustomerKeyId).Vat;
                    temp2 = GlobalVars.GlobalListEmployee.Single(z => z.Id == GlobalVars.GlobalEmployeeNumber).Name;
                }
                catch (Exception) { }
              
                XCPrintSystem.PrintCheckingAccount(IniFile.Terminal, myItem, temp, temp2);
            }
            // Raised whether or not the user chose to print, and only after any cashier movement
            // succeeded.
            if (ApplyButtonClicked != null)
            {
                ApplyButtonClicked(sender, null, myItem);
            }

            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Saves the amount as a manual cashier operation on _destinationCashierAccount through a
        /// cloned database connection. Shift and session date come from the stored configuration
        /// for IniFile.ConfigID, not from GlobalVars. Comments read "key - name - description", for
        /// example key 17, name Client A and description x give "17 - Client A - x"; with an empty
        /// description they end in "Client A " with a trailing space.
        /// </summary>
        private FunctionResponse RegisterManualCheckingAccountCashierMovement(CheckingAccountCustomersBE checkingAccountCostumer)
        {
            var db = Db.CurrentDatabase.Clone();
            var xConfig = new XConfigMemoryHelper(db).Get(IniFile.ConfigID);
            string description = String.IsNullOrEmpty(checkingAccountCostumer.Description) ? 
                    string.Empty : "- " + checkingAccountCostumer.Description;
            var manualMovementInfo = new CashierManualMovementOperation(GetCashierMovementType())
            {
                BusinessAccount = _destinationCashierAccount,
                User = SystemSettings.CurrentUser,
                Terminal = _terminalProvider.Get(IniFile.Terminal),
                Shift = xConfig.Shift,
                Amount = checkingAccountCostumer.Total,
                ApplicationSessionDate = xConfig.SessionDate,
                PaymentType = GetOperationPaymentType(),
                Comments = checkingAccountCostumer.CustomerKeyId + " - " + checkingAccountCostumer.CustomerName + " " + description
            };
            // The operator gets a cashier-session initiator built for the account's CashierControl
            // and the same cloned database; a UI requester is attached so the operator can prompt
            // for the account password.
            var flowOperator = new CashierManualMovementOperator(new CashierSessionInitiatorFactory(
                    new CashierOpeningRequester(), null).Create(_destinationCashierAccount.CashierControl), db);
            flowOperator.BusinessAccountPasswordRequester = new BusinessAccountPasswordUIRequester();
            return flowOperator.SaveBusinessAccountFlowOperation(manualMovementInfo);
        }

        /// <summary>
        /// Picks the first payment type whose PaymentMechanism is "NU" and whose currency is the
        /// current one; returns null when none matches.
        /// </summary>
        private PaymentTypeBE GetOperationPaymentType()
        {
            return GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU")
                    && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id);
        }

        /// <summary>
        /// Maps the movement-type combo to the cashier movement type using the same index rule as
        /// the "C"/"D" type in FillCACustomer; any other index throws InvalidOperationException,
        /// which reaches the caller of RegisterManualCheckingAccountCashierMovement.
        /// </summary>
        private CashierMovementType GetCashierMovementType()
        {
            switch (this.cmbMovType.Active)
            {
                case 0: return CashierMovementType.ManualDeposit;
                case 1: return CashierMovementType.ManualWithdrawal;
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Notifies subscribers, with null EventArgs, before the window is torn down.
        /// </summary>
        protected void OnExitButtonClicked(object sender)
        {
            if (ExitButtonClicked != null) { ExitButtonClicked(sender, null); }
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Copies the client, description, dates, type and amount into a new
        /// CheckingAccountCustomersBE. It only reads the database for the next number; any
        /// exception along the way is written to the console and the log, and null is returned.
        /// </summary>
        private CheckingAccountCustomersBE FillCACustomer()
        {
            try
            {
                CheckingAccountCustomersBE xCheckingAccountCustomersBE = new CheckingAccountCustomersBE();
                xCheckingAccountCustomersBE.CustomerKeyId = _client.KeyId;
                xCheckingAccountCustomersBE.CustomerName = _client.Name;
                xCheckingAccountCustomersBE.Description = this.DescriptionTextVeiw.Buffer.Text;
                
                // The next number is the current maximum InternalNumber plus one, so 41 gives 42,
                // and an empty table gives ifnull(null, 0) + 1 = 1. The same value is used as both
                // DocNumber and InternalNumber.
                var nextNumberRow = Db.CurrentDatabase.GetDataRow("Select ifnull(max(InternalNumber), 0) + 1 from checkingAccountCustomers;");

                // If the row holds no value here, both numbers keep their default values.
                if (nextNumberRow[0] != null)
                {
                    xCheckingAccountCustomersBE.DocNumber = Convert.ToInt32(nextNumberRow[0].ToString());
                    xCheckingAccountCustomersBE.InternalNumber = Convert.ToInt32(nextNumberRow[0].ToString());
                }

                xCheckingAccountCustomersBE.ExpirationDate = LimitDateControl.Value;
                xCheckingAccountCustomersBE.RegisterDate = RegisterDateControl.Value;
                if (cmbMovType.Active == 0)
                {
                    xCheckingAccountCustomersBE.Type = "C";
                }
                else
                {
                    xCheckingAccountCustomersBE.Type = "D";
                }

                // The typed text is parsed and rounded to two decimals, so "12.346" becomes 12.35.
                xCheckingAccountCustomersBE.Total = Math.Round(StringUtils.StringToDecimal(EntryTotalMoviment.Text), 2);
                xCheckingAccountCustomersBE.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
                // Currency and rate come from the current global currency when Apply is pressed,
                // not from the client.
                xCheckingAccountCustomersBE.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;

                return xCheckingAccountCustomersBE;
            }
            catch (Exception es)
            {
                Console.WriteLine(es);
                RalnoRa.Utils.Log.Write(es);
                return null;
            }
        }

    }
}
