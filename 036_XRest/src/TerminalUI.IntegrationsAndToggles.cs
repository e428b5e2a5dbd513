/*
 * Handles controls on the terminal configuration window. It keeps the keep-orders and
 * menu-assignment check boxes from settling in a conflicting state, opens the secondary
 * configuration windows, and wires an on-screen keyboard to text fields. It also runs printer test
 * pages, refreshes the working-date label, and decides whether to offer a cashier closing when
 * blind closing is switched off. For the keyboard, ActivateKeyboardEvents must run first.
 * ActivateKeyboard then stores the focused widget in currentFocusedObject, which OpenKeyboard
 * reads later. Several handlers read the loaded terminal from _terminal.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.GC.Reports;
using Autofac;
using RalnoRa.ViewModel;
using XRest.UI_Forms;

namespace XRest
{
    public partial class TerminalUI : Gtk.Window
    {
        /// <summary>
        /// When keep-orders is cleared while menu assignment is on, the user must choose which box
        /// gives way, except in the Retail program, where the combination is left alone.
        /// </summary>
        private void ChkKeepTableArrowOrders_Toggled(object sender, EventArgs e)
        {
            if (this.chkAssignToMenu.Active &&
                this.chkKeepTableArrowOrders.Active == false &&
                RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.Retail)
            {
                var resp = MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(40310, new string[] { Language.Translate(40309) }));
                // Setting Active from code raises Toggled again. After either answer, menu
                // assignment is off or keep-orders is back on, so a handler re-entered by that
                // change finds its condition false and does not prompt twice.
                if (resp == MessageDG.MessageResponse.Yes)
                {
                    this.chkAssignToMenu.Active = false;
                }
                else
                {
                    this.chkKeepTableArrowOrders.Active = true;
                }
            }
        }

        /// <summary>
        /// Mirrors the keep-orders handler: turning menu assignment on while keep-orders is off is
        /// not allowed to stand.
        /// </summary>
        private void ChkAssignToMenu_Toggled(object sender, EventArgs e)
        {
            if (this.chkAssignToMenu.Active &&
                this.chkKeepTableArrowOrders.Active == false)
            {
                if (RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.Retail)
                {
                    var resp = MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(40311, new string[] { Language.Translate(39843) }));
                    // Yes turns keep-orders on to match. No turns menu assignment back off.
                    if (resp == MessageDG.MessageResponse.Yes)
                    {
                        this.chkKeepTableArrowOrders.Active = true;
                    }
                    else
                    {
                        this.chkAssignToMenu.Active = false;
                    }
                }
                else
                {
                    // In the Retail program keep-orders is switched on without asking, so checking
                    // menu assignment there leaves both boxes on.
                    this.chkKeepTableArrowOrders.Active = true;
                }
            }
        }

        private void BtnDropboxConfig_Clicked(XDctrButtonWT button)
        {
            new DropboxConfigUI(this);
        }

        private void BtnSiTefConfig_Clicked(XDctrButtonWT button)
        {
            ViewViewModelContainer.GetWindow<SiTefConfigView>();
        }

        private void BtnMobileDevicesConfig_Clicked(XDctrButtonWT button)
        {
            new MobileDevicesConfigUI(this);
        }

        private void BtnCustomerItemWeight_Clicked(XDctrButtonWT button)
        {
            new CustomerItemWeightUI(this);
        }

        private void BtnSecondScreenConfig_Clicked(XDctrButtonWT button)
        {
            new SecondScreenConfigUI(this);
        }

        /// <summary>
        /// Checking the box enables the group-id field and resets it to "0", replacing any typed
        /// value. Clearing it empties and disables the field, so no id is left behind.
        /// </summary>
        private void OnChkUseFamixInitialGroupIdClicked(object sender, EventArgs e)
        {
            if (this.chkUseFamixInitialGroupId.Active)
            {
                this.txtFamixInitialGroupId.Text = "0";
                this.txtFamixInitialGroupId.Sensitive = true;
            }
            else
            {
                this.txtFamixInitialGroupId.Text = "";
                this.txtFamixInitialGroupId.Sensitive = false;
            }
        }

        private void HandleButtonEmailConfigurationClicked(XDctrButtonWT button)
        {
            // _terminal must be loaded, since its Id is passed as text to tie the email settings
            // to this terminal.
            var emailConfigurationUI = new EmailConfigurationUsageUI(this, RalnoRa.Utils.EmailEntityType.Terminal, this._terminal.Id.ToString())
            {
                Modal = true
            };

            emailConfigurationUI.ShowAll();
        }

        private void DocDefaultsClicked(XDctrButtonWT button)
        {
            // The terminal id is read from the id field on screen rather than from _terminal.
            new TerminalDocDefaultsView(new TerminalDocDefaultsViewModel(txtTerminalId.ValueAsInt));
        }

        /// <summary>
        /// Maps the warehouse combo's selected index to the matching entry in _warehouseList. If
        /// that index has no entry, for example when nothing is selected and the combo reports -1,
        /// the lookup throws, the error is logged and printed, and 0 is returned.
        /// </summary>
        private int GetCurrentWarehouseId()
        {
            try
            {
                return _warehouseList[cmbWarehouse.Active].Id;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Console.WriteLine("Error WarehouseList: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Updates the label only for a call about the terminal this machine runs as
        /// (IniFile.Terminal) and only when both the serie and document type ids are above 0. Any
        /// other call returns without change.
        /// </summary>
        protected void UpdateSessionDateView(int terminalId, int defaulSerieId, int defaultDocumentTypeId)
        {
            try
            {
                if (IniFile.Terminal != terminalId)
                    return;

                if (defaulSerieId <= 0)
                    return;

                if (defaultDocumentTypeId <= 0)
                    return;

                // The update is queued on the GTK main loop, so callers may be on another thread.
                // The try/catch covers only the checks and the queuing, not errors raised later
                // inside the lambda.
                Gtk.Application.Invoke((a, b) =>
                {
                    var sessionDate = Function.GetSessionDateTime();
                    // Shows the session date as day-month-year, then the serie id and the document
                    // type key in brackets, e.g. serie 3 gives "[3 / key]".
                    ItemsSelectionWT.GetInstance().labelWorkingDate.Text = sessionDate.ToString("dd-MM-yyyy") + " [" + defaulSerieId.ToString() + " / " + Function.GetDocumentTypeKeyIdById(defaultDocumentTypeId) + "]";
                });
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Call once per form, because each call adds another copy of every handler. The button
        /// starts disabled until ActivateKeyboard sees a listed field take focus.
        /// </summary>
        private void ActivateKeyboardEvents()
        {
            this.keyboardButton.Sensitive = false;
            this.keyboardButton.Clicked += OpenKeyboard;
            this.txtDescription.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtSaleZone.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtBar.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtDefaultWaiterId.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtDefaultObjectId.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtInitialPage.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.entryTries.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.entryMargin.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.entrySubTotalTerminal.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.entryTotalTerminal.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.entryOtherTerminal.CurrentEntry.FocusInEvent += ActivateKeyboard;

            this.txtSubTotalMap.FocusInEvent += ActivateKeyboard;
            this.txtTotalMap.FocusInEvent += ActivateKeyboard;
            this.txtOtherMap.FocusInEvent += ActivateKeyboard;
            this.txtSubTotalPrintCopies.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtTotalPrintCopies.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.txtOtherPrintCopies.CurrentEntry.FocusInEvent += ActivateKeyboard;

            this.txtExternalApplication.FocusInEvent += ActivateKeyboard;
            this.txBackup.CurrentEntry.FocusInEvent += ActivateKeyboard;
            this.entryX64Lic.FocusInEvent += ActivateKeyboard;

            // For the port combos, the handler sits on each combo's inner text entry.
            this.cmbSubTotalPort.Entry.FocusInEvent += ActivateKeyboard;
            this.cmbTotalPort.Entry.FocusInEvent += ActivateKeyboard;
            this.cmbOtherPort.Entry.FocusInEvent += ActivateKeyboard;
            this.cmbDisplayPort.Entry.FocusInEvent += ActivateKeyboard;
            this.cmbDrawerPort.Entry.FocusInEvent += ActivateKeyboard;
            this.cmbScannerPort.Entry.FocusInEvent += ActivateKeyboard;
            this.cmbVideoPort.Entry.FocusInEvent += ActivateKeyboard;
            this.cmbTradeBalancePort.Entry.FocusInEvent += ActivateKeyboard;
        }

        /// <summary>
        /// Disables the button first, then re-enables it only if the sender's exact runtime type is
        /// Entry, TextView or FormatedEntryWT and that sender has focus. GetType is compared for
        /// equality, so subclasses do not match. A matching sender is stored for OpenKeyboard. For
        /// any other sender the button stays off and the previously stored widget is kept.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            this.keyboardButton.Sensitive = false;

            if (sender.GetType() == typeof(Entry))
            {
                if ((sender as Entry).IsFocus)
                {
                    currentFocusedObject = sender;
                    this.keyboardButton.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(TextView))
            {
                if ((sender as TextView).IsFocus)
                {
                    currentFocusedObject = sender;
                    this.keyboardButton.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if ((sender as FormatedEntryWT).IsFocus)
                {
                    currentFocusedObject = sender;
                    this.keyboardButton.Sensitive = true;
                }
            }
        }

        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            // With no widget recorded by ActivateKeyboard, the click does nothing.
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Entry))
                {
                    var editBox = currentFocusedObject as Entry;
                    // An Entry with this name gets the numeric keypad, and its result replaces the
                    // text as a decimal. Any other Entry gets the full keyboard, which is handed
                    // the entry by reference.
                    if (editBox.Name.ToString().Equals("XDctrNumbersEntry"))
                    {
                        XDctrNumericKeyboardWT numberKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                        var amount = (decimal)numberKeyboard.Run();
                        editBox.Text = amount.ToString();
                    }
                    else
                    {
                        Entry entry = currentFocusedObject as Entry;
                        KeyboardWT keyboard = new KeyboardWT(this, ref entry, false, true);
                        this.ShowAll();
                    }
                }

                // A TextView gets the full keyboard as a modal window.
                if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView memo = currentFocusedObject as TextView;
                    KeyboardWT keyboard = new KeyboardWT(this, ref memo, false, true);
                    keyboard.Modal = true;
                }
            }
        }

        #region "Ic-Box"

        private void OnBtnIcBoxConfigClicked()
        {
            // The dialog opens modal for the current terminal and is destroyed together with this
            // window.
            var icBoxConfigUi = new IcBoxConfigUI(this, DialogFlags.DestroyWithParent, _terminal.Id)
            {
                Modal = true
            };

            icBoxConfigUi.Show();
        }

        #endregion

        #region "IFood"
        private void OnBtnIFoodConfigClicked()
        {
            // Each integration handler below uses this same guard: a terminal with an Id above 0
            // must be loaded. Otherwise an exclamation dialog asks the user to select one first,
            // and no window opens.
            if (_terminal != null && _terminal.Id > 0)
            {
                new IFoodConfigUI(this, _terminal.Id);
            }
            else
            {
                MessageDG.ShowExclamation(this, "IFood", "Deve selecionar um terminal antes de prosseguir para a configuração do IFood.");
            }
        }

        #endregion

        #region "PediZap"
        private void OnBtnPediZapConfigClicked()
        {
            if (_terminal != null && _terminal.Id > 0)
            {
                new PediZapConfigUI(this, _terminal.Id);
            }
            else
            {
                MessageDG.ShowExclamation(this, "PediZap", "Deve selecionar um terminal antes de prosseguir para a configuração do PediZap.");
            }
        }

        #endregion

        #region "AnotaAi"
        private void OnBtnAnotaAiConfigClicked()
        {
            if (_terminal != null && _terminal.Id > 0)
            {
                var ui = new XRest.UI_Forms.Brazil.AnotaAi.AnotaAiConfigUI(this, _terminal.Id);
            }
            else
            {
                MessageDG.ShowExclamation(this, "AnotaAi", "Você deve selecionar um terminal antes de prosseguir para a configuração do AnotaAi.");
            }
        }

        #endregion

        #region "Keeta"
        private void OnBtnKeetaConfigClicked()
        {
            if (_terminal != null && _terminal.Id > 0)
            {
                // Unlike the other integration windows, this one receives only the parent form,
                // not the terminal id.
                var ui = new XRest.UI.Forms.Brazil.Keeta.KeetaConfigUI(this);
            }
            else
            {
                MessageDG.ShowExclamation(this, "Keeta", "Você deve selecionar um terminal antes de prosseguir para a configuração do Keeta.");
            }
        }

        #endregion

        #region "99Food"
        private void OnBtnNinetyNineFoodConfigClicked()
        {
            if (_terminal != null && _terminal.Id > 0)
            {
                // A generic window, where the enum value picks the platform and the two strings
                // are passed along with it.
                var ui = new XRest.UI_Forms.Brazil.OpenDelivery.OpenDeliveryConfigUI(this, RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryPlatform.NinetyNineFood, "99FoodConfigUI", "99Food");
            }
            else
            {
                MessageDG.ShowExclamation(this, "99Food", "Você deve selecionar um terminal antes de prosseguir para a configuração do 99Food.");
            }
        }
        #endregion

        #region "Printers"

        /// <summary>
        /// Returns silently when the driver combo index is 0 or below, or when the terminal text is
        /// empty or does not parse to a positive number. For example, "abc" leaves TryParse at 0,
        /// so the method returns.
        /// </summary>
        protected void TestPrinter(int printerId, ComboBox comboDriver, Entry entryTerminal, ComboBox comboPort)
        {
            if (comboDriver.Active <= 0)
                return;

            if (string.IsNullOrEmpty(entryTerminal.Text))
                return;

            int terminalRemote = 0;
            int.TryParse(entryTerminal.Text, out terminalRemote);

            if (terminalRemote <= 0)
                return;

            try
            {
                // A remote terminal only triggers an information message; the test page is still
                // sent.
                if (IniFile.Terminal != terminalRemote)
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(38545));

                // The driver index yields both the driver string and the numeric driver, and the
                // port is the combo's visible text. Any failure is shown in an error dialog
                // together with the exception message.
                XCPrintSystem.PrintTestPage(IniFile.Terminal, terminalRemote, printerId, PrinterFixedBO.GetInstance().GetPrinterDriverString(comboDriver.Active), comboDriver.Active, comboPort.ActiveText);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(2011) + "\n" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Loads the stored blind-close settings for the terminal's default account, keyed by the
        /// account id as text. Cancel is returned when there is no default account (id 0) or when
        /// the stored setting is active. Otherwise the helper receives the on-screen ckBlind state,
        /// BlindCloseActive, and ShowCashierClosing as a callback, and its result is returned.
        /// </summary>
        private RalnoRa.Framework.MessageResult AskForCashierClosingIfBlindConfigWasDisabled()
        {
            var blindCloseConfigOld = new BlindCloseConfig
            {
                SecondaryId = _terminal.DefaultAccountId.ToString()
            };
            _configProvider.Get(blindCloseConfigOld);

            if (_terminal.DefaultAccountId == 0 || blindCloseConfigOld.Active)
            {
                // Then the behaviour (normal close) follows bellow
                return RalnoRa.Framework.MessageResult.Cancel;
            }

            return RalnoRa.BusinessAccountFlow.BlindClosing.BlindCashierClosingHelper.AskForCashierClosingIfBlindConfigWasDisabled(
                new BlindCloseConfig
                {
                    SecondaryId = _terminal.DefaultAccountId.ToString(),
                    Active = ckBlind.Active
                },
                this.BlindCloseActive,
                ShowCashierClosing
            );
        }
        
        // The box is read when the terminal is saved (StartWithTables); activating it changes nothing else.
        private void OnChkStartWithTablesActivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the cashier closing form and calls Run after ShowAll, so the form is visible while
        /// Run executes.
        /// </summary>
        private void ShowCashierClosing()
        {
            var cashierClosingUi = new CashierClosingUI(this, Language.Translate(10168), null, null, false);
            cashierClosingUi.ShowAll();
            cashierClosingUi.Run();
        }
    }
}
