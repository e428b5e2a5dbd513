/*
 * Drives a screen that emails customer mailings and/or exports them as PDF for a range of
 * customers and a date window. Each range bound can be picked as an entity or typed as key text,
 * and the KeyId properties resolve typed text against GlobalVars.GlobalListEntity. SendEmails
 * validates the options through a HelperSendDueNotices instance, asks which recipients to use,
 * packs every setting into a CustomerMalingProcessArgs snapshot and starts a BackgroundProcess.
 * DoWork hands that snapshot to a freshly configured helper, and RunWorkerCompleted raises
 * SendingEmailFinished and writes the engine's log to mailing.log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public class CustomerMailingViewModel : ViewModelBase
    {
        /// <summary>
        /// The resolved range bounds; while one is null, the matching typed string below stands in
        /// for its key.
        /// </summary>
        private Entity _initialCustomer;

        private Entity _finalCustomer;

        private DateTime _endDate;

        private DateTime _startDate;

        private string _testEmail;

        private string _exportDirectory;

        private bool? _sendLiquidationWarning;

        private bool _exportPdf;

        private string _initialCustomerString = "";

        private string _finalCustomerString = "";

        private bool _sendEmail = true;

        /// <summary>
        /// Created up front so the validation methods work before any run; DoWork replaces it with
        /// a new instance configured for that run.
        /// </summary>
        private HelperSendDueNotices _helperSendDueNotices = new HelperSendDueNotices();

        /// <summary>
        /// Starts as true; a null value reaches the worker as false through GetValueOrDefault.
        /// </summary>
        public bool? SendCustomerExtract { get; set; } = true;


        public CustomerMailingViewModel()
        {
            base.AllowMultipleInstances = false;
            // The window defaults to the last month; AddMonths clamps the day, so on 31 March the
            // start becomes the last day of February.
            _endDate = DateTime.Now;
            _startDate = DateTime.Now.AddMonths(-1);
            CustomerPresenter = new EntityPresenter(EntityTypes.CUSTOMER);
            // These three options are read through ConfigHelper under the given keys rather than
            // fixed here.
            _sendLiquidationWarning = ConfigHelper.Load<bool?>("CustomerMailing");
            OnlyIncludeWithDueValues = ConfigHelper.Load<bool?>("CustomerMailingDueValues");
            GenerateMBReference = ConfigHelper.Load<bool>("GenerateMBReference");
            // The first entry is a layout carrying only a translated name, placed ahead of the
            // layouts found for CustomerAccountReport and then CustomerDueDocumentsData, so index
            // 0 selects it by default.
            List<Layout> collection = new List<Layout>
            {
                new Layout
                {
                    Name = Language.Translate(38194)
                }
            };
            LayoutProvider layoutProvider = new LayoutProvider();
            collection.AddRange(layoutProvider.GetLayoutsForPath(typeof(CustomerAccountReport).GetReportsLayoutPath()));
            collection.AddRange(layoutProvider.GetLayoutsForPath(typeof(CustomerDueDocumentsData).GetReportsLayoutPath()));
            ListLayoutsHTML = new ObservableCollection<Layout>(collection);
            SelectedLayoutsHTML = ListLayoutsHTML[0];
        }

        /// <summary>
        /// Using one non-null customer for both bounds makes the two keys equal, so SendEmails
        /// takes the branch that asks for specific addresses of that customer.
        /// </summary>
        public CustomerMailingViewModel(Entity customer)
            : this()
        {
            InitialCustomer = customer;
            FinalCustomer = customer;
        }

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => null;

        public override Type ModelType => null;

        public override string Title => Language.Translate(30028);

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public bool? OnlyIncludeWithDueValues { get; set; }

        public bool? SendLiquidationWarning
        {
            get
            {
                return _sendLiquidationWarning;
            }
            // Raises a change only for EnableMBReference, which is derived from this value.
            set
            {
                _sendLiquidationWarning = value;
                RaisePropertyChanged("EnableMBReference");
            }
        }

        public bool GenerateMBReference { get; set; }

        /// <summary>
        /// True only when the warning flag is exactly true; null counts as off.
        /// </summary>
        public bool EnableMBReference => _sendLiquidationWarning == true;

        public EntityPresenter CustomerPresenter { get; }

        public Entity InitialCustomer
        {
            get
            {
                return _initialCustomer;
            }
            set
            {
                // Assigns unless both the stored and the new entity have equal KeyIds. With
                // nothing stored, the null-conditional yields null and ?? false lets any value
                // through; a stored entity with KeyId "A" and a new one with "A" leaves everything
                // unchanged and raises nothing.
                if (!(_initialCustomer?.KeyId.Equals(value?.KeyId) ?? false))
                {
                    _initialCustomer = value;
                    RaisePropertyChanged("InitialCustomer");
                    RaisePropertyChanged("InitialCustomerKeyId");
                }
            }
        }

        public Entity FinalCustomer
        {
            get
            {
                return _finalCustomer;
            }
            set
            {
                // Same rule as InitialCustomer: only a different key, or an empty current value,
                // replaces the entity and raises both notifications.
                if (!(_finalCustomer?.KeyId.Equals(value?.KeyId) ?? false))
                {
                    _finalCustomer = value;
                    RaisePropertyChanged("FinalCustomer");
                    RaisePropertyChanged("FinalCustomerKeyId");
                }
            }
        }

        public string InitialCustomerKeyId
        {
            get
            {
                return (_initialCustomer == null) ? _initialCustomerString : _initialCustomer.KeyId;
            }
            set
            {
                _initialCustomerString = value;
                // The typed text is always kept. A lookup runs only when it differs from the
                // resolved key and the global list has items; Find returns null when no KeyId
                // matches exactly, which clears InitialCustomer so the getter falls back to the
                // typed text. With a null or empty list the resolved entity is left as it is.
                if (!(_initialCustomer?.KeyId.Equals(value) ?? false) && GlobalVars.GlobalListEntity?.Count > 0)
                {
                    InitialCustomer = GlobalVars.GlobalListEntity.Find((Entity x) => x.KeyId == value);
                }
            }
        }

        public string FinalCustomerKeyId
        {
            get
            {
                return (_finalCustomer == null) ? _finalCustomerString : _finalCustomer.KeyId;
            }
            set
            {
                _finalCustomerString = value;
                // Mirrors InitialCustomerKeyId: keep the text, then resolve it against the global
                // list or clear FinalCustomer when no key matches.
                if (!(_finalCustomer?.KeyId.Equals(value) ?? false) && GlobalVars.GlobalListEntity?.Count > 0)
                {
                    FinalCustomer = GlobalVars.GlobalListEntity.Find((Entity x) => x.KeyId == value);
                }
            }
        }

        public ObservableCollection<Column> ColumnList { get; }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
                RaisePropertyChanged("StartDate");
            }
        }

        public override MenuGroups Menu { get; }

        public bool CanTestEmail { get; set; }

        public string TestEmail
        {
            get
            {
                return _testEmail;
            }
            set
            {
                _testEmail = value;
                // Recomputed on every assignment, so the test option follows the address as it is
                // typed.
                CanTestEmail = value.IsEmail();
                RaisePropertyChanged("CanTestEmail");
                RaisePropertyChanged("TestEmail");
            }
        }

        public ObservableCollection<Layout> ListLayoutsHTML { get; }

        public Layout SelectedLayoutsHTML { get; set; }

        public bool SendEmail
        {
            get
            {
                return _sendEmail;
            }
            set
            {
                _sendEmail = value;
                RaisePropertyChanged("SendEmail");
            }
        }

        public bool ExportPdf
        {
            get
            {
                return _exportPdf;
            }
            set
            {
                _exportPdf = value;
                RaisePropertyChanged("ExportPdf");
            }
        }

        public string ExportDirectory
        {
            get
            {
                return _exportDirectory;
            }
            set
            {
                _exportDirectory = value;
                RaisePropertyChanged("ExportDirectory");
            }
        }

        public FunctionResponse CommonValidations()
        {
            // Passes the KeyId properties, so unresolved typed keys are checked as well.
            return _helperSendDueNotices.CommonValidations(InitialCustomerKeyId, FinalCustomerKeyId);
        }

        public FunctionResponse ValidateSending()
        {
            return _helperSendDueNotices.ValidateSending(SendCustomerExtract, _sendLiquidationWarning, SelectedLayoutsHTML);
        }

        public FunctionResponse ValidatePdfExport()
        {
            return _helperSendDueNotices.ValidatePdfExport(_exportDirectory);
        }

        /// <summary>
        /// Collects every validation error first, then picks recipients, then launches the work in
        /// the background; isATeste is copied into the process arguments unchanged.
        /// </summary>
        public void SendEmails(bool isATeste = false)
        {
            try
            {
                FunctionResponse functionResponse = CommonValidations();
                // At least one of sending or exporting must be on; the send and export checks are
                // merged only for the options that are on, so all errors appear together in a
                // single message.
                if (!_sendEmail && !_exportPdf)
                {
                    functionResponse.AppendError("É necessário selecionar exportação e/ou envio do relatório para poder executar esta função.");
                }
                if (_sendEmail)
                {
                    functionResponse.Merge(ValidateSending());
                }
                if (_exportPdf)
                {
                    functionResponse.Merge(ValidatePdfExport());
                }
                if (!functionResponse.Success)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, "Envio/Exportação", functionResponse.GetErrorMessage());
                    // Returns without raising SendingEmailFinished; that event is raised only from
                    // the catch block and from RunWorkerCompleted.
                    return;
                }
                HtmlMailingEngine engine = new HtmlMailingEngine();
                SendEmailContacts senderType = SendEmailContacts.None;
                List<string> emailList = null;
                if (_sendEmail)
                {
                    // This test compares the resolved keys, falling back to the typed texts when
                    // no entity is resolved.
                    if (InitialCustomerKeyId == FinalCustomerKeyId && InitialCustomer != null)
                    {
                        // Single-customer case: the main window supplies the addresses to use, and
                        // a null or empty selection cancels the run.
                        RequestMailSelectionEventArgs e = MainWindowViewModel.OnRequestMailSelection(this, InitialCustomer, isChecked: false);
                        if (e.ListMailSelection == null || e.ListMailSelection.Count == 0)
                        {
                            return;
                        }
                        emailList = e.ListMailSelection;
                    }
                    else
                    {
                        // Option ids are 1, 2 and 4, distinct powers of two, so their sum
                        // identifies which combination the user checked.
                        List<MessageMultipleOption> list = new List<MessageMultipleOption>
                        {
                            new MessageMultipleOption(1, true, Language.Translate(39414)),
                            new MessageMultipleOption(2, false, Language.Translate(39413)),
                            new MessageMultipleOption(4, false, Language.Translate(39415))
                        };
                        List<MessageMultipleOption> list2 = MessageDispatcher.ShowMultipleOptionsMessage(true, Language.Translate(39416), Language.Translate(39417), list);
                        if (list2 == null || list2.Count == 0)
                        {
                            return;
                        }
                        // Selecting the options with ids 1 and 4 gives 5, cast to
                        // SendEmailContacts; emailList stays null in this branch, so recipients
                        // come from this value.
                        senderType = (SendEmailContacts)list2.Sum((MessageMultipleOption x) => x.Id);
                        if (senderType == SendEmailContacts.None)
                        {
                            return;
                        }
                    }
                }
                // Snapshots all settings at launch; the nullable flags collapse to false when
                // null, and each key uses the resolved entity or else the typed text, as the KeyId
                // getters do.
                CustomerMalingProcessArgs customerMalingProcessArgs = new CustomerMalingProcessArgs
                {
                    SendEmails = _sendEmail,
                    ExportPdfs = _exportPdf,
                    Engine = engine,
                    SelectedLayout = SelectedLayoutsHTML,
                    InitialCustomerKeyId = ((_initialCustomer != null) ? _initialCustomer.KeyId : _initialCustomerString),
                    FinalCustomerKeyId = ((_finalCustomer != null) ? _finalCustomer.KeyId : _finalCustomerString),
                    StartDate = _startDate,
                    EndDate = _endDate,
                    IsATeste = isATeste,
                    TestEmail = _testEmail,
                    SendCustomerExtract = SendCustomerExtract.GetValueOrDefault(),
                    SendLiquidationWarning = _sendLiquidationWarning.GetValueOrDefault(),
                    GenerateMBreference = GenerateMBReference,
                    OnlyIncludeWithDueValues = OnlyIncludeWithDueValues.GetValueOrDefault(),
                    Contacts = senderType,
                    EmailList = emailList,
                    ExporDirectory = _exportDirectory
                };
                BackgroundProcess backgroundProcess = new BackgroundProcess
                {
                    Name = Language.Translate(45056),
                    Description = Language.Translate(45057),
                    ProgressDescription = Language.Translate(45058),
                    AllowLog = true
                };
                // Handlers are attached before Register and Start, so they are already in place
                // when the process runs.
                backgroundProcess.DoWork += DoWork;
                backgroundProcess.RunWorkerCompleted += RunWorkerCompleted;
                BackgroundProcessManager.Register(backgroundProcess);
                backgroundProcess.Start(customerMalingProcessArgs, true);
            }
            catch (Exception ex)
            {
                // Failures raised while preparing are logged to mailing.log, shown to the user,
                // and still signal SendingEmailFinished so listeners are not left waiting.
                Log.Write(ex.Message, Constant.PathLog + "mailing.log");
                MessageDispatcher.Show(ex.Message, Language.Translate(45059), MessageButton.OK, MessageImage.Error);
                this.SendingEmailFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs as the process's work handler. It replaces the shared helper with one configured
        /// from the view model's current fields for export, dates, directory and MB reference,
        /// while everything else comes from the snapshot in e.Argument.
        /// </summary>
        private void DoWork(object sender, ProcessEventArgs e)
        {
            CustomerMalingProcessArgs argument = e.Argument as CustomerMalingProcessArgs;
            _ = argument.Engine;
            BackgroundProcess worl = sender as BackgroundProcess;
            _helperSendDueNotices = new HelperSendDueNotices
            {
                ExportPdf = _exportPdf,
                StartDate = _startDate,
                EndDate = _endDate,
                ExportDirectory = _exportDirectory,
                GenerateMBReference = GenerateMBReference
            };
            _helperSendDueNotices.SendExecute(argument, worl, e);
        }

        /// <summary>
        /// Signals SendingEmailFinished before any check, so listeners hear of completion even when
        /// the result is not an HtmlMailingEngine or the sender is not a BackgroundProcess.
        /// </summary>
        private void RunWorkerCompleted(object sender, ProcessCompletedEventArgs args)
        {
            this.SendingEmailFinished?.Invoke(this, EventArgs.Empty);
            if (!(args.Result is HtmlMailingEngine engine))
            {
                return;
            }
            if (!(sender is BackgroundProcess backgroundProcess))
            {
                return;
            }
            // Engine log lines are joined with newlines into mailing.log, followed by any error
            // message, and a single success or error summary is then added to the process log
            // based on HasErrors.
            Log.Write(string.Join("\n", engine.GetLog()), Constant.PathLog + "mailing.log");
            if (!string.IsNullOrEmpty(args.Error?.Message))
            {
                Log.Write(args.Error.Message, Constant.PathLog + "mailing.log");
            }
            backgroundProcess.AddLog(engine.HasErrors ? Language.Translate(45127) : Language.Translate(45128));
        }

        public event EventHandler SendingEmailFinished;

        /// <summary>
        /// Argument bag passed to BackgroundProcess.Start and read back in DoWork; it holds plain
        /// values copied when SendEmails runs, plus the engine and layout references.
        /// </summary>
        public class CustomerMalingProcessArgs
        {
            public bool SendEmails { get; set; }

            public bool ExportPdfs { get; set; }

            public HtmlMailingEngine Engine { get; internal set; }

            public string InitialCustomerKeyId { get; set; }

            public string FinalCustomerKeyId { get; set; }

            public DateTime StartDate { get; set; }

            public DateTime EndDate { get; set; }

            public Layout SelectedLayout { get; set; }

            public bool IsATeste { get; set; }

            public string TestEmail { get; set; }

            public bool SendCustomerExtract { get; set; }

            public bool SendLiquidationWarning { get; set; }

            public bool GenerateMBreference { get; set; }

            public bool OnlyIncludeWithDueValues { get; set; }

            public SendEmailContacts Contacts { get; set; }

            public List<string> EmailList { get; set; }

            public string ExporDirectory { get; set; }
        }
    }
}
