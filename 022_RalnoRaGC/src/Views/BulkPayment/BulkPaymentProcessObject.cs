/*
 * Runs the processing step of the bulk payment wizard and, afterwards, the optional SEPA credit
 * transfer export. SetArgs must be called before Process. Process locks the wizard and starts a
 * BackgroundWorker whose SaveDocuments handler reads _args throughout. That handler prepares,
 * validates and saves each document through one ReceiptDocumentManager, collecting saved
 * documents, error messages and progress lines. SaveDocumentsFinished marks the run complete,
 * unlocks the wizard, records any escaped exception, raises ProcessFinished and notifies
 * IsProcessCompleted. ExportSEPAPayment later passes the saved documents and the debtor account to
 * SEPADocManager, and CreateNew supplies the BulkPaymentProcessView slide that drives and observes
 * this object.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XDSepa.DirectDebitImplementation;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// Processo de PagamentoBulk
    /// </summary>
    public class BulkPaymentProcessObject : IWizardObject, INotifyPropertyChanged
    {
        #region Membros de Instância

        private string _keyId;
        private string _progress;
        private bool _isProcessStarted;
        private bool _isProcessCompleted;
        private List<string> _errorList;
        private bool _unhandledException;
        private BulkPaymentsWizard _wizard;
        private BulkPaymentProcessArgs _args;
        private List<string> _progressDetails;
        private List<ReceiptDocument> _savedDocuments;
        private BulkPaymentSetupObject _setup;


        #endregion

        #region Construtor
        public BulkPaymentProcessObject(WizardBarItem barItem, BulkPaymentsWizard wizard)
        {
            _keyId = barItem.KeyId;
            BarItem = barItem;
            _wizard = wizard;

            // The setup object is looked up once, here; if the wizard holds none, _setup stays
            // null and CanGenerateSEPA can never become true.
            _setup = (BulkPaymentSetupObject)_wizard.ObjectsList.FirstOrDefault(x => x is BulkPaymentSetupObject);
        }

        #endregion

        #region Eventos

        public event EventHandler ProcessFinished;
        public event PropertyChangedEventHandler PropertyChanged;
        public event ProgressChangedEventHandler ProgressChanged;
        #endregion

        #region Membros Publicos

        public bool CanGenerateSEPA
        {
            get
            {

                // Becomes true once the worker has finished, even when some documents failed,
                // provided the setup step asked for a SEPA document.
                return _isProcessCompleted && _setup != null && _setup.GenerateSepaDocument;
            }
        }
        public bool IsProcessStarted
        {
            get { return _isProcessStarted; }
        }

        public bool IsProcessCompleted
        {
            get
            {
                return _isProcessCompleted;
            }
        }

        /// <summary>
        /// Null until SaveDocuments runs, because the list is only created there.
        /// </summary>
        public List<ReceiptDocument> SavedDocuments
        {
            get
            {
                return _savedDocuments;
            }
        }

        public string PaymentMechanism
        {
            get
            {
                // Returns an empty string when no args or no payment type have been set, so
                // callers comparing mechanisms simply get no match.
                if (_args != null && _args.PaymentType != null)
                {
                    return _args.PaymentType.PaymentMechanism;
                }

                return string.Empty;
            }
        }

        public void SetArgs(BulkPaymentProcessArgs args)
        {
            _args = args;
        }
        public void Process()
        {
            // The wizard stays locked until SaveDocumentsFinished calls UnLockAfterProcess.
            _wizard.LockForProcess();

            // Set before the worker starts, so the view's CanNavigatePreviousSlide blocks going
            // back from this point on.
            _isProcessStarted = true;

            BackgroundWorker bkg = new BackgroundWorker();

            bkg.DoWork += SaveDocuments;

            bkg.WorkerReportsProgress = true;

            // Inside the class, ProgressChanged names the delegate field, so only the handlers
            // subscribed at the time Process is called receive progress.
            bkg.ProgressChanged += ProgressChanged;

            bkg.RunWorkerCompleted += SaveDocumentsFinished;

            bkg.RunWorkerAsync();
        }

        public string Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                // SaveDocuments sets this from the worker thread, so PropertyChanged for Progress
                // is raised off the UI thread.
                RaisePropertyChanged("Progress");
            }
        }

        public List<string> ErrorList
        {
            get { return _errorList; }
        }

        public bool UnhandledException
        {
            get { return _unhandledException; }
        }

        public List<string> ProgressDetails
        {
            get
            {
                return _progressDetails;
            }
        }


        public void ExportSEPAPayment()
        {

            // Does nothing until processing has completed.
            if (_isProcessCompleted)
            {
                GenericDialogView dialog = null;
                BulkPaymentSEPAExport export = new BulkPaymentSEPAExport();

                dialog = new GenericDialogView(export, Language.Translate(41072),
                a =>
                {

                    // Returning without setting DialogResult keeps the dialog open, so the user
                    // can correct a missing path or a past payment date.
                    if (string.IsNullOrEmpty(export.ExportPath))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41073));
                        return;
                    }

                    // Only the date part of today is compared, so any payment date from today
                    // onward is accepted.
                    if (export.PaymentDate < DateTime.Now.Date)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41075));
                        return;
                    }

                    dialog.DialogResult = true;
                },
                a => dialog.DialogResult = false, null, true, false);

                dialog.ResizeMode = ResizeMode.NoResize;

                // A null dialog result is treated the same as confirmation.
                if (dialog.ShowDialog() ?? true)
                {
                    Action action = () =>
                    {
                        SEPADocManager sepaDocManager = new SEPADocManager();

                        // Every document saved in this run is exported, with the debtor account
                        // chosen earlier as the source account.
                        FunctionResponse response = sepaDocManager.ExportCreditTransfer(_savedDocuments,
                            _args.DebtorAccount, export.PaymentDate, export.ExportPath);

                        if (response.Success)
                        {
                            // A successful export can still carry messages; these are shown as a
                            // list, otherwise the export path is reported.
                            if (response.ErrorList.Count > 0)
                            {
                                MessageDispatcher.ShowMessageList<string>(Language.Translate(41076),
                                    Language.Translate(41021), response.ErrorList);
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage("", string.Format(Language.Translate(41078), export.ExportPath));
                            }
                        }
                        else
                        {
                            MessageDispatcher.ShowMessageList<string>(Language.Translate(41080),
                                    Language.Translate(41021), response.ErrorList);
                        }
                    };
                    // The export runs inside the waiting dialog, which shows a message while the
                    // action executes.
                    WaitingDialog.ShowWaitingDialog(Language.Translate(30284), action);
                }
            }
        }

        #endregion

        #region Funcionalidades

        /// <summary>
        /// Runs the checks in order and shows only the first failing message. It rejects a run that
        /// already saved documents, then a missing debtor account, then a debtor account whose Id
        /// is not positive.
        /// </summary>
        public bool Validate()
        {
            bool result = true;
            if (_savedDocuments.Count > 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41087));

                result = false;
            }

            else if (_args.DebtorAccount == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41088));

                result = false;
            }

            else if (_args.DebtorAccount.Id <= 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41021), Language.Translate(41089));

                result = false;
            }

            return result;
        }

        #endregion

        #region Dados Privados

        private void SaveDocuments(object sender, DoWorkEventArgs e)
        {
            // The three result lists are recreated on every run, so results from an earlier run
            // are discarded.
            _errorList = new List<string>();
            _progressDetails = new List<string>();
            _savedDocuments = new List<ReceiptDocument>();

            var bkgWorker = (BackgroundWorker)sender;

            // The manager works on a clone of the current database rather than on the shared
            // instance.
            var db = Db.CurrentDatabase.Clone();

            int nDocuments = _args.Documents.Count;
            // One manager is reused for all documents, and Init is called once before the loop.
            var docManager = new ReceiptDocumentManager(db, _args.DocumentType.InvoiceType);
            docManager.Init();

            for (int i = 0; i < nDocuments; i++)
            {
                // Integer percentage after each document. With 4 documents it reports 25, 50, 75
                // and 100; with 3 it reports 33, 66 and 100. With no documents the loop never
                // runs, so there is no division by zero.
                if (bkgWorker.WorkerReportsProgress)
                    bkgWorker.ReportProgress((i + 1) * 100 / nDocuments);

                Progress = string.Format(Language.Translate(41081), i + 1, nDocuments);


                //set data
                docManager.CurrentDocument = _args.Documents[i];
                // Create date and payment type are applied before Calculate, so the totals copied
                // below reflect them.
                docManager.CurrentDocument.CreateDate = _args.CreateDate;
                docManager.SetPaymentType(_args.PaymentType);

                docManager.Calculate();


                // The business account id depends on the mechanism. For NU it is the debtor
                // account Id. For TB or CH it is the debtor account's EntityKeyId parsed as an
                // integer, or 0 if it is not numeric. Any other mechanism, or a missing debtor
                // account, leaves it at 0.
                int entityId = 0;
                var paymentMechanism = docManager.CurrentDocument.PaymentType.PaymentMechanism;
                if (paymentMechanism == "NU" && _args.DebtorAccount != null && _args.DebtorAccount.Id > 0)
                    entityId = _args.DebtorAccount.Id;

                else if (paymentMechanism == "TB" || paymentMechanism == "CH")
                {
                    if (_args.DebtorAccount != null && _args.DebtorAccount.Id > 0)
                    {
                        if (int.TryParse(_args.DebtorAccount.EntityKeyId, out entityId) == false)
                            entityId = 0;
                    }
                }


                // Each document gets exactly one payment detail covering its full TotalAmount.
                List<InvoicePaymentDetailsBE> pDetails = new List<InvoicePaymentDetailsBE>();

                InvoicePaymentDetailsBE pd = new InvoicePaymentDetailsBE()
                {
                    InvoiceNumber = docManager.CurrentDocument.Number,
                    SerieId = docManager.CurrentDocument.Series,
                    DocumentTypeId = docManager.CurrentDocument.Type,
                    PaymentMechanism = docManager.CurrentDocument.PaymentType.PaymentMechanism,
                    CurrencyId = docManager.CurrentDocument.Currency.Id,
                    CurrencyRate = docManager.CurrentDocument.Currency.EuroConvertionRate,
                    PaymentTypeId = docManager.CurrentDocument.PaymentType.Id,
                    IsChange = false,
                    Total = docManager.CurrentDocument.TotalAmount,
                    BusinessAccountId = entityId
                };


                // Bank details are attached only for TB or CH, and only when a debtor account with
                // a positive Id was chosen.
                if (docManager.CurrentDocument.PaymentType.PaymentMechanism == "TB" ||
                        docManager.CurrentDocument.PaymentType.PaymentMechanism == "CH")
                {
                    if (_args.DebtorAccount != null && _args.DebtorAccount.Id > 0)
                    {
                        string checkNumber = string.Empty;
                        int accountId = 0;

                        if (_args.AccountMatching != null)
                        {
                            // A matching row is found by the document's entity id and used only
                            // when its AccountId is positive, for cheques as well. A cheque takes
                            // its check number and a transfer takes its account id; otherwise
                            // these stay empty and 0.
                            var entityMatching = _args.AccountMatching.FirstOrDefault(x => x.Entitykey == docManager.CurrentDocument.EntityId);

                            if (entityMatching != null && entityMatching.AccountId > 0)
                            {
                                if (docManager.CurrentDocument.PaymentType.PaymentMechanism == "CH")
                                    checkNumber = entityMatching.CheckNumber;
                                else if (docManager.CurrentDocument.PaymentType.PaymentMechanism == "TB")
                                    accountId = entityMatching.AccountId;
                            }
                        }

                        PaymentBankDetail pbd = new PaymentBankDetail()
                        {
                            Guid = Guid.NewGuid(),
                            Number = docManager.CurrentDocument.Number,
                            SerieId = docManager.CurrentDocument.Series,
                            DocumentTypeId = docManager.CurrentDocument.Type,
                            PaymenTypeId = docManager.CurrentDocument.PaymentType.Id,
                            PaymentMechanism = docManager.CurrentDocument.PaymentType.PaymentMechanism,
                            Amount = docManager.CurrentDocument.TotalAmount,
                            DeferredDate = docManager.CurrentDocument.CreateDate.Date,
                            BankDescription = _args.DebtorAccount.Description,
                            BankKeyId = _args.DebtorAccount.EntityKeyId,
                            BusinessAccountId = entityId,
                            EntityBusinessAccountId = accountId,
                            AccountNumber = _args.DebtorAccount.IBAN,
                            CheckSequenceNumber = checkNumber
                        };

                        // The bank detail rides on the payment detail and is saved together with
                        // it.
                        pd.PaymentBankDetail = pbd;
                    }
                }

                pDetails.Add(pd);

                docManager.CurrentDocument.PaymentDetails = pDetails;
                // Exceptions from Validate or Save are caught per document and their message is
                // recorded, so one bad document does not stop the loop. A false Save records a
                // message with the entity id instead. Exceptions before this try, such as in
                // Calculate, end the whole worker and arrive in SaveDocumentsFinished.
                try
                {
                    docManager.Validate();

                    if (!docManager.Save())
                    {
                        _errorList.Add(string.Format(Language.Translate(41082), docManager.CurrentDocument.EntityId));
                    }

                    else
                    {
                        // Only documents that saved successfully are kept, and these are what the
                        // SEPA export and the slide's Result later use.
                        _savedDocuments.Add(docManager.CurrentDocument);

                        _progressDetails.Add(string.Format(Language.Translate(41083),
                            docManager.CurrentDocument.DocumentIdentifier));
                    }
                }
                catch (Exception ex)
                {
                    _errorList.Add(ex.Message);
                }
            }
        }


        /// <summary>
        /// BackgroundWorker raises this completion event on the synchronization context captured by
        /// RunWorkerAsync. The run is marked complete and the wizard unlocked even when the worker
        /// ended with an exception.
        /// </summary>
        private void SaveDocumentsFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            _isProcessCompleted = true;

            _wizard.UnLockAfterProcess();

            if (e.Error != null)
            {
                _errorList.Add(e.Error.Message);
                // The flag tells the view to show the unhandled-failure text rather than the
                // partial-error text.
                _unhandledException = true;
                Log.Write(e.Error);
            }

            // ProcessFinished is raised before IsProcessCompleted is notified, so handlers already
            // see IsProcessCompleted as true.
            if (ProcessFinished != null)
                ProcessFinished(this, EventArgs.Empty);

            RaisePropertyChanged("IsProcessCompleted");
        }
        #endregion

        #region IWizardObject

        public string KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                _keyId = value;
            }
        }

        public WizardBarItem BarItem { get; set; }


        /// <summary>
        /// Each call builds a new view around this same object, and that view subscribes to its
        /// events.
        /// </summary>
        public IWizardSlide CreateNew()
        {
            return new BulkPaymentProcessView(KeyId, this);
        }

        public Type GetSlideType()
        {
            return typeof(BulkPaymentProcessView);
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Public so the view can refresh properties that have no notifying setter, such as
        /// CanGenerateSEPA and ProgressDetails.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
