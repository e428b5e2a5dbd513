/*
 * Builds the modal customer-maintenance window and holds the logic behind its customer statement
 * and Qero subscription buttons. The constructor creates the data providers, builds the widgets
 * through MyBuild, wires navigation, keyboard and link handlers, loads the entity types and
 * country lists, and prepares the contact, address and history grids. The statement button asks
 * for a date range and hands it to a BackgroundWorker. The worker writes two PDF reports into a
 * Reports folder, and the completion handler then emails them. The Qero button reloads the
 * customer from the number entry, registers the customer as a subscriber, saves the flag and can
 * carry local loyalty points over.
 */
namespace XRest;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Gtk;
using HollyLibrary;
using RalnoRa.Loyalty_Processor;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

public partial class CustomerUI : Gtk.Window {
    /// <summary>
    /// Field initializers run before the constructor body, so both provider lookups happen each
    /// time a window is created.
    /// </summary>
    private EntityTypes _customerType = new EntityTypesProvider().Get(0);
    private int _defaultDeliveryRegionID = new DeliveryProvider().DeliveryConfigSelect(1).DefaultDeliveryRegion;

    /// <summary>
    /// Field setup, MyBuild and the widget wiring must happen in this order, because every handler
    /// below refers to widgets that exist only once MyBuild has run.
    /// </summary>
    public CustomerUI(Gtk.Window parent)
        : base(Gtk.WindowType.Toplevel)  {
        {
            _entityProvider = new();
            _entityAddressProvider = new();
            // The ledger provider is built from a factory, and its instance is reached through
            // Value when Qero points are integrated.
            _pointsLedgerProvider = new(() => {
                return new();
            });
            _priceTableManager = new();
            _priceTableList = _priceTableManager.GetAllPriceTableHeadersList();
            _sensitiveEntityDataDictionary = new();
            _sensitiveCustomerContactDataDictionary = new();
            _currentUser = new();
            // _currentUser starts as an empty object and is replaced by the employee whose Id
            // matches GlobalEmployeeNumber; FirstOrDefault gives null when no employee matches.
            if (GlobalVars.GlobalListEmployee != null) {
                _currentUser = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
            }
            _creditLimitTypes = EnumExtensions.GetEnumValuesList<CreditLimitTypes>(typeof(CreditLimitTypes));
            // MyBuild runs before any widget below is configured or wired.
            MyBuild();
            parentWindow = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Decorated = false;
            this.TransientFor = parent;
            this.Modal = true;

            entryNumber.KeyReleaseEvent += EntryKeyPress;
            entryNumber.FocusOutEvent += EntryFocusOutHandler;
            // A new window opens on the next free customer number rather than on an existing
            // record.
            entryNumber.Text = GetNextFreeCustomerId();

            // Both arrow handlers capture this one variable, so each click starts from what the
            // entry currently holds. When GetActualCustomerNumber fails and the text is not a
            // plain integer, TryParse leaves the value at 0.
            int actualCustomerNumber = 0;
            leftSwitch.Clicked += (XDctrButtonWT a) =>
            {
                int value;
                if (GetActualCustomerNumber(entryNumber.Text, out value)) {
                    actualCustomerNumber = value;
                }
                else if (!int.TryParse(entryNumber.Text, out actualCustomerNumber)) {
                    // do nothing
                }

                // Stepping back stops at 1: with "5" the entry becomes 4 and that customer is
                // loaded, while with "1" the value drops to 0, fails the test and is put back to
                // 1.
                if (--actualCustomerNumber > 0) {
                    entryNumber.Text = GetCustomerFormattedNumber(actualCustomerNumber);
                    // Passing nulls runs the same lookup that typing a number triggers.
                    OnKeyIDTextInsert(null, null);
                }
                else {
                    ++actualCustomerNumber;
                }
            };

            rightSwitch.Clicked += (XDctrButtonWT a) =>
            {
                int value;
                if (GetActualCustomerNumber(entryNumber.Text, out value)) {
                    actualCustomerNumber = value;
                }
                else if (!int.TryParse(entryNumber.Text, out actualCustomerNumber)) {
                    // do nothing
                }

                // Stepping forward from unparseable text starts at 0, so the first click loads
                // customer 1.
                if (++actualCustomerNumber > 0) {
                    entryNumber.Text = GetCustomerFormattedNumber(actualCustomerNumber);
                    OnKeyIDTextInsert(null, null);
                }
            };

            // Integer format is used for the phone, fax and NIB entries, and Decimal for money,
            // points, discount and coordinates.
            entryPhone1.Format = EntryXD.FormatType.Integer;
            entryPhone2.Format = EntryXD.FormatType.Integer;
            entryFax1.Format = EntryXD.FormatType.Integer;
            entryFax2.Format = EntryXD.FormatType.Integer;
            entryMobilePhone1.Format = EntryXD.FormatType.Integer;
            entryMobilePhone2.Format = EntryXD.FormatType.Integer;
            entryNib.Format = EntryXD.FormatType.Integer;
            // Entries marked not editable only show values that the code fills in.
            entryNib.MaxLength = 21;
            entryBalance.Format = EntryXD.FormatType.Decimal;
            entryBalance.IsEditable = false;
            entryPoints.Format = EntryXD.FormatType.Decimal;
            entryPoints.IsEditable = false;
            _entryLimitCredit.Format = EntryXD.FormatType.Decimal;
            _entryDaysLimit.Format = EntryXD.FormatType.Integer;
            _entryLimitAlert.Format = EntryXD.FormatType.Decimal;
            entryLastPurchase.IsEditable = false;
            entryDiscount.Format = EntryXD.FormatType.Decimal;
            entryContactPhone.Format = EntryXD.FormatType.Integer;
            entryLatitude.Format = EntryXD.FormatType.Decimal;
            entryLongitude.Format = EntryXD.FormatType.Decimal;

            // Each text field opens the on-screen keyboard when it gets focus.
            entryNumber.FocusInEvent += ActivateKeyboard;
            entryName.FocusInEvent += ActivateKeyboard;
            entryState.FocusInEvent += ActivateKeyboard;
            entryNeighborhood.FocusInEvent += ActivateKeyboard;
            _entryLimitCredit.FocusInEvent += ActivateKeyboard;
            _entryDaysLimit.FocusInEvent += ActivateKeyboard;
            _entryLimitAlert.FocusInEvent += ActivateKeyboard;
            entryPostalCode.FocusInEvent += ActivateKeyboard;
            entryNif.FocusInEvent += ActivateKeyboard;
            entryPhone1.FocusInEvent += ActivateKeyboard;
            entryPhone2.FocusInEvent += ActivateKeyboard;
            entryFax1.FocusInEvent += ActivateKeyboard;
            entryFax2.FocusInEvent += ActivateKeyboard;
            entryMobilePhone1.FocusInEvent += ActivateKeyboard;
            entryMobilePhone2.FocusInEvent += ActivateKeyboard;
            entryEmail1.FocusInEvent += ActivateKeyboard;
            entryEmail2.FocusInEvent += ActivateKeyboard;
            entryNib.FocusInEvent += ActivateKeyboard;
            entryLastPurchase.FocusInEvent += ActivateKeyboard;
            entryBalance.FocusInEvent += ActivateKeyboard;
            entryDiscount.FocusInEvent += ActivateKeyboard;

            entryContactName.FocusInEvent += ActivateKeyboard;
            entryContactPhone.FocusInEvent += ActivateKeyboard;
            entryContactEmail.FocusInEvent += ActivateKeyboard;

            entryLatitude.FocusInEvent += ActivateKeyboard;
            entryLongitude.FocusInEvent += ActivateKeyboard;

            entryAddress.FocusInEvent += ActivateKeyboard;

            //------------
            //Morada
            //------------
            entryAddress2.FocusInEvent += ActivateKeyboard;

            //------------
            //PortNumber
            //------------
            entryPortNumber.FocusInEvent += ActivateKeyboard;

            //------------
            //Observações
            //------------
            textViewObservations.FocusInEvent += ActivateKeyboard;

            //-----------------
            //Web Site password
            //-----------------
            entryPassword.FocusInEvent += ActivateKeyboard;

            //-----------------
            //Web Site
            //-----------------
            entryWebSite.FocusInEvent += ActivateKeyboard;

            //-----------------
            //FaceBook
            //-----------------
            entryFaceBook.FocusInEvent += ActivateKeyboard;

            //-----------------
            //LinkedIn
            //-----------------
            entryLinkedIn.FocusInEvent += ActivateKeyboard;

            //-----------------
            //Skype
            //-----------------
            entrySkype.FocusInEvent += ActivateKeyboard;

            //-----------------
            //HoldingTaxAmount
            //-----------------
            entryHoldingTaxAmount.FocusInEvent += ActivateKeyboard;

            //-----------------
            //CustomerCard
            //-----------------
            entryCustomerCardNumber.FocusInEvent += ActivateKeyboard;
            entryCustomerCardExpirationDate.FocusInEvent += ActivateKeyboard;
            entryCustomerCard.FocusInEvent += ActivateKeyboard;
            entryCarrierDescription.FocusInEvent += ActivateKeyboard;
            entryIdentificationNumber.FocusInEvent += ActivateKeyboard;
            entryCity.FocusInEvent += ActivateKeyboard;


            //-----------------
            //Customer Contact
            //-----------------
            entryCustomerContactName.FocusInEvent += ActivateKeyboard;
            entryCustomerContactAddress.FocusInEvent += ActivateKeyboard;
            entryCustomerContactMobilePhone1.FocusInEvent += ActivateKeyboard;
            entryCustomerContactMobilePhone2.FocusInEvent += ActivateKeyboard;
            entryCustomerContactMobilePhone3.FocusInEvent += ActivateKeyboard;
            entryCustomerContactEmail1.FocusInEvent += ActivateKeyboard;
            entryCustomerContactEmail2.FocusInEvent += ActivateKeyboard;
            entryCustomerContactEmail3.FocusInEvent += ActivateKeyboard;
            textviewCustomerContactObs.FocusInEvent += ActivateKeyboard;
            entryCustomerContactPostalCode.FocusInEvent += ActivateKeyboard;
            entryCustomerContactState.FocusInEvent += ActivateKeyboard;
            entryCustomerContactPosition.FocusInEvent += ActivateKeyboard;
            entryCustomerContactTitle.FocusInEvent += ActivateKeyboard;
            entryCustomerContactFacebook.FocusInEvent += ActivateKeyboard;
            entryCustomerContactSkype.FocusInEvent += ActivateKeyboard;
            entryContactContactLinkedIn.FocusInEvent += ActivateKeyboard;

            entryComplement.FocusInEvent += ActivateKeyboard;
            entryReference.FocusInEvent += ActivateKeyboard;
            textviewHistoryObs.FocusInEvent += ActivateKeyboard;


            // ComboBox SalesMan
            cbSalesMan.Changed += delegate
            {
                // The combo row index is used directly as an index into GlobalListEmployee, so the
                // rows must be in the same order as that list. A negative Active value means no
                // selection and is ignored.
                if (cbSalesMan.Active >= 0) {
                    txSalesMan.Text = GlobalVars.GlobalListEmployee[cbSalesMan.Active].Id.ToString();
                }
            };
            txSalesMan.KeyReleaseEvent += delegate(object o, Gtk.KeyReleaseEventArgs args)
            {
                // Only Return or keypad Enter triggers the lookup by typed employee Id.
                if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter) {
                    if (GlobalVars.GlobalListEmployee != null) {
                        int employeeId;
                        if (int.TryParse(txSalesMan.Text, out employeeId)) {
                            // FindIndex returns -1 for an unknown Id. That clears the combo
                            // selection, and the Changed handler then skips the update.
                            int index = GlobalVars.GlobalListEmployee.FindIndex(delegate(UserBE e)
                            {
                                return (e.Id == employeeId);
                            });

                            cbSalesMan.Active = index;
                        }
                    }
                }
            };

            // WEB SITE BUTTONS**************************************

            webSiteBt.Clicked += (XDctrButtonWT a) => OpenWebSite(entryWebSite.Text);
            // Each link button opens whatever text its entry holds at the moment of the click.
            facebookBt.Clicked += (XDctrButtonWT a) => OpenWebSite(entryFaceBook.Text);
            linkedInBt.Clicked += (XDctrButtonWT a) => OpenWebSite(entryLinkedIn.Text);
            coordinatesBt.Clicked += OpenBrowser;
            // The email button passes empty subject and body arguments.
            contactEmailBt.Clicked += (XDctrButtonWT a) => OpenEmailSender(entryContactEmail.Text, "", "");

            // *********************************************************
        }

