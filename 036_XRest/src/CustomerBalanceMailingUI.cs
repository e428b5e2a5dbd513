/*
 * Lets the user pick a customer range, edit the mailing subject and body, and e-mail each customer
 * in that range with optional PDF attachments, doing the work on a BackgroundWorker. The
 * constructor builds the widgets, then LoadEmailConfiguration fills subject and body from the
 * stored layout, or closes the dialog when e-mail is not configured. OnOkClicked saves edited
 * text, loads the customers, creates the temporary folders and starts the worker. The worker first
 * renders the selected PDF kinds for every customer, then calls SendEmail for each one. Progress
 * goes to _lbProgress through Application.Invoke, and Cancel asks the worker to stop between
 * customers.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class CustomerBalanceMailingUI : Dialog
    {
        /// <summary>
        /// Created anew on every OK click and shared by SendEmail for all customers in that run.
        /// </summary>
        private HtmlMailingEngine _engine;
        /// <summary>
        /// Snapshots of the radio buttons and the HTML check box taken when OK is clicked and read
        /// by SendEmail on the worker thread. True here sends to every customer; false sends only
        /// to those with a negative Balance.
        /// </summary>
        private bool _toAll;
        private bool _useHtmlBody;

        private EntryXD _entryIniValue;
        private EntryXD _entryFinalValue;
        private TextView _tv;
        private EntryXD _entrySubject;
        private XDctrButtonWT _cancelButton;
        private XDctrButtonWT _exitButton;
        private XDctrButtonWT _okButton;
        private CheckButton _sendWarningLiquidAttach;
        private CheckButton _sendCheckingAccountLedgerReport;
        private Label _lbProgress;
        /// <summary>
        /// The run in progress; null until the first OK click, and OnCancelClicked acts only when
        /// it is set.
        /// </summary>
        private BackgroundWorker worker = null;
        private EmailConfiguration _emailConfiguration = null;
        private EmailConfigurationUsage _emailUsage = null;
        private CheckButton htmlCb;
        private RadioButton rbAll;
        private RadioButton rbOnlyNegativeBalance;
        /// <summary>
        /// Relative folder names ending in the platform separator, so file names can be appended
        /// directly. Both are relative to the current working directory.
        /// </summary>
        private readonly string CUSTOMER_EXTRACT_PATH;
        private readonly string CUSTOMER_LIQUIDATION_WHARNING_PATH;

        public CustomerBalanceMailingUI(Window parent)
        {
            CUSTOMER_EXTRACT_PATH = "tmpCustomerExtract" + System.IO.Path.DirectorySeparatorChar.ToString();
            CUSTOMER_LIQUIDATION_WHARNING_PATH = "tmpCustomerWarning" + System.IO.Path.DirectorySeparatorChar.ToString();
            this.Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            // Build must run first, because LoadEmailConfiguration writes into _entrySubject and
            // _tv.
            Build();
            LoadEmailConfiguration();
        }

        private void LoadEmailConfiguration()
        {
            // This engine is used only for the configuration check and to read the current usage;
            // OnOkClicked creates its own.
            HtmlMailingEngine eng = new HtmlMailingEngine(FunctionsMailling.StatementMailing, (DbUniversal)null);
            if (!eng.IsEmailConfigured())
            {
                MessageDG.ShowInfo(this, "", Language.Translate(20108));
                // Closes and disposes the dialog from inside the constructor, before the caller
                // gets the object back.
                OnDeleteEvent(this, null);
                return;
            }

            _emailUsage = eng.GetCurrentConfigUsage(null);
            // The null-conditional reads leave subject and body empty when the usage has no
            // layout.
            _entrySubject.Text = _emailUsage.Layout?.Subject;
            _tv.Buffer.Text = _emailUsage.Layout?.Content;
        }

        private void SaveEmailConfiguration()
        {
            // Without a layout there is nowhere to store the edits, so they are dropped.
            if (_emailUsage.Layout == null)
            {
                return;
            }

            // Saves only when the subject or body differs from the stored values, so an unchanged
            // run writes nothing.
            if (_emailUsage.Layout.Content != _tv.Buffer.Text || _emailUsage.Layout.Subject != _entrySubject.Text)
            {
                _emailUsage.Layout.Subject = _entrySubject.Text;
                _emailUsage.Layout.Content = _tv.Buffer.Text;

                new EmailConfigurationUsageProvider().Save(_emailUsage, false);
            }
        }

        protected void OnDeleteEvent(object sender, EventArgs args)
        {
            // Shared close path for the Back button and for the unconfigured e-mail case: it
            // responds DeleteEvent, then destroys and disposes the dialog.
            Respond(ResponseType.DeleteEvent);
            Destroy();
            Dispose();
        }

        private void Build()
        {
            SetSizeRequest(630, 500);

            VBox container = new VBox();
            container.BorderWidth = 10;
            container.SetSizeRequest(630, 500);

            Fixed fxd = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, 630, 500);
            fxd.Put(container, 0, 0);
            VBox.Add(fxd);

            Label lbTitle = new Label(Language.Translate(43505)) { Xalign = 0.5f };
            SkinUtilsUI.Font.SetLabelFont(lbTitle, false, SkinUtilsUI.Font.FontSize.H1);
            container.PackStart(lbTitle, false, true, 5);

            HBox hsbRangeEmail = new HBox();

            Label lbSelectCustomers = new Label(Language.Translate(14396));
            SkinUtilsUI.Font.SetLabelFont(lbSelectCustomers, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hsbRangeEmail.PackStart(lbSelectCustomers, false, false, 5);

            _entryIniValue = new EntryXD() { HasFrame = true, HeightRequest = 35 };
            hsbRangeEmail.PackStart(_entryIniValue, false, true, 5);

            XDctrButtonWT btSearchIni = new XDctrButtonWT(ButtonType.Search) { Text = string.Empty };
            btSearchIni.Clicked += OnIniSearchClicked;
            btSearchIni.SetSizeRequest(45, 35);
            hsbRangeEmail.PackStart(btSearchIni, false, false, 5);

            Label lbAnd = new Label(Language.Translate(14397));
            SkinUtilsUI.Font.SetLabelFont(lbAnd, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            hsbRangeEmail.PackStart(lbAnd, false, false, 5);

            _entryFinalValue = new EntryXD() { HasFrame = true, HeightRequest = 35 };
            hsbRangeEmail.PackStart(_entryFinalValue, false, true, 5);

            XDctrButtonWT btSearchEnd = new XDctrButtonWT(ButtonType.Search) { Text = string.Empty };
            btSearchEnd.Clicked += OnFinSearchClicked;
            btSearchEnd.SetSizeRequest(45, 35);
            
            hsbRangeEmail.PackStart(btSearchEnd, false, false, 5);
            container.PackStart(hsbRangeEmail, false, true, 0);

            Label lbObj = new Label(Language.Translate(14456)) { Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(lbObj, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            container.PackStart(lbObj, false, true, 0);

            HBox hbObj = new HBox();
            hbObj.BorderWidth = 10;
            _entrySubject = new EntryXD() { Xalign = 0 };
            hbObj.Add(_entrySubject);
            container.PackStart(hbObj, false, true, 0);

            Label lbMessage = new Label(Language.Translate(14457)) { Xalign = 0 };
            SkinUtilsUI.Font.SetLabelFont(lbMessage, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            container.PackStart(lbMessage, false, true, 0);

            HBox hbMessage = new HBox();
            hbMessage.BorderWidth = 10;
            _tv = new TextView();
            _tv.Buffer.Text = string.Empty;
            hbMessage.Add(_tv);
            container.PackStart(hbMessage, true, true, 0);

            HBox hbTypeSend = new HBox();

            rbAll = new RadioButton(Language.Translate(14412));
            rbOnlyNegativeBalance = new RadioButton(Language.Translate(20105));
            // Joining the groups makes the two options mutually exclusive; negative balance only
            // is the default.
            rbOnlyNegativeBalance.Group = rbAll.Group;

            rbOnlyNegativeBalance.Active = true;

            hbTypeSend.PackStart(rbAll, false, false, 0);
            hbTypeSend.PackStart(rbOnlyNegativeBalance, false, false, 0);

            htmlCb = new CheckButton("HTML");
            hbTypeSend.PackEnd(htmlCb, false, false, 10);

            container.PackStart(hbTypeSend, false, true, 0);

            Label lbAttachMode = new Label(Language.Translate(20109));
            SkinUtilsUI.Font.SetLabelFont(lbAttachMode, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            lbAttachMode.Xalign = 0;

            _sendWarningLiquidAttach = new CheckButton(Language.Translate(20106));
            // Both attachment kinds start enabled; the worker reads these boxes to decide which
            // PDFs to render.
            _sendWarningLiquidAttach.Active = true;

            _sendCheckingAccountLedgerReport = new CheckButton(Language.Translate(20107));
            _sendCheckingAccountLedgerReport.Active = true;

            _lbProgress = new Label();
            _lbProgress.Xalign = 5;
            _lbProgress.Justify = Justification.Center;
            SkinUtilsUI.Font.SetLabelFont(_lbProgress, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            container.PackStart(_lbProgress, false, true, 5);

            container.PackStart(lbAttachMode, false, false, 0);
            container.PackStart(_sendWarningLiquidAttach, false, false, 5);
            container.PackStart(_sendCheckingAccountLedgerReport, false, false, 5);

            HBox hbButtons = new HBox();

            _exitButton = new XDctrButtonWT(ButtonType.BackSm);
            _exitButton.Clicked += OnExitClicked;
            _exitButton.HeightRequest = 40;

            _cancelButton = new XDctrButtonWT(ButtonType.CancelSm);
            _cancelButton.Clicked += OnCancelClicked;
            _cancelButton.HeightRequest = 40;

            _okButton = new XDctrButtonWT(ButtonType.OkSm);
            _okButton.Text = Language.Translate(12105);
            _okButton.Clicked += OnOkClicked;
            _okButton.HeightRequest = 40;

            hbButtons.PackEnd(_okButton, false, false, 5);
            hbButtons.PackEnd(_cancelButton, false, false, 5);
            hbButtons.PackEnd(_exitButton, false, false, 5);

            container.PackStart(hbButtons, false, true, 5);
            // Cancel is enabled only while a worker runs; OnOkClicked turns it on and the
            // completion handler turns it off.
            _cancelButton.Sensitive = false;

            ShowAll();

            this.Focus = _entryIniValue;
        }

        protected void OnExitClicked(XDctrButtonWT button)
        {
            OnDeleteEvent(this, null);
        }

        protected void OnCancelClicked(XDctrButtonWT button)
        {
            try
            {
                // CancelAsync only sets CancellationPending. The send loop checks it before each
                // customer, so the e-mail being sent still finishes. The PDF rendering loops do
                // not check it, so a cancel during rendering takes effect only once the sends
                // begin.
                if (worker != null)
                {
                    worker.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            Respond(ResponseType.Cancel);
        }

        protected void OnOkClicked(XDctrButtonWT button)
        {
            try
            {
                _toAll = rbAll.Active;
                _useHtmlBody = htmlCb.Active;
                _engine = new HtmlMailingEngine(FunctionsMailling.StatementMailing, (DbUniversal)null);
                // The reports span a fixed start date up to the moment OK is clicked; both values
                // are captured once and used for every customer.
                DateTime startDate = new DateTime(2000, 1, 1);
                DateTime endDate = DateTime.Now;

                // Checked again on each run; when it fails, nothing is saved, loaded or sent.
                if (!_engine.IsEmailConfigured())
                {
                    MessageDispatcher.Show("", "", MessageButton.Ok, MessageImage.Warning);
                    return;
                }

                // Edited subject and body are stored before the customers are loaded and before
                // any message is built.
                SaveEmailConfiguration();

                EntityProvider eCode = new EntityProvider();
                List<Entity> _customers =
                    eCode.GetCustomersBetween(_entryIniValue.Text, _entryFinalValue.Text, true);

                // A null list or an empty range is thrown, caught at the bottom of this method and
                // shown as an error, so no worker starts.
                if (_customers == null)
                {
                    throw new Exception("Unable to load customer list");
                }

                if (_customers.Count <= 0)
                {
                    throw new Exception("Customer between " + _entryIniValue.Text + " and " + _entryFinalValue.Text + " are not valid interval");
                }

                // The folders are created on first use and left in place afterwards for later
                // runs.
                if (!Directory.Exists(CUSTOMER_EXTRACT_PATH))
                {
                    Directory.CreateDirectory(CUSTOMER_EXTRACT_PATH);
                    File.SetAttributes(CUSTOMER_EXTRACT_PATH, FileAttributes.Directory);
                }

                if (!Directory.Exists(CUSTOMER_LIQUIDATION_WHARNING_PATH))
                {
                    Directory.CreateDirectory(CUSTOMER_LIQUIDATION_WHARNING_PATH);
                    File.SetAttributes(CUSTOMER_LIQUIDATION_WHARNING_PATH, FileAttributes.Directory);
                }

                // Inputs are locked while the worker runs and unlocked in RunWorkerCompleted,
                // whether the run finished, failed or was cancelled.
                _okButton.Sensitive = false;
                _exitButton.Sensitive = false;

                _entryFinalValue.Sensitive = false;
                _entryIniValue.Sensitive = false;
                _tv.Sensitive = false;
                _cancelButton.Sensitive = true;

                worker = new BackgroundWorker { WorkerSupportsCancellation = true };
                worker.DoWork += delegate
                {
                    FunctionResponse functionResult = new FunctionResponse(true);
                    Dictionary<string, string> customerBalanceReportUri = new Dictionary<string, string>();

                    // All PDFs are rendered before any e-mail is sent, for every customer in the
                    // range, including those that SendEmail later skips because their balance is
                    // not negative.
                    if (_sendCheckingAccountLedgerReport.Active)
                    {
                        customerBalanceReportUri = GetCustomerExtract(_customers, startDate, endDate);
                    }

                    Dictionary<string, string> customerLiquidationWarningUri = new Dictionary<string, string>();

                    if (_sendWarningLiquidAttach.Active)
                    {
                        customerLiquidationWarningUri = GetCustomerLiquidationWarning(_customers, startDate, endDate);
                    }

                    // A customer missing from a map, or whose file does not exist, is still
                    // e-mailed, only without that attachment.
                    for (int i = 0; i < _customers.Count; i++)
                    {
                        if (worker.CancellationPending)
                        {
                            break;
                        }

                        // Copies the loop variable so that the queued UI update shows this
                        // customer rather than a later value of i. Example: the third of 10
                        // customers shows 3/10.
                        int index = i;
                        Application.Invoke(delegate
                        {
                            _lbProgress.Text = Language.Translate(12232) + " " + _customers[index].Name + "\n" + (index + 1).ToString() + "/" + _customers.Count.ToString();
                        });
                        List<string> attachment = new List<string>();

                        if (customerBalanceReportUri.ContainsKey(_customers[i].KeyId) &&
                            File.Exists(customerBalanceReportUri[_customers[i].KeyId]))
                        {
                            attachment.Add(customerBalanceReportUri[_customers[i].KeyId]);
                        }

                        if (customerLiquidationWarningUri.ContainsKey(_customers[i].KeyId) &&
                            File.Exists(customerLiquidationWarningUri[_customers[i].KeyId]))
                        {
                            attachment.Add(customerLiquidationWarningUri[_customers[i].KeyId]);
                        }

                        // Per-customer failures are merged into functionResult and the loop goes
                        // on, so one bad address does not stop the remaining customers.
                        functionResult.Merge(SendEmail(_customers[i], attachment.ToArray()));
                    }
                };
                worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
                {
                    // Only an exception that escapes DoWork reaches this check; send errors
                    // returned by SendEmail are merged into the FunctionResponse instead.
                    if (args.Error != null && !string.IsNullOrEmpty(args.Error.Message))
                    {
                        Application.Invoke(delegate
                        {
                            MessageDG.ShowError(this, "", args.Error.Message);
                        });
                    }

                    _okButton.Sensitive = true;
                    _exitButton.Sensitive = true;

                    _entryFinalValue.Sensitive = true;
                    _entryIniValue.Sensitive = true;
                    _tv.Sensitive = true;
                    _cancelButton.Sensitive = false;
                };

                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Errors raised before the worker starts end here, including the empty-range
                // exception. Inputs are still enabled at that point because they are locked only
                // after these checks.
                MessageDG.ShowError(this, "Mail not send", ex.Message);
            }
        }

        protected void OnIniSearchClicked(XDctrButtonWT button)
        {
            // Passes the lower-bound entry and this dialog to CustomerSelectUI.
            CustomerSelectUI CustomerSearch = new CustomerSelectUI(_entryIniValue, this, null);
        }

        protected void OnFinSearchClicked(XDctrButtonWT button)
        {
            // Same as OnIniSearchClicked, for the upper-bound entry.
            CustomerSelectUI CustomerSearch = new CustomerSelectUI(_entryFinalValue, this, null);
        }

        /// <summary>
        /// Renders one account statement PDF per customer and returns a map from KeyId to file
        /// path. A customer whose print throws is logged and left out of the map, so the send loop
        /// mails that customer without this attachment.
        /// </summary>
        private Dictionary<string, string> GetCustomerExtract(List<Entity> entities, DateTime startDate, DateTime endDate)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            string uri;

            for (int i = 0; i < entities.Count; ++i)
            {
                try
                {
                    int index = i;
                    Application.Invoke(delegate
                    {
                        _lbProgress.Text = Language.Translate(12315) + " " + Language.Translate(20107)
                                           + " " + entities[index].Name + "\n" + (index + 1).ToString() + "/"
                                           + entities.Count.ToString();
                    });

                    // The path is the folder, then the text from Language.Translate(20107), then
                    // the KeyId and ".pdf". Example: KeyId C7 gives the folder, that text, and
                    // C7.pdf.
                    uri = CUSTOMER_EXTRACT_PATH + Language.Translate(20107) + entities[i].KeyId
                          + ".pdf";

                    ManualCACustomerUI.PrintExtract(startDate, endDate, entities[i], false, false,
                        uri, true);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    continue;
                }

                // Reached only when printing did not throw, because the catch block continues to
                // the next customer.
                map.Add(entities[i].KeyId, uri);
            }

            return map;
        }

        /// <summary>
        /// Follows the same pattern as GetCustomerExtract for the liquidation warning document,
        /// writing into its own folder and using the text from Language.Translate(20106) in the
        /// file name.
        /// </summary>
        private Dictionary<string, string> GetCustomerLiquidationWarning(List<Entity> entities, DateTime startDate, DateTime endDate)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            string uri;

            for (int i = 0; i < entities.Count; ++i)
            {
                try
                {
                    int index = i;
                    Application.Invoke(delegate
                    {
                        _lbProgress.Text = Language.Translate(12315) + " " + Language.Translate(20106)
                                           + " " + entities[index].Name + "\n" + (index + 1).ToString() + "/"
                                           + entities.Count.ToString();
                    });

                    uri = CUSTOMER_LIQUIDATION_WHARNING_PATH + Language.Translate(20106) + entities[i].KeyId
                          + ".pdf";

                    LiquidationWarningDG.PrintLiquidationWarning(entities[i], startDate, endDate, true, false,
                        false, uri, true);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    continue;
                }

                map.Add(entities[i].KeyId, uri);
            }

            return map;
        }

        /// <summary>
        /// Builds and sends one message for a customer and reports problems through the returned
        /// FunctionResponse instead of throwing.
        /// </summary>
        private FunctionResponse SendEmail(Entity currentCustomer, string[] attachments)
        {
            FunctionResponse ret = new FunctionResponse();

            // Verify if the email is null of invalid.
            if (string.IsNullOrEmpty(currentCustomer.ContactEmail) || !StringUtils.IsEmail(currentCustomer.ContactEmail))
            {
                // An invalid address returns before any message is built or any balance check is
                // made.
                ret.AppendError(string.Format("none valid customer email \"{0}\"", currentCustomer.ContactEmail));
                return ret;
            }

            try
            {
                // Set on the shared engine before both DecorateMessage calls below for this
                // customer.
                _engine.AddMessageParameter("[CUSTOMERNAME]", currentCustomer.Name);

                // Each customer gets its own MessageEntity, built from the engine's current
                // configuration usage.
                MessageEntity message = new MessageEntity(_engine.GetCurrentConfigUsage(null), RecipientType.To);
                message.AddRecipient(currentCustomer.ContactEmail.Trim(), RecipientType.To);
                message.Layout.Subject = _engine.DecorateMessage(message.Layout.Subject);
                // Whether the body is sent as HTML comes from the check box snapshot taken at OK
                // time.
                message.Layout.HtmlContent = _useHtmlBody;
                message.Layout.Content = _engine.DecorateMessage(message.Layout.Content);

                message.AddFileAttachment(attachments);

                // The balance filter applies here. With _toAll false, a Balance of -12.50 is sent,
                // while 0 or any positive value gets no e-mail and no error, although that
                // customer's PDFs were already rendered.
                if (_toAll)
                {
                    _engine.Send(message);
                }
                else
                {
                    if (currentCustomer.Balance < 0M)
                    {
                        _engine.Send(message);
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                // A send failure is logged with the customer's name and KeyId and returned as an
                // error, so the caller's loop continues with the next customer.
                Log.Write(
                    "Error sending email to " + currentCustomer.Name + "(" + currentCustomer.KeyId +
                    ")\nMailing function " + "\n" + e);

                ret.AppendError("Error sending email to " + currentCustomer.Name + "(" + currentCustomer.KeyId + ")");
                return ret;
            }
        }
    }
}
