/*
 * Routes a set of point-of-sale commands from this widget to dialogs, business objects and shared
 * state. CONSUMOINTERNO builds an internal consumption request and hands the business object
 * callbacks that reach back into this widget, which refresh the grid and summary, set the customer
 * and run ENVIA or FECHA_CONTA_N. DIGIT drives a keypad entry buffer kept in GlobalVars. The line
 * commands (discount, delete, observation) act on the row selected in dataGridListView.
 * CUSTOMERSALES collects a date range and a customer range before opening a sales report. Most
 * methods read or change GlobalVars, documentController and mainWindow, so they depend on the
 * current board, employee and document already being set.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Autofac;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using IniFile = RalnoRa.Utils.IniFile;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Deletes every document line whose ItemKeyId equals "9016", using the given database for
        /// both steps.
        /// </summary>
        private void RemoveEntryPriceItems(DocumentBodyBO documentBodyBO, int boardNumber, int employeeNumber)
        {
            // ToList takes the matches before the loop starts, so the loop works on that snapshot
            // while the lines are being deleted.
            var idList = documentController.GetList().Where(x => x.ItemKeyId == "9016").ToList();

            var documentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);

            foreach (DocumentBodyBE documentBodyBE in idList)
            {
                // For each line, APAGA runs first with the board, employee, line and database, and
                // only then is the line deleted through the provider, with "tmpdocumentstables"
                // passed as the table argument.
                APAGA(boardNumber, employeeNumber, documentBodyBE, documentBodyBO.CurrentDb);
                documentProvider.DocumentBodyDelete(documentBodyBE, "tmpdocumentstables");
            }
        }

        /// <summary>
        /// Callback for InternalConsumption: reloads the grid from the controller's current list.
        /// </summary>
        private void UpdateGridCallback()
        {
            dataGridListView.ModifyList(documentController.GetList());
        }

        /// <summary>
        /// Callback for InternalConsumption: refreshes the summary through UpdateGridInformation
        /// with true.
        /// </summary>
        private void UpdateDocumentInformationSummaryCallback()
        {
            UpdateGridInformation(true);
        }

        private void SetCustomerCallback(Entity customer)
        {
            MainWindow.SetCustomer(customer);
        }

        /// <summary>
        /// Adapts ENVIA to the callback shape: it clones the current database, adds the terminal
        /// from IniFile and passes null as the last argument.
        /// </summary>
        private void EnviaCallback(int boardNumber, int userId, bool fromFconta, bool isExternalDevice)
        {
            ENVIA(Db.CurrentDatabase.Clone(), boardNumber, userId, fromFconta, isExternalDevice, IniFile.Terminal, null);
        }

        /// <summary>
        /// Adapts FECHA_CONTA_N to the callback shape by inserting IniFile.Terminal between the
        /// device flag and the payment mode id.
        /// </summary>
        private void FcontaCallback(int boardNumber, int userId, PaymentTypeBE ptype, bool isExternalDevice, int paymentModeId, Entity customer)
        {
            FECHA_CONTA_N(boardNumber, userId, ptype, isExternalDevice, IniFile.Terminal, paymentModeId, customer);
        }

        /// <summary>
        /// Returns true only when the business object accepts the data and Execute completes. It
        /// returns false when CanExecute refuses, or when an error is shown to the operator.
        /// </summary>
        public bool CONSUMOINTERNO(int boardNumber, int employeeNumber, bool externalFunction = false)
        {
            try
            {
                // The user is looked up by employee number. The customer is the entity whose KeyId
                // matches that user's ICCustomerKeyId. The document type comes from the configured
                // ICDocumentTypeId.
                LR_Business.InternalConsumptionData icStruct = default(LR_Business.InternalConsumptionData);
                icStruct.BoardNumber = boardNumber;
                icStruct.User = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == employeeNumber);
                icStruct.Customer = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == icStruct.User.ICCustomerKeyId);
                icStruct.DocumentType = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(o => o.Id == GlobalVars.GlobalXConfigBE.ICDocumentTypeId);
                // The global selected document type changes here, before CanExecute, so it keeps
                // this value even when the method later returns false.
                GlobalVars.GlobalSelectedDocumentTypeId = icStruct.DocumentType.Id;
                RalnoRa.Entities.PaymentTypeBE paymentTypeBE = null;
                // A configured id of zero or less means no fixed payment type, so the operator is
                // asked.
                if (GlobalVars.GlobalXConfigBE.ICPaymentTypeId > 0)
                    paymentTypeBE = GlobalVars.GlobalListPaymentType.SingleOrDefault(o => o.Id == GlobalVars.GlobalXConfigBE.ICPaymentTypeId);
                // Also reached when a configured id matches no payment type in the global list.
                if (paymentTypeBE == null)
                {
                    var paymentOptions = new PaymentMethodsUI(mainWindow, PaymentMethodsUI.ShowOptions.ShowAll);
                    paymentOptions.Modal = true;
                    ResponseType responseType = (ResponseType)paymentOptions.Run();
                    // If the dialog is not accepted, paymentTypeBE stays null and is stored in the
                    // request as null.
                    if (responseType == Gtk.ResponseType.Accept)
                    {
                        paymentTypeBE = GlobalVars.GlobalListPaymentType.SingleOrDefault(o => o.Id == paymentOptions.Return);
                    }
                }
                icStruct.PaymentType = paymentTypeBE;
                icStruct.IsExternalDevice = externalFunction;

                LR_Business.InternalConsumption internalConsumption = new LR_Business.InternalConsumption();
                // The controller and all five callbacks are registered before SetData and
                // CanExecute. This lets the business object update this widget's grid, summary and
                // customer, and run ENVIA or FECHA_CONTA_N.
                internalConsumption.SetupDocumentVisualization(documentController);
                internalConsumption.SetupDocumentInfoCallback(UpdateDocumentInformationSummaryCallback);
                internalConsumption.SetupUpdateGridCallback(UpdateGridCallback);
                internalConsumption.SetupSetCustomerCallback(SetCustomerCallback);
                internalConsumption.SetupEnviaCallback(EnviaCallback);
                internalConsumption.SetupFcontaCallback(FcontaCallback);

                internalConsumption.SetData(icStruct);
                if (!internalConsumption.CanExecute())
                {
                    return false;
                }
                internalConsumption.Execute();
                return true;
            }
            catch (Exception ex)
            {
                // When called as an external function, the exception goes to the caller instead of
                // a message box.
                if (externalFunction)
                    throw ex;

                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Toggles service tax. Disabling sets the rate to 0, recomputes the subtotal with 0 and
        /// resets the displayed total to TotalWithoutAdvance. Enabling reads the rate from the
        /// record returned by Get(1) and recomputes from totalPriceValue. Each branch shows its own
        /// info message, and both end by refreshing the grid information.
        /// </summary>
        private void CANCEL_SERVICE_TAX()
        {
            var SV = new XConfigMemoryHelper();
            if (GlobalVars.GlobalCalculateServiceTax)
            {
                GlobalVars.GlobalCalculateServiceTax = false;
                GlobalVars.GlobalServiceTax = 0;
                SetSubTotalAndServices(0, false, Db.CurrentDatabase);
                SetTotalValue(documentController.TotalWithoutAdvance);
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(12119));
            }
            else
            {
                GlobalVars.GlobalCalculateServiceTax = true;
                GlobalVars.GlobalServiceTax = SV.Get(1).ServiceTxtTax;
                SetSubTotalAndServices(totalPriceValue, true, Db.CurrentDatabase);
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(12120));
            }
            UpdateGridInformation();
        }

        public void XD_AVANCED_SUPPORT()
        {
            new XDFIXUI(mainWindow);
        }

        /// <summary>
        /// In demo mode a warning is shown and neither the order fetch nor the order request UI
        /// runs.
        /// </summary>
        public void DELIVERY_MANAGER()
        {
            if (SolroMex.IsDemo)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(38204));
                return;
            }

            DeliveryExtenderManager.GetNewOrders();
            DeliveryExtenderManager.OnShowOrderRequestUI();
        }

        /// <summary>
        /// Keypad handler. GlobalDigit collects keys, and GlobalBuffer keeps the displayed total
        /// from before typing started, so ENT can restore it.
        /// </summary>
        public void DIGIT(string parameter)
        {
            // An empty buffer means this is the first key since the last ENT, so the current total
            // is saved.
            if (string.IsNullOrEmpty(GlobalVars.GlobalBuffer))
                GlobalVars.GlobalBuffer = GetTotalValue();

            var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            // DEL drops the last character and does nothing on an empty entry. SPC adds a single
            // space, and only after at least one character.
            if (parameter.Equals("DEL"))
            {
                if (GlobalVars.GlobalDigit.Length > 0)
                    GlobalVars.GlobalDigit = GlobalVars.GlobalDigit.Substring(0, GlobalVars.GlobalDigit.Length - 1);
            }
            else if (parameter.Equals("SPC"))
            {
                if (GlobalVars.GlobalDigit.Length > 0 && !GlobalVars.GlobalDigit.Contains(" "))
                {
                    GlobalVars.GlobalDigit += " ";
                }
            }
            else if (parameter.Equals("ENT"))
            {
                SetTotalValue(GlobalVars.GlobalBuffer);
                // The entry is cleared only when SearchItem reports success; otherwise the typed
                // text stays for correction.
                if (mainWindow.commandReceiver.SearchItem(GlobalVars.GlobalDigit))
                {
                    GlobalVars.GlobalDigit = string.Empty;
                }
            }
            else if (parameter.Equals(",") || (parameter.Equals(".") && !GlobalVars.GlobalDigit.Contains(decimalSeparator)))
            {
                // The decimal key always inserts the culture's currency separator, at most once.
                // For example, with "," as separator, keys 1, 2, ".", 5 give "12,5".
                if (!GlobalVars.GlobalDigit.Contains(decimalSeparator))
                    GlobalVars.GlobalDigit += decimalSeparator;
            }
            else
                GlobalVars.GlobalDigit += parameter;

            // Every key except ENT shows the typed text in place of the total. ENT clears the
            // buffer so the next key captures the total again.
            if (!parameter.Equals("ENT"))
                SetTotalValue(GlobalVars.GlobalDigit);
            else
                GlobalVars.GlobalBuffer = string.Empty;
        }

        public void MESA_DISCO()
        {
            // Opens the dialog with an empty title and returns without waiting for it.
            SelectTableDiscoDG dialog = new SelectTableDiscoDG("", mainWindow, DialogFlags.DestroyWithParent);
            dialog.Show();
        }

        public void PAYMANY()
        {
            // Requires a logged-in employee (number above zero) before the multiple payments
            // dialog opens.
            if (GlobalVars.GlobalEmployeeNumber <= 0)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
                return;
            }
            Logger.Debug("{Method}:", nameof(PAYMANY));
            MultiplePaymentsDG dialog = new MultiplePaymentsDG("", mainWindow, Gtk.DialogFlags.DestroyWithParent);
            dialog.Show();
            Logger.Debug("{Method}:completed.", nameof(PAYMANY));
        }

        /// <summary>
        /// BLOCO and DBLOCO open the same card window, differing only in the Lock or Unlock
        /// function passed.
        /// </summary>
        public void BLOCO()
        {
            LockCardUI window = new LockCardUI(mainWindow, LockCardUI.LockingFunction.Lock);
            window.Show();
        }

        public void DBLOCO()
        {
            LockCardUI window = new LockCardUI(mainWindow, LockCardUI.LockingFunction.Unlock);
            window.Show();
        }

        /// <summary>
        /// Checks run in this order: board and employee, the DISCOUNT permission, a selected line,
        /// then the line's item type. Each failure shows its message and stops.
        /// </summary>
        public void LINE_DISCOUNT(int boardNumber, int employeeNumber)
        {
            if (!ValidateBoardEmployeeMessage(boardNumber, employeeNumber))
                return;
            if (!Function.ValidatePermission(employeeNumber, Permission.DISCOUNT))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
                return;
            }
            var documentSelected = dataGridListView.GetSelectedDocument();
            if (documentSelected == null)
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(12005));
                return;
            }

            // Cash-in and cash-out lines, and lines with item type 22 or 23, cannot take a line
            // discount.
            if (documentSelected != null
                && ((documentSelected.ItemType == (int)ItemType.CashIn || documentSelected.ItemType == (int)ItemType.CashOut)
                || (documentSelected.ItemType == 22 || documentSelected.ItemType == 23)))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(46789));
                return;
            }
            // The discount dialog opens in value mode and receives the board's shipping total and
            // the controller's service tax total.
            var discountDG = new DiscountDG(Language.Translate(14304), boardNumber, employeeNumber, 0, 0, mainWindow, DiscountType.Value, DocumentBodyBO.GetInstance().GetShippingTotal(boardNumber), documentController.TotalServiceTax);
            discountDG.ShowAll();
        }

        /// <summary>
        /// Uses the global board and employee. If no line is selected after the checks pass,
        /// nothing happens and no message is shown.
        /// </summary>
        public void APAGA_LINHA()
        {
            if (ValidateBoardEmployeeMessage(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
            {
                if (!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.DELETE_LINE))
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
                    return;
                }
                var documentSelected = dataGridListView.GetSelectedDocument();
                if (documentSelected != null)
                {
                    // The quantity on the main window is set to the selected line's quantity
                    // before APAGA is called with only the board and employee.
                    mainWindow.SetQuantity((double)documentSelected.Quantity);
                    APAGA(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
                }
            }
        }

        public void TRANS_HIST()
        {
            new TransactionHistoryUI(mainWindow);
        }

        /// <summary>
        /// Runs FCONTA for the current global board and employee.
        /// </summary>
        public void MINIMO()
        {
            FCONTA(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
        }

        /// <summary>
        /// With a logged-in employee, opens the cancellation dialog. Otherwise it loads the
        /// employee page, where int.Parse throws if the stored page number is not numeric.
        /// </summary>
        public void ANPAGAR()
        {
            if (GlobalVars.GlobalEmployeeNumber > 0)
            {
                var cancelObjectDocumentsDG = new CancelObjectDocumentsDG(mainWindow);
                cancelObjectDocumentsDG.ShowAll();
            }
            else
                LoadPage(int.Parse(GlobalVars.GlobalEmployeePageNumber));
        }

        /// <summary>
        /// Opens an undecorated modal window for editing the selected line's observation. Save
        /// writes the text through the controller; cancel discards it.
        /// </summary>
        public void LINEOBS(string parameter)
        {
            DocumentBodyBE documentSelected = null;
            try
            {
                // An empty document and a missing selection each show their own info message, and
                // no window is built.
                if (documentController.Count == 0)
                {
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2040));
                    return;
                }
                documentSelected = dataGridListView.GetSelectedDocument();
                if (documentSelected == null)
                {
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2041));
                    return;
                }

                Window lineWinObs = new Window(WindowType.Toplevel);
                lineWinObs.Decorated = false;
                lineWinObs.WindowPosition = WindowPosition.Center;
                lineWinObs.SetSizeRequest(400, 300);
                lineWinObs.Modal = true;
                lineWinObs.TypeHint = Gdk.WindowTypeHint.Dialog;
                lineWinObs.TransientFor = mainWindow;

                VBox vbox = new VBox();
                Gtk.Fixed fixedPayManyWindow = new Gtk.Fixed();
                Gtk.Label labelPayManyHead = new Gtk.Label();
                SkinUtilsUI.Font.SetLabelFont(labelPayManyHead, true, SkinUtilsUI.Font.FontSize.H2);
                labelPayManyHead.SetSizeRequest(380, 30);
                labelPayManyHead.Text = Language.Translate(12295);

                TextView tv = new TextView();
                tv.SetSizeRequest(380, 150);
                // An existing observation takes priority; the parameter is only the default text
                // for lines without one.
                tv.Buffer.Text = string.IsNullOrEmpty(documentSelected.Observation) ? parameter : documentSelected.Observation;
                // Keeps the text at 255 characters or fewer; for example, pasting 300 characters
                // leaves the first 255.
                tv.Buffer.InsertText += (object o, InsertTextArgs args) =>
                {
                    if (tv.Buffer.Text.Length > 255)
                    {
                        tv.Buffer.Text = tv.Buffer.Text.Substring(0, 255);
                    }
                };

                XDctrButtonWT keyboardbutton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.KEYBOARD);
                keyboardbutton.HeightRequest = 45;
                keyboardbutton.Clicked += x =>
                {
                    // tv is passed by ref so the on-screen keyboard edits the same text view.
                    new KeyboardWT(lineWinObs, ref tv, false, true);
                };

                XDctrButtonWT savebutton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.SAVE);
                savebutton.HeightRequest = 45;
                savebutton.Text = Language.Translate(2113);
                savebutton.Clicked += x =>
                {
                    // The line picked when the window opened is written, even if the grid
                    // selection changes while the window is open.
                    if (documentSelected != null)
                    {
                        documentController.LineObs(documentSelected, tv.Buffer.Text);
                    }
                    lineWinObs.Destroy();
                };

                XDctrButtonWT cancelbutton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.CANCEL);
                cancelbutton.HeightRequest = 45;
                cancelbutton.Text = Language.Translate(2112);
                cancelbutton.Clicked += x =>
                {
                    lineWinObs.Destroy();
                };

                HBox hbox = new HBox();
                hbox.PackStart(tv, true, true, 10);
                hbox.SetSizeRequest(400, 150);

                vbox.PackStart(labelPayManyHead, true, true, 20);
                vbox.PackStart(hbox, true, true, 5);

                // Children are placed at fixed coordinates inside a 400x300 area: keyboard on the
                // left, cancel in the middle and save on the right, all at y 235.
                SkinUtilsUI.Background.SetFixedBackgroundColor(fixedPayManyWindow, 400, 300);
                fixedPayManyWindow.Put(vbox, 0, 0);
                fixedPayManyWindow.Put(keyboardbutton, 20, 235);
                fixedPayManyWindow.Put(savebutton, 280, 235);
                fixedPayManyWindow.Put(cancelbutton, 150, 235);

                lineWinObs.Add(fixedPayManyWindow);
                lineWinObs.ShowAll();
            }
            catch (Exception e)
            {
                // Any failure while building the window is logged and the command ends without a
                // message to the operator.
                Log.Write(e);
                return;
            }
        }

        /// <summary>
        /// Returns as soon as the keyboard is created. The price is set later, in the OK handler.
        /// </summary>
        public void PRICETOTAL()
        {
            Decimal result;
            MacEmployeeKeyboardWT kb = new MacEmployeeKeyboardWT(mainWindow, Language.Translate(61), 0);

            result = 0;
            kb.OnOKClickedEvent += delegate (double Value)
            {
                result = (decimal)Value;
                // A zero entry leaves the previous GlobalItemTotalPrice unchanged.
                if (result != 0)
                {
                    GlobalVars.GlobalItemTotalPrice = result;
                }
            };
        }

        public void DBOPTIMIZE()
        {
            // Shows one info message when VerifyDatabase returns true and a different one when it
            // returns false.
            if (Db.VerifyDatabase())
            {
                MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(15065));
                return;
            }
            MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(15066));
        }

        public void FISCALVERIFY()
        {
            new FiscalVerifyUI(mainWindow, "Verificação Fiscal");
        }

        public void DELIVERY_NOVO(string parameter)
        {
            // The employee must exist and either hold the delivery operations permission or be
            // flagged as a delivery man.
            UserBE employee = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
            if (employee == null || (!employee.CheckActionPermission("xdpos_operations_delivery") && !employee.DeliveryMan))
            {
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(34594));
                return;
            }

            Function.GetSessionDateTime();

            // Parameter "1" first shows the date dialog. The delivery UI opens afterwards whatever
            // the dialog returns.
            if (!string.IsNullOrEmpty(parameter) && parameter == "1")
            {
                var controlDateDialog = new DocDate("", mainWindow, Gtk.DialogFlags.DestroyWithParent);
                ResponseType responseType = (ResponseType)controlDateDialog.Run();
                if (responseType == Gtk.ResponseType.Ok)
                {
                    _ = controlDateDialog.Value;
                }
            }

            DeliveryExtenderManager.OnShowDeliveryUI();
        }

        public void DELIVERY_UPGRADE_DB()
        {
            var dialog = new DeliveryMigrationUI("", mainWindow, Gtk.DialogFlags.DestroyWithParent)
            {
                Modal = true
            };
            dialog.Show();
        }

        /// <summary>
        /// Builds a modal date-and-customer range window. The defaults run from the first day of
        /// the current month to now, and from the first to the last customer in the sorted list.
        /// </summary>
        public void CUSTOMERSALES()
        {
            DateTime inicialDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime finalDate = DateTime.Now;
            Window DateAndCustomerRequestWindow = new Gtk.Window(WindowType.Toplevel);
            Gtk.Window parent = this.mainWindow;
            DateAndCustomerRequestWindow.WindowPosition = WindowPosition.CenterOnParent;
            DateAndCustomerRequestWindow.Decorated = false;
            DateAndCustomerRequestWindow.AllowGrow = false;
            // Sizes and positions go through scale() and scaleHeight(), while the two combo widths
            // are fixed at 145.
            DateAndCustomerRequestWindow.WidthRequest = 350.scale();
            DateAndCustomerRequestWindow.HeightRequest = 240.scaleHeight();
            DateAndCustomerRequestWindow.Modal = true;
            DateAndCustomerRequestWindow.TransientFor = parent;
            DateAndCustomerRequestWindow.TypeHint = Gdk.WindowTypeHint.Dialog;
            Gtk.Fixed fixedTrans = new Gtk.Fixed();
            DateAndCustomerRequestWindow.Add(fixedTrans);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedTrans, 350.scale(), 240.scaleHeight());
            var _DCBInicialDate = new XDctrDateCalendarWT();
            _DCBInicialDate.Value = inicialDate;
            _DCBInicialDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            fixedTrans.Put(_DCBInicialDate, 170.scale(), 20.scaleHeight());
            Gtk.Label _labelInicialDate = new Gtk.Label(Language.Translate(10369));
            SkinUtilsUI.Font.SetLabelFont(_labelInicialDate);
            fixedTrans.Put(_labelInicialDate, 20.scale(), 25.scaleHeight());

            var _DCBFinalDate = new XDctrDateCalendarWT();
            _DCBFinalDate.Value = finalDate;
            _DCBFinalDate.CalendarSize = XDctrDateCalendarWT.CalendarSizes.Normal;
            fixedTrans.Put(_DCBFinalDate, 170.scale(), 60.scaleHeight());
            Gtk.Label _labelFinalDate = new Gtk.Label(Language.Translate(10370));
            SkinUtilsUI.Font.SetLabelFont(_labelFinalDate);
            fixedTrans.Put(_labelFinalDate, 20.scale(), 65.scaleHeight());

            // Each entry is "KeyId-Name", sorted with AlphanumComparatorFast. The combos' Active
            // indexes refer to this sorted array, which the OK handler reads again.
            String[] _customerArray = GlobalVars.GlobalListEntity.Select(c => (c.KeyId + "-" + c.Name).ToString()).ToArray();
            Array.Sort(_customerArray, new AlphanumComparatorFast());
            Gtk.ComboBox _InicialCustomerCombo = new Gtk.ComboBox(_customerArray);
            if (_customerArray.Length > 0)
                _InicialCustomerCombo.Active = 0;
            _InicialCustomerCombo.WidthRequest = 145;
            fixedTrans.Put(_InicialCustomerCombo, 170.scale(), 100.scaleHeight());
            Gtk.Label _InitialCustomerLabel = new Gtk.Label(Language.Translate(30612));
            SkinUtilsUI.Font.SetLabelFont(_InitialCustomerLabel);
            fixedTrans.Put(_InitialCustomerLabel, 20.scale(), 105.scaleHeight());

            Gtk.ComboBox _FinalCustomerCombo = new Gtk.ComboBox(_customerArray);
            if (_customerArray.Length > 0)
                _FinalCustomerCombo.Active = _customerArray.Length - 1;
            _FinalCustomerCombo.WidthRequest = 145;
            fixedTrans.Put(_FinalCustomerCombo, 170.scale(), 135.scaleHeight());
            Gtk.Label _FinalCustomerLabel = new Gtk.Label(Language.Translate(30614));
            SkinUtilsUI.Font.SetLabelFont(_FinalCustomerLabel);
            fixedTrans.Put(_FinalCustomerLabel, 20.scale(), 140.scaleHeight());

            XDctrButtonWT okButton = new XDctrButtonWT();
            okButton.HeightRequest = 40.scaleHeight();
            okButton.WidthRequest = 90.scale();
            okButton.Text = Language.Translate(10368);
            fixedTrans.Put(okButton, 120.scale(), 180.scaleHeight());
            XDctrButtonWT cancelButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.CANCEL);
            cancelButton.HeightRequest = 40.scaleHeight();
            cancelButton.WidthRequest = 120.scale();
            fixedTrans.Put(cancelButton, 220.scale(), 180.scaleHeight());

            StringBuilder strList = new StringBuilder();

            okButton.Clicked += (XDctrButtonWT sender) =>
            {
                // Takes every entry from the start index to the end index inclusive and keeps the
                // text before the first '-' in quotes. For example, "3-Ann" and "10-Bob" give
                // "'3','10'" once the trailing comma is removed. If the start index is after the
                // end index, the list stays empty.
                for (int i = _InicialCustomerCombo.Active; i <= _FinalCustomerCombo.Active; i++)
                {
                    if (!String.IsNullOrEmpty(_customerArray[i]))
                    {
                        string[] _customerNumber = _customerArray[i].Split('-');
                        if (!String.IsNullOrEmpty(_customerNumber[0]))
                        {
                            strList.Append("'" + _customerNumber[0] + "',");
                        }
                    }
                }

                // Removes the comma left after the last quoted key.
                if (strList.Length > 0)
                    strList.Remove(strList.Length - 1, 1);
                CustomerSalesUI customerSalesUI = new CustomerSalesUI(mainWindow, _DCBInicialDate.Value, _DCBFinalDate.Value, strList);
                customerSalesUI.ShowAll();
                // After the report window is created, the request window is destroyed and
                // disposed; cancel does the same without opening a report.
                DateAndCustomerRequestWindow.Destroy();
                DateAndCustomerRequestWindow.Dispose();
            };

            cancelButton.Clicked += (XDctrButtonWT sender) =>
            {
                DateAndCustomerRequestWindow.Destroy();
                DateAndCustomerRequestWindow.Dispose();
            };

            fixedTrans.ShowAll();
            DateAndCustomerRequestWindow.ShowAll();
        }

        public void FIXACCOUNT()
        {
            new FixAccountUI(mainWindow);
        }
    }
}