        // buttons

        btExtract.Clicked += OnButtonExtractClicked;
        // Closing the window goes through onDeleteEvent.
        DeleteEvent += onDeleteEvent;

        // The Qero handler is attached only if Qero is active when the window is built.
        if (GlobalVars.IsQeroActive) {
            btQeroSubscriberClient.Clicked += OnButtonQeroSubscriberClientClicked;
        }

        RalnoRa.Data.XConfigMemoryHelper xconfigProvider = new RalnoRa.Data.XConfigMemoryHelper();
        // The configuration is loaded by the ID in IniFile; when holding tax is off, its checkbox
        // and amount entry are disabled.
        _xconfig = xconfigProvider.Get(IniFile.ConfigID);

        if (!_xconfig.HoldingTax) {
            cbHoldingTax.Sensitive = false;
            entryHoldingTaxAmount.Sensitive = false;
        }
        // Entity types are loaded before the entries are enabled.
        FillEntitiesTypes();
        EnableDisableEntrys(true);

        ShowAll();
        // Country names are added to the dictionary and to both combos in the same enumeration
        // order, so combo rows and dictionary entries line up. Dictionary.Add throws if a key is
        // already present.
        if (countryList == null) {
            countryList = new Dictionary<string, string>();
        }
        foreach (KeyValuePair<string, string> keyValuePair in Localization.GetISO31661Alpha2()) {
            countryList.Add(keyValuePair.Key, keyValuePair.Value);
            cbCountry.AppendText(keyValuePair.Value);
            cbEntityAddressCountry.AppendText(keyValuePair.Value);
        }
        // Both country combos start at the same position from Localization.
        cbCountry.Active = Localization.GetCountryPosition();
        cbEntityAddressCountry.Active = Localization.GetCountryPosition();
        // The contact, address and history sections each start disabled, with a new grid and
        // cleared entries, until a record is picked.
        EnableContactEntrys(false);
        CreateCustomerContactGrid();
        CleanContactEntrys();
        EnableEntityAddressEntrys(false);
        EnableEntityAddressButtons(false);
        CreateEntityAddressGrid();
        CleanEntityAddressEntrys();
        EnableHistoryEntrys(false);
        CreateHistoryGrid();
        CleanHistoryEntrys();

