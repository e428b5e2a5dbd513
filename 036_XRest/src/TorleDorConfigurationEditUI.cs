/*
 * Shows a modal form for editing a connection configuration: credentials, terminal, employee, two
 * payment types, fee settings and a product SKU. The constructor works on a clone of the passed
 * configuration, or on a new one, then builds the controls. Each combo box is filled from a global
 * list that is copied into a field, so a combo's selected index also indexes that field. On OK,
 * the form checks input locally, copies the controls into the configuration, checks the
 * credentials asynchronously through the service, then saves. Processed holds the save result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Utils;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Entities.Constants;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Service.TorleDor;

namespace XRest
{
	public class TorleDorConfigurationEditUI : CommonFormUI
	{
        private ComboBoxXD _cbConnectionTerminal;
        private ComboBoxXD _cbEmployeeId;
        private Gtk.Entry _entryBusinessId;
        private Gtk.Entry _entryBusinessName;
        private Gtk.Entry _entryConnectionUsername;
        private Gtk.Entry _entryConnectionPassword;
        private Gtk.Entry _entryProductSku;
        private Gtk.Label _labelProductDescription;
        private ComboBoxXD _cbPaymentType;
        private ComboBoxXD _cbPaymentTypeForCheckingAccount;
        /// <summary>
        /// These four lists run parallel to the combos' item lists. UpdateConfigurationObject turns
        /// a combo's Active index back into an Id through them, so their order must match the order
        /// in which descriptions were passed to ModifyList.
        /// </summary>
        private List<PaymentTypeBE> _paymentTypesStandard;
        private List<PaymentTypeBE> _paymentTypesCheckingAccount;
        private List<UserBE> _employees;
        private List<TerminalIdentification> _terminals;

        /// <summary>
        /// Assigned only from the Save result. It keeps its previous value (initially false) when
        /// validation fails, the credential check fails, or an exception escapes before Save.
        /// </summary>
        public bool Processed { get; private set; }
        /// <summary>
        /// The object the whole form reads defaults from and writes edits into. The fee sub-dialogs
        /// also copy their accepted changes into its PaymentFeesConfiguration, so nothing reaches
        /// storage until Save on OK.
        /// </summary>
        private readonly TorleDorConfiguration _credentialsConfig;

        public TorleDorConfigurationEditUI(Gtk.Window parentForm, TorleDorConfiguration credentialsConfig = null) : base(parentForm, 550, 680, "XD Pay", "XD Pay")
		{   
			// With no argument a fresh configuration is created; otherwise the form edits what
			// Clone returns, so the caller's reference is not the object UpdateConfigurationObject
			// writes to.
			if (credentialsConfig == null)
            {
                _credentialsConfig = new TorleDorConfiguration(true);
            }
            else
            {
                _credentialsConfig = (TorleDorConfiguration) credentialsConfig.Clone();
            }

            // MyBuild packs its layout into Content, so the base form setup must run first.
            Initialize(FormType.OkCancelForm, true);
			MyBuild();
            Run();
        }

        private void MyBuild()
        {
            var mainVbox = new VBox();

            var labelWidth = ViewUtils.scale(140);
            var cbWidth = ViewUtils.scale(220);

            // Each combo is created before its Load method runs, because loading fills that
            // field's list and sets its Active index.
            _cbConnectionTerminal = BuildCombobox(mainVbox, labelWidth, cbWidth, 4029);

            LoadTerminals();

            _cbEmployeeId = BuildCombobox(mainVbox, labelWidth, cbWidth, 20040);

            LoadEmployees();

            // Returns the VBox inside the payment-types frame. The product rows are then packed
            // into that frame, below the two payment type rows.
            var paymentTypesMainVbox = BuildPaymentTypes(mainVbox, labelWidth, cbWidth);

            BuildProductControls(paymentTypesMainVbox, labelWidth, cbWidth);

            BuildLabelEntry(mainVbox, labelWidth, 103, _credentialsConfig.Username, out _entryConnectionUsername);

            // The overload without a container returns the label and entry loose, so the password
            // row can also hold the visibility icon. Visibility false masks the typed characters.
            BuildLabelEntry(labelWidth, 66, _credentialsConfig.Password, out Gtk.Label labelPassword, out _entryConnectionPassword);
            _entryConnectionPassword.Visibility = false;

            // With VisibleWindow false the event box adds no visible window of its own, yet still
            // delivers button releases over the image. Each release toggles the password masking.
            var eventBoxVisiblePassword = new EventBox();
            eventBoxVisiblePassword.VisibleWindow = false;
            eventBoxVisiblePassword.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
            eventBoxVisiblePassword.ButtonReleaseEvent += EvConnectionPasswordVisibility_ButtonReleaseEvent;

            var hbox = new HBox();
            hbox.PackStart(labelPassword, false, false, 5);
            hbox.PackStart(_entryConnectionPassword, false, false, 5);
            hbox.PackStart(eventBoxVisiblePassword, false, false, 0);
            mainVbox.PackStart(hbox, false, false, 5);

            BuildLabelEntry(mainVbox, labelWidth, 35074, _credentialsConfig.BusinessId, out _entryBusinessId);
            BuildLabelEntry(mainVbox, labelWidth, 43025, _credentialsConfig.BusinessName, out _entryBusinessName);

            Content.Add(mainVbox);

            ShowAll();
        }

        private VBox BuildPaymentTypes(VBox mainVbox, int labelWidth, int cbWidth)
        {
            var paymentTypesMainVbox = new VBox();
            var frame = new Frame(Language.Translate(37791));
            SkinUtilsUI.Font.SetLabelFont(frame.Children[0] as Label);
            frame.Add(paymentTypesMainVbox);
            mainVbox.PackStart(frame, true, true, 5);

            var mainHbox = new Gtk.HBox();

            // Passing a null VBox with an existing HBox puts the label and combo into that row, so
            // the config button can be appended after them.
            _cbPaymentType = BuildCombobox(null, labelWidth, cbWidth, 4061, mainHbox);
            BuildButton(mainHbox, 32, 32, "32x32.config.png", OnClickStandardPaymentFeeConfiguration);

            paymentTypesMainVbox.PackStart(mainHbox, false, false, 5);

            mainHbox = new Gtk.HBox();
            _cbPaymentTypeForCheckingAccount = BuildCombobox(null, labelWidth, cbWidth, 14150, mainHbox);
            BuildButton(mainHbox, 32, 32, "32x32.config.png", OnClickCheckingAccountPaymentFeeConfiguration);

            paymentTypesMainVbox.PackStart(mainHbox, false, false, 5);

            // Runs only after both payment combos exist, because it fills and selects both.
            LoadPaymentsTypes();

            return paymentTypesMainVbox;
        }

        private void BuildButton(HBox hBox, int width, int height, string icon, XDctrButtonWT.XDctrButtonClickedEventHandler onClick)
        {
            var button = new XDctrButtonWT(ResourceManagerUtil.GetPixbuf(icon)) { WidthRequest = width, HeightRequest = height };
            button.Sensitive = true;

            hBox.PackStart(button, false, false, 5);

            if (onClick != null)
            {
                button.Clicked += onClick;
            }
        }

        /// <summary>
        /// When vBox is null the row is returned unattached and the caller packs it, as
        /// BuildProductControls does after appending the search button.
        /// </summary>
        private HBox BuildLabelEntry(VBox vBox, int labelWidth, int translationId, string defaultValue, out Entry entry)
        {
            BuildLabelEntry(labelWidth, translationId, defaultValue, out Label label, out entry);
            var hboxPassword = new HBox();
            hboxPassword.PackStart(label, false, false, 5);
            hboxPassword.PackStart(entry, false, false, 5);
            vBox?.PackStart(hboxPassword, false, false, 5);

            return hboxPassword;
        }

        private void BuildLabelEntry(int labelWidth, int translationId, string defaultValue, out Label label, out Entry entry)
        {
            label = BuildLabel(labelWidth, translationId);

            entry = new Entry();
            entry.Text = defaultValue;
        }

        private static Gtk.Label BuildLabel(int labelWidth, int translationId)
        {
            var label = new Label(Language.Translate(translationId)) { WidthRequest = labelWidth, Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(label);
            return label;
        }

        void EvConnectionPasswordVisibility_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            _entryConnectionPassword.Visibility = !_entryConnectionPassword.Visibility;
        }

        /// <summary>
        /// Runs as async void, so exceptions from saving are caught and shown here rather than
        /// propagated. The form is destroyed only when UpdateConfigurationAndSave returns true.
        /// Validation or credential failures return early and leave the form open for correction.
        /// </summary>
        public override async void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            if (!ValidateData())
            {
                return;
            }

            try
            {
                var result = await UpdateConfigurationAndSave();

                if (!result)
                {
                    return;
                }

                Destroy();
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                MessageDG.ShowExclamation(this, Language.Translate(63), exception.Message);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one message shows at
        /// a time. Business name is the only text field not required. A combo's Active is below
        /// zero when nothing is selected, which happens whenever the stored Id was not found while
        /// loading.
        /// </summary>
        private bool ValidateData()
        {
            if (string.IsNullOrEmpty(_entryConnectionUsername.Text?.Trim()))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(37992));
                return false;
            }

            if (string.IsNullOrEmpty(_entryConnectionPassword.Text?.Trim()))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(10490));
                return false;
            }

            if (string.IsNullOrEmpty(_entryBusinessId.Text?.Trim()))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(46637));
                return false;
            }

            if (_cbConnectionTerminal.Active < 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(43018));
                return false;
            }

            if (_cbEmployeeId.Active < 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(10170));
                return false;
            }

            if (_cbPaymentType.Active < 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(47158, 4061, 44714));
                return false;
            }

            if (_cbPaymentTypeForCheckingAccount.Active < 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(47158, 613, 44714));
                return false;
            }

            // The SKU is trimmed the same way UpdateConfigurationObject trims it, so the key
            // checked here is the key that gets stored.
            var productSku = _entryProductSku.Text?.Trim();

            if (string.IsNullOrWhiteSpace(productSku))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(42267));
                return false;
            }

            if (!GlobalVars.GlobalDictionaryItems.ContainsKey(productSku))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(43310, productSku));
                return false;
            }


            // The indexer cannot throw here, because ContainsKey was checked just above.
            ItemBE item = GlobalVars.GlobalDictionaryItems[productSku];

            if (item.ItemType != 23)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(47175, 47200));
                return false;
            }

            // KeyId is trimmed before the reserved-list lookup. The "|BR|" marker in the
            // translated message is turned into a line break for display.
            if (ItemBE.Reserved.ReservedItems.Contains(item.KeyId.Trim()))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(14214).Replace("|BR|", "\n"));
                return false;
            }

            return true;

        }

        /// <summary>
        /// The object is filled from the controls before the credentials are checked, because the
        /// service validates the configuration object itself rather than the raw input. The waiting
        /// dialog is cancelled on both return paths, and also when an exception escapes before the
        /// exception is passed on.
        /// </summary>
        private async Task<bool> UpdateConfigurationAndSave()
        {
            var processDialogToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(30511));
            try
            {
                UpdateConfigurationObject();

                var validCredentials = await ValidateCredentials(_credentialsConfig);

                if (!validCredentials)
                {
                    processDialogToken.Cancel();
                    return false;
                }

                // On a false result a message is shown and false is returned, which keeps the form
                // open. The waiting dialog is still cancelled first.
                Processed = DataOperationsManager.Save(new TorleDorConfigurationProvider(), _credentialsConfig, _credentialsConfig.IsNew);

                if (!Processed)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Constant.ApplicationName, Language.Translate(37889));
                }

                processDialogToken.Cancel();

                return Processed;
            }
            catch
            {
                processDialogToken.Cancel();
                throw;
            }
        }

        /// <summary>
        /// A combo with no selection leaves the previous Id on the object untouched. After
        /// ValidateData passes, every combo has a selection. Text values are trimmed, and a null
        /// Text stays null.
        /// </summary>
        private void UpdateConfigurationObject()
        {
            if (_cbConnectionTerminal.Active >= 0)
            {
                _credentialsConfig.Terminal = _terminals[_cbConnectionTerminal.Active].Id;
            }

            if (_cbEmployeeId.Active >= 0)
            {
                _credentialsConfig.EmployeeId = _employees[_cbEmployeeId.Active].Id;
            }

            _credentialsConfig.Username = _entryConnectionUsername.Text?.Trim();
            _credentialsConfig.Password = _entryConnectionPassword.Text?.Trim();

            _credentialsConfig.BusinessId = _entryBusinessId.Text?.Trim();
            _credentialsConfig.BusinessName = _entryBusinessName.Text?.Trim();

            if (_cbPaymentType.Active >= 0)
            {
                _credentialsConfig.StandardPaymentTypeId = _paymentTypesStandard[_cbPaymentType.Active].Id;
            }

            if (_cbPaymentTypeForCheckingAccount.Active >= 0)
            {
                _credentialsConfig.CheckingAccountPaymentTypeId = _paymentTypesCheckingAccount[_cbPaymentTypeForCheckingAccount.Active].Id;
            }

            _credentialsConfig.PaymentFeesConfiguration.ProductSku = _entryProductSku.Text?.Trim();
        }

        /// <summary>
        /// OnValidateCredentials is awaited on a service built with a null argument. Only Success
        /// returns true. GatewayError shows message 38138, and every other result falls through
        /// with the default 43015. Example: any result other than those two leaves message at
        /// 43015, shows it, and returns false.
        /// </summary>
        private async Task<bool> ValidateCredentials(TorleDorConfiguration config)
        {
            var connectionResult = await new TorleDorService(null).OnValidateCredentials(config);

            var message = 43015;

            switch (connectionResult)
            {
                case EnumTorleDorConnectionResult.Success:
                    return true;
                case EnumTorleDorConnectionResult.GatewayError:
                    message = 38138;
                    break;
            }

            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Constant.ApplicationName, Language.Translate(message));

            return false;
        }

        /// <summary>
        /// The global payment type list is split on SendToCheckingAccount, and both halves keep
        /// only entries whose PaymentMechanism is "OU". FindIndex gives -1 when the stored Id is
        /// absent, leaving no selection for ValidateData to report. Any exception is only logged,
        /// so the form still opens.
        /// </summary>
        private void LoadPaymentsTypes()
        {
            try
            {
                _paymentTypesStandard = new List<PaymentTypeBE>(GlobalVars.GlobalListPaymentType.FindAll(x => !x.SendToCheckingAccount && x.PaymentMechanism == "OU"));
                _cbPaymentType.ModifyList(_paymentTypesStandard.Select(x => x.Description).ToArray());
                _cbPaymentType.Active = _paymentTypesStandard.FindIndex(x => x.Id == _credentialsConfig.StandardPaymentTypeId);

                _paymentTypesCheckingAccount = new List<PaymentTypeBE>(GlobalVars.GlobalListPaymentType.FindAll(x => x.SendToCheckingAccount && x.PaymentMechanism == "OU"));
                _cbPaymentTypeForCheckingAccount.ModifyList(_paymentTypesCheckingAccount.Select(x => x.Description).ToArray());
                _cbPaymentTypeForCheckingAccount.Active = _paymentTypesCheckingAccount.FindIndex(x => x.Id == _credentialsConfig.CheckingAccountPaymentTypeId);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void LoadEmployees()
        {
            try
            {
                // A new list is built from the global one, so the indexes stay aligned with the
                // combo even if the global list changes later. The stored EmployeeId picks the
                // initial selection, or none on -1.
                _employees = new List<UserBE>(GlobalVars.GlobalListEmployee);
                _cbEmployeeId.ModifyList(_employees.Select(x => x.Name).ToArray());
                _cbEmployeeId.Active =_employees.FindIndex(x => x.Id == _credentialsConfig.EmployeeId);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void LoadTerminals()
        {
            try
            {
                // Terminals follow the same pattern: copy, show descriptions, select by the stored
                // Terminal Id, or select nothing when it is absent.
                _terminals = new List<TerminalIdentification>(GlobalVars.GlobalListTerminals);
                _cbConnectionTerminal.ModifyList(_terminals.Select(x => x.Description).ToArray());
                _cbConnectionTerminal.Active = _terminals.FindIndex(x => x.Id == _credentialsConfig.Terminal);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        /// <summary>
        /// HasEntry false limits the combo to listed items, which keeps Active a valid index into
        /// the parallel list. When mainHbox is supplied the label and combo join that row;
        /// otherwise a new row is made. A null mainVbox leaves the row for the caller to place.
        /// </summary>
        private ComboBoxXD BuildCombobox(VBox mainVbox, int labelWidth, int cbWidth, int translationId, HBox mainHbox = null)
        {
            if (mainHbox == null)
            {
                mainHbox = new Gtk.HBox();
            }
            var label = new Label(Language.Translate(translationId)) { WidthRequest = labelWidth, Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(label);

            var comboboxXd = new ComboBoxXD() { HasEntry = false, WidthRequest = cbWidth };

            mainHbox.PackStart(label, false, false, 5);
            mainHbox.PackStart(comboboxXd, false, false, 5);

            mainVbox?.PackStart(mainHbox, false, false, 5);

            return comboboxXd;
        }

        private void OnClickStandardPaymentFeeConfiguration(XDctrButtonWT button)
        {
            DisplayPaymentFeeConfiguration(_credentialsConfig.PaymentFeesConfiguration.StandardPaymentFeeConfiguration);
        }

        private void OnClickCheckingAccountPaymentFeeConfiguration(XDctrButtonWT button)
        {
            DisplayPaymentFeeConfiguration(_credentialsConfig.PaymentFeesConfiguration.CheckingAccountPaymentFeeConfiguration);
        }

        /// <summary>
        /// The sub-dialog edits a clone through its view model. Only a -5 result from Run copies
        /// the clone back with CopyFrom; any other result discards the edits. Accepted changes
        /// still live only in the form's configuration until OK saves it.
        /// </summary>
        private void DisplayPaymentFeeConfiguration(PaymentFeeConfiguration paymentFeeConfiguration)
        {
            try
            {
                var paymentFeeConfigurationClone = paymentFeeConfiguration.Clone();

                var ui = new PaymentFeeConfigurationView(new ViewModel.PaymentFeeConfigurationViewModel(paymentFeeConfigurationClone));

                if (ui.Run() == -5)
                {
                    paymentFeeConfiguration.CopyFrom(paymentFeeConfigurationClone);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void BuildProductControls(VBox vBox, int labelWidth, int entryWidth)
        {
            // The row is built unattached so the search button can be appended before the row is
            // packed into the frame.
            var hBox = BuildLabelEntry(null, labelWidth, 42922, _credentialsConfig.PaymentFeesConfiguration.ProductSku, out _entryProductSku);
            _entryProductSku.WidthRequest = entryWidth;

            // The description refreshes on focus-out and on Return or keypad Enter, not on every
            // keystroke.
            _entryProductSku.FocusOutEvent += OnProductSkuFocusOutEvent;
            _entryProductSku.KeyReleaseEvent += OnProductSkuReleaseEvent;

            BuildButton(hBox, 32, 32, "32x32.found.png", OnSearchProducts);

            vBox.PackStart(hBox, false, false, 5);

            hBox = new HBox();
            hBox.PackStart(BuildLabel(labelWidth, 44376), false, false, 5);
            _labelProductDescription = new Label() { WidthRequest = entryWidth, Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(_labelProductDescription);
            hBox.PackStart(_labelProductDescription, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);

            // Called once at build time, so a stored SKU shows its description as soon as the form
            // opens.
            LoadProduct();
        }

        private void OnProductSkuFocusOutEvent(object o, FocusOutEventArgs args)
        {
            LoadProduct();
        }

        /// <summary>
        /// An empty key from SelectItem means nothing was chosen, and the entry is left as it was.
        /// On a selection, the description comes straight from the search, without a LoadProduct
        /// lookup.
        /// </summary>
        private void OnSearchProducts(XDctrButtonWT button)
        {
            try
            {
                var itemSearch = new ItemSearchUI(WidgetUtil.GetActiveWindow(), "", false, false);
                var itemKey = itemSearch.SelectItem(out string productDescription);

                if (string.IsNullOrEmpty(itemKey))
                {
                    return;
                }

                _entryProductSku.Text = itemKey;
                _labelProductDescription.Text = productDescription;

            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void OnProductSkuReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            Gdk.Key key = args.Event.Key;

            if ((key == Gdk.Key.Return) || (key == Gdk.Key.KP_Enter))
            {
                LoadProduct();
            }
        }
        /// <summary>
        /// Trims the entry and looks it up in the global item dictionary. An empty or unknown SKU
        /// clears the description label rather than keeping the old one. For example, " A1 " is
        /// looked up as "A1". Errors are both shown and logged.
        /// </summary>
        private void LoadProduct()
        {
            try
            {
                var productSku = _entryProductSku.Text?.Trim();

                if (string.IsNullOrEmpty(productSku) || !GlobalVars.GlobalDictionaryItems.ContainsKey(productSku))
                {
                    _labelProductDescription.Text = string.Empty;
                    return;
                }

                var item = GlobalVars.GlobalDictionaryItems[productSku];
                _labelProductDescription.Text = item.Description;
            }
            catch (Exception exception)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(63), exception.Message);
                Log.Write(exception);
            }
        }
    }
}