        // The screen mode is compared after trimming and upper-casing, so "fullscreen" also
        // matches.
        if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN") {
            Fullscreen();
        }

        // Sensitive-data indicators are set up last, once all widgets exist.
        RaiseSensitiveDataConfig();
    }

    /// <summary>
    /// Each entry of _sensitiveEntityDataDictionary maps a property name to an indicator widget and
    /// its field widgets. Here only the indicator is handled: its visibility follows
    /// _sensitiveDataIsVisible, and its level is read from the Entity sensitivity settings only
    /// when it is visible and settings exist.
    /// </summary>
    private void RaiseSensitiveDataConfig() {
        SensitiveData sensitiveData = SensitiveDataManager.GetData(typeof(Entity));
        foreach (KeyValuePair<string, Tuple<SensitiveDataWT, List<Gtk.Widget>>> entityDictionary in _sensitiveEntityDataDictionary) {
            entityDictionary.Value.Item1.Visible = _sensitiveDataIsVisible;
            if (_sensitiveDataIsVisible && sensitiveData != null) {
                entityDictionary.Value.Item1.LevelStatus = sensitiveData.GetSensitiveLevel(entityDictionary.Key);
            }
        }
    }

    private void RaiseCustomerSensitiveData() {
        foreach (KeyValuePair<string, Tuple<SensitiveDataWT, List<Gtk.Widget>>> entityDictionary in _sensitiveEntityDataDictionary) {
            // A field is masked only when a customer is loaded and its property is marked
            // sensitive for Entity; with no customer, every field is shown and enabled.
            bool flag = customer != null && SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), entityDictionary.Key);
            foreach (Gtk.Widget widget in entityDictionary.Value.Item2) {
                // EntityType widgets keep their Sensitive state and only have their content
                // hidden.
                if (entityDictionary.Key != "EntityType") {
                    widget.Sensitive = !flag;
                }

                // The matching uses the exact runtime type, so a subclass of any listed widget
                // type falls through every branch and is not hidden.
                if (widget.GetType().Equals(typeof(EntryXD))) {
                    (widget as EntryXD).Visibility = !flag;
                }
                else if (widget.GetType().Equals(typeof(Gtk.ComboBox)) && (widget as Gtk.ComboBox).Child != null) {
                    ((widget as Gtk.ComboBox).Child as Gtk.CellView).ChildVisible = !flag;
                }
                else if (widget.GetType().Equals(typeof(Gtk.TextView))) {
                    (widget as Gtk.TextView).ChildVisible = !flag;
                }
                else if (widget.GetType().Equals(typeof(Gtk.CheckButton))) {
                    (widget as Gtk.CheckButton).ChildVisible = !flag;
                }
                else if (widget.GetType().Equals(typeof(HDateEdit))) {
                    (widget as HDateEdit).ChildVisible = !flag;
                }
                else if (widget.GetType().Equals(typeof(Gtk.Image))) {
                    (widget as Gtk.Image).ChildVisible = !flag;
                }
            }
        }
    }

    /// <summary>
    /// The combo's cell layout and model are rebuilt from scratch, so calling this again does not
    /// stack renderers or rows. Errors are logged and swallowed, which leaves the combo as far as
    /// it got.
    /// </summary>
    private void FillEntitiesTypes() {
        try {
            cbEntitiesTypes.Clear();

            Gtk.CellRendererText cell = new Gtk.CellRendererText();

            cbEntitiesTypes.PackStart(cell, false);
            // A single text renderer shows column 0 of a one-column string store.
            cbEntitiesTypes.AddAttribute(cell, "text", 0);

            Gtk.ListStore store = new Gtk.ListStore(typeof(string));
            cbEntitiesTypes.Model = store;

            var entityTypesProvider = new RalnoRa.Data.EntityTypesProvider();
            entitiesTypes = entityTypesProvider.GetAll();

            // Store rows are appended in the order of entitiesTypes, so the combo index matches
            // the list index.
            if (entitiesTypes != null) {
                foreach (var et in entitiesTypes) {
                    store.AppendValues(et.Description);
                }
            }
            else {
                // When the provider returns null, entitiesTypes becomes one type with Id 0 and a
                // translated description; no row is added to the store in this case.
                entitiesTypes = new List<EntityTypes> { new EntityTypes() { Id = 0, Description = Localization.Language.Translate(4235) } };
            }

            // The first row is selected when there is one.
            cbEntitiesTypes.Active = 0;        
        }
        catch (Exception e) {
            Log.Write(e);
        }
    }

    /// <summary>
    /// The list always starts with the two fixed entries, Id 0 and Id 1, and then adds each
    /// registered broker whose Config exists and is Active.
    /// </summary>
    private void FillFeapBrokers() {
        _feapBrokers = new(){
            new(0, -1, "Nenhum"),
            new(1, -1, "Genérico CIUS - PT")
        };
        foreach (IFEAPBroker broker in PublicEntitiesDocumentSubmissionManager.FEAPBrokers) {
            if (broker.Config != null && broker.Config.Active) {
                _feapBrokers.Add(new(broker.Id, -1, broker.Name));
            }
        }
    }

    /// <summary>
    /// Requires a loaded customer; otherwise a warning is shown and nothing happens.
    /// </summary>
    protected void OnButtonExtractClicked(XDctrButtonWT button) {
        if (customer == null) {
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(43610), Localization.Language.Translate(10423));
            return;
        }
        try {
            // Reports are written to a Reports folder under the application binary folder, which
            // is created when it is missing.
            string text = System.IO.Path.Combine(Constant.GlobalApplicationBinaryFolder, "Reports");
            if (!Directory.Exists(text)) {
                Directory.CreateDirectory(text);
            }
            // Both base paths end in the customer KeyId. Files with and without the .pdf suffix
            // are deleted first, so nothing from an earlier run can be emailed.
            extractFileName = System.IO.Path.Combine(text, "Extrato-Cliente-N-" + customer.KeyId);
            liquidationWarningFileName = System.IO.Path.Combine(text, "AVencimento-Cliente-N-" + customer.KeyId);
            if (File.Exists(liquidationWarningFileName + ".pdf")) {
                File.Delete(liquidationWarningFileName + ".pdf");
            }
            if (File.Exists(liquidationWarningFileName)) {
                File.Delete(liquidationWarningFileName);
            }
            if (File.Exists(extractFileName + ".pdf")) {
                File.Delete(extractFileName + ".pdf");
            }
            if (File.Exists(extractFileName)) {
                File.Delete(extractFileName);
            }

            // The date dialog opens with a range from a fixed starting date up to now; the user
            // may change both ends.
            DateTime inicialDate = new DateTime(2012, 1, 1);
            DateTime finalDate = DateTime.Now;
            DateRequestUI dateRequestUI = new DateRequestUI(this, inicialDate, finalDate, false);
            // Once the range is confirmed, report generation moves to a background worker and a
            // spinner covers the wait. The dates are passed as an object array, start date first.
            dateRequestUI.Executed += (DateTime inicialDate, DateTime finalDate) =>
            {
                ShowSpinWindow(" " + Localization.Language.Translate(43368) + " ");
                BackgroundWorker dispatch = new BackgroundWorker();
                dispatch.DoWork += CreateReportsDoWork;
                dispatch.RunWorkerCompleted += CreateReportsWorkerCompleted;
                dispatch.RunWorkerAsync(new object[] { inicialDate, finalDate });
            };
            dateRequestUI.ShowAll();
        }
        catch (Exception ex) {
            Log.Write(ex);
            MessageDG.ShowError(this, string.Empty, ex.Message);
        }
    }

    /// <summary>
    /// Runs on the worker thread. Any exception thrown here, including the ReportException, reaches
    /// the completion handler through args.Error instead of crashing.
    /// </summary>
    private void CreateReportsDoWork(object sender, DoWorkEventArgs e) {
        object[] arguments = e.Argument as object[];
        if (arguments == null) {
            return;
        }

        // Both array items must be DateTime values or the work ends silently, which the completion
        // handler then treats as success.
        if (!(arguments[0] is DateTime inicialDate) || !(arguments[1] is DateTime finalDate)) {
            return;
        }

        // The customer KeyId is embedded with single quotes doubled; a null KeyId is turned into
        // an empty string first.
        string cmCountSql = "SELECT count( id ) FROM CheckingAccountCustomers WHERE customerkeyid = '" + (customer.KeyId ?? string.Empty).Replace("'", "''") + "';";
        // A count that cannot be parsed is treated the same as zero movements, and both stop with
        // an error.
        if (!int.TryParse(Db.CurrentDatabase.GetDataRow(cmCountSql)[0].ToString(), out int movementCount) || movementCount <= 0) {
            throw new XRest.Exceptions.ReportException("Não foram encontrados documentos na Conta Corrente");
        }

        // Label updates go through Gtk.Application.Invoke because this code runs off the GTK main
        // thread.
        Gtk.Application.Invoke(delegate
        {
            spinWinLabel.Text = " " + Localization.Language.Translate(43362) + " \n...";
        });
        // The due-date warning and the statement are each written to their base path plus ".pdf".
        LiquidationWarningDG.PrintLiquidationWarning(customer, inicialDate, finalDate, true, true, false, liquidationWarningFileName + ".pdf", true);
        ManualCACustomerUI.PrintExtract(inicialDate, finalDate, customer, true, false, extractFileName + ".pdf", true);
        Gtk.Application.Invoke(delegate
        {
            spinWinLabel.Text = " " + Localization.Language.Translate(43365) + "...";
        });
    }

    /// <summary>
    /// Runs after the worker ends. Without an error, the statement is emailed for the current
    /// customer.
    /// </summary>
    void CreateReportsWorkerCompleted(object o, RunWorkerCompletedEventArgs args) {
        HideSpinWindow();
        if (args.Error == null) {
            SendEmail(customer);
            return;
        }

        // The exception message is shown when present; otherwise a translated generic text is
        // used.
        string errorMessage = Localization.Language.Translate(43369);
        if (args.Error != null && !string.IsNullOrEmpty(args.Error.Message)) {
            errorMessage = args.Error.Message;
        }
        Gtk.Application.Invoke(delegate
        {
            MessageDG.ShowError(this, Constant.ApplicationName, errorMessage);
        });
    }

    private void OnButtonQeroSubscriberClientClicked(XDctrButtonWT button) {
        // Adds the configured prefix when the number lacks it, checked without regard to case:
        // with prefix "c" and entry "12" the entry becomes "C12".
        if (IniFile.CustomersPrefix.Trim() != "" && !entryNumber.Text.Trim().ToUpper().StartsWith(IniFile.CustomersPrefix.Trim().ToUpper())) {
            entryNumber.Text = IniFile.CustomersPrefix.Trim().ToUpper() + entryNumber.Text.Trim().ToUpper();
        }

        // This reloads and replaces the customer field with what is stored under that number, so
        // unsaved edits are not part of it.
        customer = _entityProvider.Get(entryNumber.Text);

        if (customer == null) {
            MessageDispatcher.ViewMessage("Qero", "Grave primeiro o cliente, só depois pode ativar a subscrição.");
            return;
        }

        // An existing subscription stops here with a message and no remote call.
        if (customer.QeroSubscriber) {
            MessageDispatcher.ViewMessage("Qero", "O cliente já tem subscrição Qero ativa.");
            return;
        }

        if (GlobalVars.IsQeroActive) {
            try {
                if (MessageDispatcher.Show("Deseja ativar a subscrição Qero para o atual cliente?", "Subscrição Qero", MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes) {
                    var qeroManager = new QeroManager();

                    // Only a non-null result from CreateSubscriber counts as success; after that
                    // the flag and date are set and saved locally.
                    if (qeroManager.CreateSubscriber(customer) != null) {
                        customer.QeroSubscriber = true;
                        customer.QeroSubscriptionDate = DateTime.Now;

                        var result = true;
                        try {
                            _entityProvider.UpdateQeroSubscriberEntity(customer);
                            DataOperationsManager.OnUpdate(customer);
                            GlobalVars.AddEntityToMemory(customer);
                        }
                        catch (Exception ex) {
                            Log.Write(ex.Message);
                            result = false;
                        }


                        // If saving fails, the flag is set back to false and the button again
                        // offers activation.
                        if (result == false) {
                            customer.QeroSubscriber = false;
                            btQeroSubscriberClient.Text = "Ativar Qero";
                        }
                        else {
                            try {
                                // Local points are read as of now and converted to an integer.
                                int points = Convert.ToInt32(_pointsLedgerProvider.Value.GetEntityPoints(customer.KeyId, DateTime.Now));
                                if (GlobalVars.GlobalQeroSettings.IntegrateLocalPoints && points > 0) {
                                    DateTime date = DateTime.Now;
                                    // Validity is the day count from now to the same date two
                                    // years on, 730 or 731 depending on whether a leap day falls
                                    // in that span.
                                    int validity = date.AddYears(2).Subtract(date).Days;
                                    // Points are moved only when integration is enabled and the
                                    // balance is positive, keyed by MobilePhone1; a failure is
                                    // logged and does not undo the subscription.
                                    qeroManager.SetPointsManually(customer.MobilePhone1, points, LoyaltyPointMovementType.Add, LoyaltyManualPointMovementReason.Integration, validity);
                                }
                            }
                            catch (Exception ex) {
                                Log.Write(ex);
                            }

                            btQeroSubscriberClient.Text = "Qero";
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.Write(ex.Message);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Atenção", ex.Message);
            }
        }
    }

    /// <summary>
    /// Fills the mailing template's placeholders and sends on a new thread, so the UI is not
    /// blocked.
    /// </summary>
    private void SendEmail(Entity customer) {
        HtmlMailingEngine htmlMailingEngine = new(FunctionsMailling.NewPublicDocumentValidation, null);
        htmlMailingEngine.AddMessageParameter("[DOCUMENT_DESCRIPTION]", Localization.Language.Translate(43372));
        // The customer name comes from the customer parameter, so the message shows the
        // statement's customer.
        htmlMailingEngine.AddMessageParameter("[CUSTOMER_NAME]", customer.Name);
        Thread thread = new Thread(SendEmailWorker);
        // SendEmailWorker receives a two-item array holding the customer first and the engine
        // second.
        thread.Start(new object[2]
        {
            customer,
            htmlMailingEngine
        });
    }
}
