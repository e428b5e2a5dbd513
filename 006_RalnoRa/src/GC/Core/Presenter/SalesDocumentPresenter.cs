/*
 * Drives the lifecycle of a sales, purchase or stock transaction document for a view. It creates
 * new documents, loads saved ones, checks whether a document may be saved or voided, collects
 * payment details and change, and converts a document into a new one that points back to its
 * origin. Most work is delegated to a SalesDocumentManager, and every method reads and writes that
 * manager's CurrentDocument. The view answers request events (status reason, payment details,
 * references, column refresh) by setting Handled on the event arguments. InitializeNew or
 * LoadSalesDocument must run first, because they fill CurrentDocument, the payment documents and
 * the bank receipt that later checks rely on, and both end by raising DocumentInitialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.License;
using RalnoRa.Presenter;
using RalnoRa.Scales;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter over ItemTransactionDocument. Dispose detaches every request handler and disposes
    /// the manager; the finalizer only detaches handlers.
    /// </summary>
    public class SalesDocumentPresenter : PresenterBase<ItemTransactionDocument>, IDisposable
    {
        /// <summary>
        /// Decides which document class LoadSalesDocument builds and which configured types the
        /// list methods return. Delete asks for a void reason only when this is Sales.
        /// </summary>
        private EDocumentType _docType;
        /// <summary>
        /// Type id whose grid columns are currently loaded. It starts at 0, so the first
        /// OnDocumentInitialized loads columns unless the current document's Type is itself 0.
        /// </summary>
        private int _loadedColumnsDocId = 0;
        /// <summary>
        /// StockFlow.None turns off stock-flow filtering in GetStockDocumentsTypesList; any other
        /// value keeps only types with that flow.
        /// </summary>
        private StockFlow _stockFlow;

        private SalesDocumentManager _salesManager;
        /// <summary>
        /// Payment documents found for the loaded document. Any entry makes CanSaveDocument fail,
        /// and InitializeNew clears the list so a new document starts unblocked.
        /// </summary>
        private List<DocumentIdentifier> _paymentDocuments;
        /// <summary>
        /// Bank receipt of the loaded document, or null when there is none or a new document was
        /// started; read only through PaymentReceiptStatus.
        /// </summary>
        private BankReceipt _paymentReceipt;
        private DbUniversal _context;
        /// <summary>
        /// Entity with KeyId "0", looked up once in POS mode and assigned to new sales documents by
        /// InitializeNew.
        /// </summary>
        private Entity _finalConsumer;
        private bool _usePOSMode;
        //events
        public event DocumentInitializeEventHandler<ItemTransactionDocument> DocumentInitialized;
        /// <summary>
        /// These four are public delegate fields rather than events, so outside code can also
        /// assign or invoke them directly; this class raises each one only when it is non-null.
        /// </summary>
        public EventHandler<DocumentStatusReasonRequestEventArgs> DocumentStatusReasonRequest;
        public EventHandler<DocumentPaymentDetailsRequestEventArgs> DocumentPaymentDetailsRequest;
        public EventHandler<DocumentReferenceRequestEventArgs> DocumentReferenceDetailsRequest;
        public EventHandler UpdateViewColumnsRequest;

        /// <summary>
        /// Holds and shows the terminal payment detail during the refund step of Delete.
        /// </summary>
        private PaymentDetailsPresenter _paymentDetailsPresenter = new PaymentDetailsPresenter();

        /// <summary>
        /// One provider instance reused for every GA payment lookup by document Guid.
        /// </summary>
        private readonly GuitaPaymentDetailProvider _guitaPaymentDetailProvider = new GuitaPaymentDetailProvider();

        #region Constructors

        /// <summary>
        /// Convenience constructor with no stock-flow filter and POS mode off.
        /// </summary>
        public SalesDocumentPresenter(DbUniversal DataContext, EDocumentType DocType, DocumentNature SaleNature)
            : this(DataContext, DocType, SaleNature, StockFlow.None, false)
        {
        }

        /// <summary>
        /// Drops handler references only; the manager is disposed only through Dispose.
        /// </summary>
        ~SalesDocumentPresenter()
        {
            DocumentInitialized = null;
            DocumentStatusReasonRequest = null;
            DocumentPaymentDetailsRequest = null;
            DocumentReferenceDetailsRequest = null;
            UpdateViewColumnsRequest = null;
        }

        /// <summary>
        /// Creates a fresh manager for the given type, nature and stock flow. No document exists
        /// yet, so members that touch CurrentDocument need InitializeNew or LoadSalesDocument
        /// first.
        /// </summary>
        public SalesDocumentPresenter(DbUniversal DataContext, EDocumentType DocType, DocumentNature SaleNature, StockFlow stockFlow, bool UsePOSMode = false)
        {
            _usePOSMode = UsePOSMode;
            _context = DataContext;
            _docType = DocType;
            _salesManager = new SalesDocumentManager(DataContext, DocType, SaleNature, stockFlow);
            _paymentDocuments = new List<DocumentIdentifier>();
            _stockFlow = stockFlow;

            if (_usePOSMode)
            {
                // If the global list has no such entity, _finalConsumer stays null and
                // InitializeNew skips assigning one.
                _finalConsumer = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == "0");
            }
        }
        #endregion

        #region Properties

        public SalesDocumentManager SalesManager
        {
            get { return _salesManager; }
            set { _salesManager = value; }
        }

        public List<DocumentIdentifier> PaymentDocuments
        {
            get { return _paymentDocuments; }
        }

        /// <summary>
        /// Used by ValidateDeletion. A document without a receipt reports Paid, so a missing
        /// receipt never blocks deletion.
        /// </summary>
        public BankReceiptStatus PaymentReceiptStatus
        {
            get
            {
                if (_paymentReceipt == null)
                {
                    return BankReceiptStatus.Paid;
                }

                return _paymentReceipt.Status;
            }
        }

        public PaymentDetailsPresenter PaymentDetailsPresenter
        {
            get { return _paymentDetailsPresenter; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Fails only when the client country code is 351 and the current clock is earlier than the
        /// date GetLastOsDate returns. For any other country code it returns true without comparing
        /// dates.
        /// </summary>
        public static bool ValidateLastOsDate()
        {
            DocumentCounterProvider salesTransProvider = new DocumentCounterProvider();

            if (SolroMex.ClientCountryCode == 351 && DateTime.Now < salesTransProvider.GetLastOsDate())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The getter returns null when there is no manager, but the setter dereferences the
        /// manager unguarded.
        /// </summary>
        public ItemTransactionDocument CurrentDocument
        {
            get
            {
                if (_salesManager == null)
                {
                    return null;
                }
                return _salesManager.CurrentDocument;
            }
            set
            {
                _salesManager.CurrentDocument = value;
            }
        }

        public EDocumentType DocumentType
        {
            get { return _docType; }
        }

       

        /// <summary>
        /// Counter set by AlreadyExistsDocumentWithMbWayPayment and cleared by
        /// ResetVerificationMbwayPayment.
        /// </summary>
        public int VerificationMbwayPayment
        {
            get { return _verificationMbwayPayment; }
        }

        /// <summary>
        /// Counter set by AlreadyExistsDocumentWithGuitaPaid and cleared by
        /// ResetVerificationGuitaPayment.
        /// </summary>
        public int VerificationGuitaPayment
        {
            get { return _verificationGuitaPayment; }
        }

        #region PresenterBase members

        /// <summary>
        /// Listing by entity is not supported; GetAll returns the cached list for the current type
        /// and series.
        /// </summary>
        public override List<ItemTransactionDocument> GetEntityList(bool LoadFullData = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Chooses the lookup by the runtime type of id. Guid and string keys both go through new
        /// Guid(string), so a string that is not a Guid throws FormatException. A
        /// DocumentIdentifier is dispatched on TypeEntity.DocumentType: 0 loads SalesDocument, 1
        /// PurchaseDocument and 3 StockDocument. Any other value or key type returns null.
        /// </summary>
        public override ItemTransactionDocument GetEntity<K>(K id)
        {
            if (id is int)
            {
                int intId;
                // Gets an int out of the generic K by converting it to a string and parsing it
                // back.
                if (int.TryParse(Convert.ChangeType(id, typeof(string)) as string, out intId))
                {
                    return new SalesDocumentProvider().Get<SalesDocument>(intId);
                }
            }
            else if (id is Guid)
            {
                Guid guidId = new Guid(id.ToString());
                return new SalesDocumentProvider().Get<SalesDocument>(guidId);
            }
            else if (id is String)
            {
                Guid guidId = new Guid(id.ToString());
                return new SalesDocumentProvider().Get<SalesDocument>(guidId);
            }
            else if (id is DocumentIdentifier)
            {
                DocumentIdentifier docId = id as DocumentIdentifier;
                // Only these three DocumentType values are handled; any other value falls through
                // to null.
                if (docId.TypeEntity.DocumentType == 0)
                {
                    return new SalesDocumentProvider().Get<SalesDocument>(docId.Type, docId.Series, docId.Number);
                }
                if (docId.TypeEntity.DocumentType == 1)
                {
                    return new SalesDocumentProvider().Get<PurchaseDocument>(docId.Type, docId.Series, docId.Number);
                }
                if (docId.TypeEntity.DocumentType == 3)
                {
                    return new SalesDocumentProvider().Get<StockDocument>(docId.Type, docId.Series, docId.Number);
                }
            }

            return null;
        }

        /// <summary>
        /// The typed Save is not supported; Save(object) is the overload that saves.
        /// </summary>
        public override bool Save(ItemTransactionDocument value, bool isNew)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always returns false. The interactive void is the parameterless Delete().
        /// </summary>
        public override bool Delete(ItemTransactionDocument value)
        {
            return false;
        }

        /// <summary>
        /// Wraps ValidateDeletion. With finalCheck true a failed validation throws, and the catch
        /// turns that exception into a single ErrorList message with Success false.
        /// </summary>
        public FunctionResponse CanDeleteDocument(bool finalCheck)
        {
            FunctionResponse result = new FunctionResponse();
            result.Success = true;

            try
            {
                result.Success = ValidateDeletion(finalCheck);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorList.Add(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Collects every blocking reason instead of stopping at the first, so the caller gets the
        /// full list. Each failing check ANDs Success with false. Checks after the terminal-payment
        /// one dereference CurrentDocument unguarded, so a document must be loaded.
        /// </summary>
        public FunctionResponse CanSaveDocument()
        {
            FunctionResponse response = new FunctionResponse(true);
            // Consultation mode forbids saving regardless of the document's state.
            if (GlobalVars.ConsultationMode)
            {
                response.Success = false;
                response.ErrorList.Add(Localization.Language.Translate(37298)); //Atenção não pode guardar em modo consulta
            }

            // A saved document that already carries a terminal payment detail cannot be saved
            // again; a new document with one can.
            if (_salesManager.CurrentDocument?.PaymentDetails.Find(x => x.TPAPaymentDetail != null) != null && !_salesManager.CurrentDocument.IsNew)
            {
                response.ErrorList.Add(Localization.Language.Translate(41678));
                response.Success &= false;
            }

            // The loaded document already has payment documents attached.
            if (_paymentDocuments.Count > 0)
            {
                response.ErrorList.Add(Localization.Language.Translate(33871));

                response.Success &= false;

            }

            // InvoiceType DI and NR skip the detail checks, so those documents may be saved with
            // no lines.
            if (_salesManager.CurrentDocument.InvoiceType != "DI" && _salesManager.CurrentDocument.InvoiceType != "NR")
            {
                // A document counts as empty when it has no details, or only one detail whose
                // ItemKeyId is empty.
                if (_salesManager.CurrentDocument.Details.Count == 0)
                {
                    response.ErrorList.Add(Localization.Language.Translate(33872));

                    response.Success &= false;

                }


                else if (_salesManager.CurrentDocument.Details.Count == 1 && String.IsNullOrEmpty(((SalesDocumentDetail)_salesManager.CurrentDocument.Details[0]).ItemKeyId))
                {
                    response.ErrorList.Add(Localization.Language.Translate(33872));

                    response.Success &= false;

                }
            }

            // Closed documents cannot be saved.
            if (_salesManager.CurrentDocument.Closed)
            {
                response.ErrorList.Add(Localization.Language.Translate(38348));

                response.Success &= false;

            }

            // Deleted documents cannot be saved.
            if (_salesManager.CurrentDocument.Deleted)
            {
                response.ErrorList.Add(Localization.Language.Translate(33873));

                response.Success &= false;

            }

            // For a series whose SourceBilling is MobileApp, the message is added without changing
            // Success, so this case alone does not block saving.
            if (_salesManager.CurrentDocument.SeriesEntity != null && _salesManager.CurrentDocument.SeriesEntity.SourceBilling == (int)SourceBilling.MobileApp)
            {
                response.ErrorList.Add(Localization.Language.Translate(38870));
            }

            // Saved documents that reference an item contract cannot be saved again.
            if (IsContractConsumptionDocument)
            {
                response.ErrorList.Add(Localization.Language.Translate(40018));
                response.Success &= false;
            }

            return response;
        }

        /// <summary>
        /// Runs the manager's deletion validation first and adds receipt errors only when that
        /// passed. With finalCheck true, a failure throws DocumentValidationException carrying the
        /// combined message instead of returning false.
        /// </summary>
        public bool ValidateDeletion(bool finalCheck)
        {
            FunctionResponse response = _salesManager.ValidateDeletion(finalCheck);

            if (response.Success)
            {
                // Returned-with-error and issued receipts each add their own message; Paid, which
                // includes having no receipt, adds none.
                if (PaymentReceiptStatus == BankReceiptStatus.ReturnedWithError)
                {
                    response.AppendError(Localization.Language.Translate(36364));
                }
                else if (PaymentReceiptStatus == BankReceiptStatus.Issued)
                {
                    response.AppendError(Localization.Language.Translate(36365));
                }
            }

            if (finalCheck && !response.Success)
            {
                throw new DocumentValidationException(response.GetErrorMessage());
            }

            return response.Success;
        }

        /// <summary>
        /// Interactive void. It checks permission, asks for a reason or a yes/no confirmation, then
        /// either deletes a new suspended document or reverses terminal, MW, GA and cash-machine
        /// payments before voiding. Any refund failure returns before Void runs, leaving the
        /// document untouched. A failure in the final step builds its error from the last logged
        /// error.
        /// </summary>
        public FunctionResponse Delete()
        {
            // Only Sales documents ask for a void reason; other types get a yes/no confirmation.
            bool toPrompt = _docType == EDocumentType.Sales;
            string voidReason = null;

            if (!SystemSettings.CurrentUser.CheckActionPermission(_salesManager.CurrentDocument.TypeEntity, DocAction.Delete))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(30406), Localization.Language.Translate(39165));
                return new FunctionResponse(false);
            }

            // A new suspended document is discarded with a confirmation instead of a reason.
            if (toPrompt && _salesManager.CurrentDocument.IsNew && _salesManager.CurrentDocument.IsSuspended)
            {
                toPrompt = false;
            }


            if (toPrompt)
            {
                // An empty reason means no handler, an unhandled request or an empty answer, and
                // the deletion stops.
                voidReason = OnDocumentStatusReasonRequest();
                if (string.IsNullOrEmpty(voidReason))
                {
                    return new FunctionResponse(false);
                }
            }
            else
            {
                if (MessageDispatcher.Show(Localization.Language.Translate(33879), Localization.Language.Translate(33880), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                {
                    return new FunctionResponse(false);
                }
            }


            //Apaga se for suspenso
            if (_salesManager.CurrentDocument.IsNew && _salesManager.CurrentDocument.IsSuspended)
            {
                // If DeleteSuspended returns false, execution skips the void path and reaches the
                // generic error response at the end.
                if (SalesManager.DeleteSuspended())
                {
                    return new FunctionResponse(true);
                }
            }
            else
            {
                // The terminal refund is attempted only when the payment terminal module is
                // licensed, the document is a sale, terminal configuration exists and is enabled,
                // and the document has payment details.
                if (SolroMex.IsModuleActive(LicenseModules.Payment_Terminal) && _salesManager.IsSale && IniFile.TerminalConfiguration?.TerminalMisc?.TPAIngenicoConfig != null &&
                    IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration && CurrentDocument.PaymentDetails.Count > 0)
                {
                    // Matches the detail by the configured terminal payment type id; only the
                    // first match is refunded.
                    InvoicePaymentDetailsBE tpaPayment = CurrentDocument.PaymentDetails.FirstOrDefault(x => x.PaymentTypeId == IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PaymentTypeId);
                    // If the user answers No, or the detail has no terminal data, deletion
                    // continues without a terminal refund.
                    if (tpaPayment != null && tpaPayment.TPAPaymentDetail != null &&
                        MessageDispatcher.Show(Localization.Language.Translate(41681), Localization.Language.Translate(41680), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                    {

                        // Without a payment identification there is nothing to refund, so the
                        // deletion is aborted and logged.
                        if (string.IsNullOrEmpty(tpaPayment.TPAPaymentDetail.PaymentIdentification))
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(41682), Localization.Language.Translate(41683));
                            Log.Write(new Exception(Localization.Language.Translate(41684)));
                            return new FunctionResponse(false);
                        }

                        // Captured before the dialog and written back afterwards, so the saved
                        // receipt keeps the same Guid whatever the dialog did to the detail.
                        var receiptId = new Guid(tpaPayment.TPAPaymentDetail.Guid.ToString());
                        _paymentDetailsPresenter.PaymentDetail = tpaPayment;
                        // A false result from the dialog means the refund was not completed, and
                        // the void is aborted with a warning.
                        if (_paymentDetailsPresenter.ShowTPAPaymentDetail(tpaPayment.TPAPaymentDetail.PaymentIdentification))
                        {
                            try
                            {
                                _paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail.Guid = receiptId;
                                var tpaPaymentProvider = new TPAPaymentDetailProvider();
                                // Save errors are written to the terminal operation log and the
                                // general log, and they do not stop the void.
                                tpaPaymentProvider.SaveReceipt(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail, CurrentDocument.Guid, true);
                            }
                            catch (Exception ex)
                            {

                                LogTPAOperation.Write(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail, string.Empty);
                                Log.Write(ex);
                            }


                        }
                        else
                        {
                            MessageDispatcher.ShowWin8Style(Localization.Language.Translate(41685), Localization.Language.Translate(41680), MessageButton.OK, MessageImage.Warning, MessageResult.OK);
                            Log.Write(new Exception(Localization.Language.Translate(41686)));
                            return new FunctionResponse(false);
                        }

                    }
                }


                // Totals the NU cash payments that the cash machine must pay back. For example NU
                // lines of 20.00 and 5.50 plus a 10.00 card line give 25.50.
                decimal RtotalValue = 0;
                if (_salesManager.CurrentDocument.PaymentDetails != null && _salesManager.CurrentDocument.PaymentDetails.Count > 0)
                {
                    foreach (var paymentDetail in _salesManager.CurrentDocument.PaymentDetails)
                    {
                        if (paymentDetail.PaymentMechanism == PaymentMechanism.NU.ToString())
                        {
                            RtotalValue += paymentDetail.Total;
                        }

                        // Each MW detail triggers RefundMbWayPayment; a failed refund aborts
                        // before the document is voided.
                        if (paymentDetail.PaymentMechanism == PaymentMechanism.MW.ToString() && !RefundMbWayPayment())
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(30406), Localization.Language.Translate(46076));
                            return new FunctionResponse(false);
                        }

                        // GA details are refunded through CheckPaymentMechanismIsGuita; other
                        // mechanisms pass straight through it.
                        if (!CheckPaymentMechanismIsGuita(paymentDetail))
                        {
                            return new FunctionResponse(false);
                        }
                    }
                }

                // The machine pays out only when the cash total is positive and a machine is
                // configured. If WaitForCompletion returns false, the void is abandoned.
                if (RtotalValue > 0 && CashMachine.HasConfiguredMachine)
                {
                    var machineManager = new CashMachineTransactionManager();

                    //Call Machine to refund cash payments.
                    machineManager.Payment(RtotalValue);
                    if (!machineManager.WaitForCompletion())
                    {
                        return new FunctionResponse(false);
                    }
                }

                // The reason is stored before Void; it stays null on the confirmation path.
                _salesManager.CurrentDocument.StatusReason = voidReason;
                if (_salesManager.Void())
                {

                    ///Limpa referencias
                    _salesManager.CurrentDocument.DocumentReferences.Clear();
                    // After a successful void, the in-memory document and detail references are
                    // cleared; details with null reference lists are skipped.
                    foreach (SalesDocumentDetail detail in _salesManager.CurrentDocument.Details)
                    {
                        if (detail.DetailReferences != null)
                        {
                            detail.DetailReferences.Clear();
                        }
                    }

                    return new FunctionResponse(true);
                }
            }

            // Reached when DeleteSuspended or Void returns false. The message comes from
            // Log.GetLastError when one exists, otherwise from a generic translation.
            FunctionResponse res = new FunctionResponse(false);
            Exception lEx = Log.GetLastError();
            res.AppendError(lEx == null ? Localization.Language.Translate(37819) : lEx.Message);
            return res;

        }

        /// <summary>
        /// Returns false only for a GA detail whose refund produced non-empty text other than the
        /// literal "Aceitado"; that text is shown as the error. An empty result, which means no GA
        /// record was found, counts as success.
        /// </summary>
        private bool CheckPaymentMechanismIsGuita(InvoicePaymentDetailsBE rpd)
        {
            bool result = true;
            if (rpd.PaymentMechanism == PaymentMechanism.GA.ToString())
            {
                string paymentResult = CancelDocRefundGuita();
                if (paymentResult != "Aceitado" && !String.IsNullOrEmpty(paymentResult))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(30406), paymentResult);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// With no MW record for the current document there is nothing to refund, and it returns
        /// true. Otherwise it refunds the document's PaidAmount against the stored transaction id
        /// and returns the refund's result.
        /// </summary>
        private bool RefundMbWayPayment()
        {
            var paymentMbWayDetail = new PaymentMBWayDetail();
            var mbWayPaymentDetailsProvider = new PaymentMBWayDetailsProvider();
            var paymentData = mbWayPaymentDetailsProvider.GetByDocumentGuid(CurrentDocument.Guid);
            if (paymentData == null) return true;
            return paymentMbWayDetail.RefundPayment(paymentData.TransactionId, _salesManager.CurrentDocument.PaidAmount, _salesManager.CurrentDocument.DocumentIdentifier);
        }

        /// <summary>
        /// Returns an empty string when no GA record exists for the current document, which the
        /// caller treats as success.
        /// </summary>
        private string CancelDocRefundGuita()
        {
            var guitaPaymentDetail = new PaymentGuitaDetail();
            var paymentData = _guitaPaymentDetailProvider.GetByDocumentGuid(CurrentDocument.Guid);
            if (paymentData != null)
                return guitaPaymentDetail.RefundPayment(paymentData.TransactionId);

            return String.Empty;
        }

        /// <summary>
        /// Caches the SalesDocuments for the current type and series. It reloads when the cache is
        /// empty, when the first entry's type or series differ, or when the current number is more
        /// than one past the first entry's. First entry 10 with current 12 gives 10 − 12 = −2 &lt;
        /// −1, so it reloads; current 11 gives −1 and keeps the cache.
        /// </summary>
        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            SalesDocumentProvider provider = new SalesDocumentProvider(_context);
            DocumentSelectionCriteria dsc = new DocumentSelectionCriteria();
            dsc.SeriesId = _salesManager.CurrentDocument.Series;
            dsc.TypeId = _salesManager.CurrentDocument.Type;

            if (_DocumentList == null || _DocumentList.Count == 0)
            {
                _DocumentList = provider.GetForTypeAndSeries<SalesDocument>(dsc, false);
            }
            else
            {
                if (_DocumentList.Count > 0 &&
                    (_DocumentList[0].Type != _salesManager.CurrentDocument.Type || _DocumentList[0].Series != _salesManager.CurrentDocument.Series))
                {
                    _DocumentList = provider.GetForTypeAndSeries<SalesDocument>(dsc, false);
                }
                else if (_DocumentList.Count > 0 && _DocumentList[0].Number - _salesManager.CurrentDocument.Number < -1)
                {
                    _DocumentList = provider.GetForTypeAndSeries<SalesDocument>(dsc, false);
                }
            }

            #region Cross-Thread

            //HACK: Cross thread Issue
            //Cross thread Issue. The entities are changed
            for (int i = 0; i < _DocumentList.Count; i++)
            {
                // Skips entities whose KeyId is empty or "0", and those absent from the global
                // entity dictionary.
                if (!string.IsNullOrEmpty(_DocumentList[i].Entity.KeyId) && _DocumentList[i].Entity.KeyId != "0" &&
                    GlobalVars.GlobalDictionaryEntities != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(_DocumentList[i].Entity.KeyId))
                {
                    var found = GlobalVars.GlobalDictionaryEntities[_DocumentList[i].Entity.KeyId].Clone();
                    // The swap happens only when trimmed names match and non-empty VATs are equal.
                    // The cached clone replaces the document's entity but gets back the document's
                    // own key, name, VAT and address fields, so only the remaining fields come
                    // from the global cache.
                    if (found != null &&
                        !string.IsNullOrEmpty(found.Name) && !string.IsNullOrEmpty(_DocumentList[i].Entity.Name) && found.Name.Trim() == _DocumentList[i].Entity.Name.Trim() &&
                        !string.IsNullOrEmpty(found.Vat) && !string.IsNullOrEmpty(_DocumentList[i].Entity.Vat) && found.Vat == _DocumentList[i].Entity.Vat)
                    {
                        Entity oldEntity = _DocumentList[i].Entity;
                        _DocumentList[i].Entity = found;
                        _DocumentList[i].Entity.KeyId = oldEntity.KeyId;
                        _DocumentList[i].Entity.Name = oldEntity.Name;
                        _DocumentList[i].Entity.Vat = oldEntity.Vat;
                        _DocumentList[i].Entity.Address = oldEntity.Address;
                        _DocumentList[i].Entity.PostalCode = oldEntity.PostalCode;
                        _DocumentList[i].Entity.State = oldEntity.State;
                        _DocumentList[i].Entity.City = oldEntity.City;
                        _DocumentList[i].Entity.Country = oldEntity.Country;
                    }
                }
            }
            #endregion

            return _DocumentList;
        }

        /// <summary>
        /// Copies the current document's Closed flag onto its entry in the cached list, so the list
        /// reflects a close without reloading. Nothing happens if the cache is empty or has no
        /// matching identifier.
        /// </summary>
        public void UpdateFlagInMemory()
        {
            if (_DocumentList != null && _DocumentList.Count > 0)
            {
                var foundDocument = _DocumentList.FirstOrDefault(x => x.DocumentIdentifier == _salesManager.CurrentDocument.DocumentIdentifier);
                if (foundDocument != null)
                    foundDocument.Closed = _salesManager.CurrentDocument.Closed;
            }
        }

        /// <summary>
        /// Ignores both arguments and saves CurrentDocument through the manager.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return _salesManager.Save();
        }

        /// <summary>
        /// Casts the value and routes to the typed Delete, which returns false, not to the
        /// interactive Delete().
        /// </summary>
        public override bool Delete(object value)
        {
            return Delete((ItemTransactionDocument)value);
        }
        #endregion

        /// <summary>
        /// Active types of this presenter's document type, also filtered by the presenter's stock
        /// flow unless that is None.
        /// </summary>
        public List<XConfigDocumentsTypesBE> GetStockDocumentsTypesList()
        {
            List<XConfigDocumentsTypesBE> typesList = null;

            if (_stockFlow != StockFlow.None)
            {
                typesList = GlobalVars.GlobalListXConfigDocumentsTypes.Where(doc => doc.DocumentType == (int)_docType && doc.Inactive == false && doc.StockFlow == (int)_stockFlow).ToList();
            }
            else
            {
                typesList = GlobalVars.GlobalListXConfigDocumentsTypes.Where(doc => doc.DocumentType == (int)_docType && doc.Inactive == false).ToList();
            }

            return typesList;
        }

        public List<XConfigDocumentsTypesBE> GetDocumentsTypesList()
        {
            return GlobalVars.GlobalListXConfigDocumentsTypes.Where(doc => doc.DocumentType == (int)_docType && doc.Inactive == false).ToList();
        }

        /// <summary>
        /// A null or empty nature returns every active type of this document type; otherwise only
        /// types with that InvoiceType are returned.
        /// </summary>
        public List<XConfigDocumentsTypesBE> GetDocumentsTypesList(string NatureKeyId)
        {
            return GlobalVars.GlobalListXConfigDocumentsTypes.Where(doc => doc.DocumentType == (int)_docType && doc.Inactive == false && (String.IsNullOrEmpty(NatureKeyId) || doc.InvoiceType == NatureKeyId)).ToList();
        }

        /// <summary>
        /// Keeps inactive series. When offline, only series listed in the terminal's offline series
        /// are returned.
        /// </summary>
        public List<XConfigDocumentsSeriesBE> GetDocumentsSeriesList()
        {
            return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true).ToList();

        }

        /// <summary>
        /// For new documents, inactive series are hidden unless the user's preference shows them;
        /// the offline restriction also applies.
        /// </summary>
        public List<XConfigDocumentsSeriesBE> GetDocumentsSeriesListForNew()
        {

            return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => (!x.Inactive || SystemSettings.CurrentUser.Preferences.ShowInactiveSeriesInDocuments)
            && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();

        }

        /// <summary>
        /// Starts a blank document with no duplicate to copy.
        /// </summary>
        public void InitializeNew(bool resetDocument)
        {
            InitializeNew(resetDocument, null);
        }
        /// <summary>
        /// Resets payment state, initializes the manager from the duplicate or from scratch, then
        /// sets dates, salesman, payment mode and the POS consumer. It ends by raising
        /// DocumentInitialized with isNew true, which may reload columns.
        /// </summary>
        internal void InitializeNew(bool resetDocument, ItemTransactionDocument duplicate)
        {
            // Payment documents and the receipt belong to the previous document; left in place
            // they would block CanSaveDocument and change ValidateDeletion.
            _paymentDocuments.Clear();
            _paymentReceipt = null;
            if (duplicate != null)
            {
                _salesManager.Init(duplicate);

                //Remove a referencia caso seja uma cópia
                if (resetDocument)
                {
                    // When a copy is reset, the duplicate's MB reference is cleared after Init has
                    // run.
                    if (duplicate is SalesDocument)
                    {
                        ((SalesDocument)duplicate).MBReference = null;
                    }
                }
            }
            else
            {
                _salesManager.Init(resetDocument);
            }

            // The detail manager is reset after the document is initialized, so it works on the
            // new document.
            _salesManager.DetailManager.Init();
            XConfigDocumentsTypesBE docType = _salesManager.CurrentDocument.TypeEntity;

            // Shipment types, and types with a load or unload place, get both dates computed from
            // the creation date plus the configured minutes; the third value of the tuple is not
            // used. Other types get the current time for both.
            if (docType.IsShipmentDocument() || docType.HasLoadPlace() || docType.HasUnloadPlace())
            {
                (DateTime loadDate, DateTime unloadDate, DateTime newClosingDate) = SalesDocumentManager.CalculateLoadAndUnloadDates(
                        _salesManager.CurrentDocument.CreateDate,
                        GlobalVars.GlobalXConfigBE.OtherConfigurations.LoadDateAdditionMinutes);

                _salesManager.SetOriginalLoadPlaceDate(loadDate);
                _salesManager.SetUnloadPlaceDate(unloadDate);
            }
            else
            {
                _salesManager.SetOriginalLoadPlaceDate(DateTime.Now);
                _salesManager.SetUnloadPlaceDate(DateTime.Now);
            }

            // Salesman and default payment mode are set only for fresh documents; a duplicate
            // keeps its own.
            if (duplicate == null)
            {
                //set salesman
                _salesManager.SetDefaultSalesman();

                //set payment mode
                if (GlobalVars.GlobalListPaymentMode != null && GlobalVars.GlobalListPaymentMode.Count > 0)
                {
                    // Prefers the first mode with zero IncrementDays, otherwise the first
                    // configured mode. With no modes configured, the payment mode is left
                    // unchanged.
                    var pm = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.IncrementDays == 0);
                    if (pm != null)
                    {
                        _salesManager.SetPaymentMode(pm);
                    }
                    else
                    {
                        _salesManager.SetPaymentMode(GlobalVars.GlobalListPaymentMode[0]);
                    }
                }
            }
            else
            {
                // A duplicate passes a clone of its payment mode, and its payment type is forced
                // only when it has one.
                PaymentModeBE pm = duplicate.PaymentMode.Clone();

                _salesManager.SetPaymentMode(pm);

                if (duplicate.PaymentType != null)
                {
                    _salesManager.SetForcePaymentType(duplicate.PaymentType);
                }
            }

            //POS mode adds a final consumer entity if none is defined
            if (_usePOSMode && docType.DocumentType == 0 && _finalConsumer != null && duplicate == null)
            {
                // The POS consumer is set only on new, non-duplicate documents of DocumentType 0,
                // and only when it was found.
                _salesManager.SetEntity(_finalConsumer, false);
            }

            //POS Mode or Mobile Source Billing calculates the price Vat included per default. Also calculates the minimum value.
            _salesManager.SetExternalDocumentSourceBilling();
            _salesManager.FillOriginalBatches();
            OnDocumentInitialized(true);
        }

        private int _verificationMbwayPayment;
        private List<SalesDocument> _DocumentList;
        private int _verificationGuitaPayment;

        /// <summary>
        /// Returns true once an earlier call has counted an MW-paid origin, or when the origin was
        /// paid with MW and other origins are already listed. Trace: an MW origin, an empty list
        /// and one current detail raise the counter to 1 and return false, and the next call
        /// returns true. With more than one detail and no count, the payment records of the origin
        /// decide.
        /// </summary>
        public bool AlreadyExistsDocumentWithMbWayPayment(ItemTransactionDocument originDocument, ObservableCollection<ItemTransactionDocument> originDocumentsList)
        {
            if (_verificationMbwayPayment > 0)
            {
                return true;
            }

            var originDocumentWithMW = originDocument.PaymentDetails.Exists(x => x.PaymentMechanism == PaymentMechanism.MW.ToString());
            bool currentDocumenTwithotAssociations = CurrentDocument.Details.Count == 1;

            if (originDocumentWithMW && originDocumentsList.Count > 0)
            {
                return true;
            }

            if (originDocumentWithMW && currentDocumenTwithotAssociations)
            {
                _verificationMbwayPayment += 1;
            }

            if (CurrentDocument.Details.Count > 1)
            {
                if (_verificationMbwayPayment > 0)
                {
                    return true;
                }
                return CheckIsPaidWithMBWay(originDocument.Guid);
            }
            return false;
        }

        /// <summary>
        /// True when any MW payment record exists for the given document Guid.
        /// </summary>
        public bool CheckIsPaidWithMBWay(Guid originDocument)
        {
            var provider = new PaymentMBWayDetailsProvider();
            var data = provider.GetByDocumentGuid(originDocument);

            return data != null;
        }

        /// <summary>
        /// The counter is cleared only once the document is back to a single detail; with more
        /// details it is kept.
        /// </summary>
        public void ResetVerificationMbwayPayment()
        {
            if (_verificationMbwayPayment > 0 && CurrentDocument.Details.Count == 1)
            {
                _verificationMbwayPayment = 0;
            }
        }

        /// <summary>
        /// With no existing columns, the new set is used as is. Otherwise the existing collection
        /// is merged in place: columns matched by FieldName take the type's settings, unmatched
        /// ones are removed and the leftover new columns are appended. UpdateViewColumnsRequest is
        /// raised, with the columns as sender, only on the merge path.
        /// </summary>
        public void LoadSaleViewColumns(ObservableCollection<Framework.Column> overrideColumns = null)
        {
            ObservableCollection<Column> newCalumns;

            if (overrideColumns == null)
            {
                newCalumns = GetDocTypeViewColumns();
            }
            else
            {
                newCalumns = overrideColumns;
            }

            if (_salesManager.Columns == null)
            {
                _salesManager.Columns = newCalumns;
            }
            else//Update Columns
            {
                Column currentColumn;
                Column foundColumn;
                // Iterates backwards so removing an entry does not skip the next one.
                for (int i = _salesManager.Columns.Count - 1; i >= 0; i--)
                {
                    foundColumn = newCalumns.FirstOrDefault(x => x.FieldName == _salesManager.Columns[i].FieldName);

                    if (foundColumn != null)//Update Properties
                    {
                        //brings the current value (the same values from database)
                        currentColumn = _salesManager.Columns[i];

                        //takes the settings of the document type column
                        currentColumn.FieldCaption = foundColumn.FieldCaption;
                        currentColumn.VisibleIndex = foundColumn.VisibleIndex;
                        currentColumn.Visible = foundColumn.Visible;
                        currentColumn.ReadOnly = foundColumn.ReadOnly;

                        currentColumn.Editable = foundColumn.Editable;
                        currentColumn.EnterKeyFocusable = foundColumn.EnterKeyFocusable;

                        // A hidden column left at index 0 is moved to −1.
                        if (!currentColumn.Visible && currentColumn.VisibleIndex == 0)//Hidden
                        {
                            currentColumn.VisibleIndex = -1;
                        }

                        // Each match is removed from the new set, so only columns that did not
                        // exist before are appended below.
                        newCalumns.Remove(foundColumn);
                    }
                    else
                    {
                        _salesManager.Columns.Remove(_salesManager.Columns[i]);
                    }
                }

                foreach (Column column in newCalumns)
                {
                    _salesManager.Columns.Add(column);
                }

                if (UpdateViewColumnsRequest != null)
                {
                    UpdateViewColumnsRequest(_salesManager.Columns, null);
                }

            }

            // Recorded so OnDocumentInitialized reloads columns only when the document type
            // changes.
            _loadedColumnsDocId = _salesManager.CurrentDocument.Type;
        }

        /// <summary>
        /// A number exists when it does not exceed the stored counter for the type and series. With
        /// counter 25, number 25 gives true and 26 false; with no counter it gives false. Document
        /// rows are not consulted.
        /// </summary>
        public bool SaleTransactionExists(int type, int series, int number)
        {
            DocumentCounterProvider provider = new DocumentCounterProvider(_context);
            XConfigDocumentsCountersBE counters = provider.Get(type, series);


            if (counters == null || number > counters.Counter)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Permission is checked only when the type id is found in the global list. The class
        /// loaded follows _docType, and unknown types fall back to SalesDocument with its MB
        /// reference. A missing document throws inside the try, is logged, and returns false.
        /// </summary>
        public bool LoadSalesDocument(int type, int series, int number)
        {
            SalesDocumentProvider provider = new SalesDocumentProvider(_context);
            XConfigDocumentsTypesBE docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == type);

            if (docType != null && !SystemSettings.CurrentUser.CheckActionPermission(docType, DocAction.Edit))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32275), Localization.Language.Translate(40880));
                return false;
            }

            try
            {
                _paymentReceipt = null;
                ItemTransactionDocument document = null;

                if (_docType == EDocumentType.Sales)
                {
                    document = provider.Get<SalesDocument>(type, series, number);
                    if (document != null)
                    {
                        ((SalesDocument)document).MBReference = new MBReferenceProvider().GetForDocument(document.Guid);
                    }
                }
                else if (_docType == EDocumentType.Purchase)
                {
                    document = provider.Get<PurchaseDocument>(type, series, number);
                }
                else if (_docType == EDocumentType.Stock)
                {
                    document = provider.Get<StockDocument>(type, series, number);
                }
                else
                {
                    document = provider.Get<SalesDocument>(type, series, number);
                    if (document != null)
                    {
                        ((SalesDocument)document).MBReference = new MBReferenceProvider().GetForDocument(document.Guid);
                    }
                }

                if (document != null)
                {
                    return LoadSalesDocument(document);
                }
                else
                {
                    throw new Exception(Localization.Language.Translate(41687));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return false;
        }

        /// <summary>
        /// Makes the document current and loads its related data. With raiseEvents false,
        /// DocumentInitialized and the column reload are skipped. A null document or any exception
        /// is logged and returns false.
        /// </summary>
        public bool LoadSalesDocument(ItemTransactionDocument document, bool raiseEvents = true)
        {
            try
            {
                _paymentReceipt = null;
                ItemTransactionDocument loadedDocument = document;

                if (loadedDocument != null)
                {
                    _salesManager.CurrentDocument = loadedDocument;
                    // The default tax point date is taken from the first detail, read as a
                    // SalesDocumentDetail.
                    if (_salesManager.CurrentDocument.Details.Count > 0)
                    {
                        _salesManager.DefaultTaxPointDate = (_salesManager.CurrentDocument.Details[0] as SalesDocumentDetail).TaxPointDate;
                    }
                    _salesManager.SetSalesmanId(loadedDocument.SalesManId);

                    SalesDocumentProvider provider = new SalesDocumentProvider(_context);
                    // Payment documents loaded here make CanSaveDocument fail when any exist.
                    _paymentDocuments = provider.GetPaymentDocuments(loadedDocument.Type, loadedDocument.Series, loadedDocument.Number);

                    //check for voucher
                    if (loadedDocument.TypeEntity.InvoiceType.Equals("VCH") || loadedDocument.TypeEntity.IsFiscalSaleDocument())
                    {
                        // Vouchers are fetched for VCH types and fiscal sale documents.
                        var vProvider = new VoucherProvider(_context);
                        loadedDocument.IssuedVoucher = vProvider.GetForDocument(loadedDocument.Guid);
                    }

                    BankReceiptProvider bankProvider = new BankReceiptProvider(_docType, _context);
                    // This receipt feeds PaymentReceiptStatus, which ValidateDeletion uses.
                    _paymentReceipt = bankProvider.Get(loadedDocument.Guid);

                    //FetchBalanceData
                    EntityProvider entityProvider = new EntityProvider(_context);
                    // Balance is fetched only for an entity with a KeyId that is neither empty nor
                    // "0".
                    if (!string.IsNullOrEmpty(document.Entity?.KeyId) && document.Entity.KeyId != "0")
                    {
                        //Cross thread Issue. FetchBalanceData in multiple place with Balance in DocumentDetailsGrid
                        document.Entity.BalanceData = entityProvider.GetEntityBalance(document.Entity.KeyId);
                    }

                    // Documents used as origins for contract regularization are recalculated on
                    // load.
                    if (document.HasBeenUsedForOriginReferences(DocumentRelationType.AssociatedContractsRegularization))
                    {
                        Calculate();
                    }

                    if (raiseEvents)
                    {
                        OnDocumentInitialized(false);
                    }
                    return true;

                }
                else
                {
                    throw new Exception(Localization.Language.Translate(41687));
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return false;
        }

        /// <summary>
        /// Reloads columns when the current type differs from the loaded one, then raises
        /// DocumentInitialized with the flag and the current document.
        /// </summary>
        public void OnDocumentInitialized(bool isNew)
        {
            if (_loadedColumnsDocId != _salesManager.CurrentDocument.Type)
            {
                LoadSaleViewColumns();
            }

            if (DocumentInitialized != null)
            {
                DocumentInitialized(this, new DocumentInitializeEventArgs<ItemTransactionDocument>(isNew, _salesManager.CurrentDocument));
            }
        }

        public int LoadedColumnsDocId
        {
            get { return _loadedColumnsDocId; }
            set { _loadedColumnsDocId = value; }
        }

        /// <summary>
        /// Asks the view for a void reason of at most 50 characters. It returns empty when there is
        /// no handler or the request is not Handled, which Delete treats as a cancel.
        /// </summary>
        public string OnDocumentStatusReasonRequest()
        {
            if (DocumentStatusReasonRequest != null)
            {
                var eventArgs = new DocumentStatusReasonRequestEventArgs();
                eventArgs.TextMaxLength = 50;
                DocumentStatusReasonRequest(this, eventArgs);
                if (eventArgs.Handled)
                {
                    return eventArgs.StatusReason;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The search opens preselected on the document's salesman id; returns true when a user is
        /// chosen.
        /// </summary>
        public bool FindUser(out UserBE user, string searchString)
        {
            UserPresenter presenter = new UserPresenter();
            user = Search.FindEntity<UserBE>(presenter, new UserBE() { Id = _salesManager.CurrentDocument.SalesManId }, searchString, true, false);

            return user != null;
        }

        /// <summary>
        /// Preselects the current detail's user from the employee list; with no current detail the
        /// search starts with nothing selected.
        /// </summary>
        public bool FindUserDetail(out UserBE user, string searchString = "")
        {
            UserPresenter presenter = new UserPresenter();
            if (_salesManager.DetailManager.CurrentDetail != null)
            {
                int currentUserId = _salesManager.DetailManager.CurrentDetail.UserId;
                user = Search.FindEntity<UserBE>(presenter, GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == currentUserId), searchString, true, true);
            }
            else
            {
                user = Search.FindEntity<UserBE>(presenter, null, searchString, true, true);
            }

            return user != null;
        }

        /// <summary>
        /// Picks items for the current detail. In edit mode, multiple selection is allowed: one
        /// pick sets the detail's item, and several picks are imported as new lines with quantity
        /// 1. Otherwise a single search opens on the detail's current item.
        /// </summary>
        public bool FindItem(out ItemBE item, string baseFilter = "")
        {
            int defaultQty = 1;
            ItemPresenter presenter = new ItemPresenter(true);
            ItemBE itemOriginal = null;
            bool editMode = false;
            item = null;

            if (_docType == EDocumentType.Purchase)
            {
                presenter.HideCompositeItems = true;
            }

            //It means it isn't the first item
            if (_salesManager.DetailManager.CurrentDetail != null)
            {
                itemOriginal = GetValidatedItemFromDetail();
                // Edit mode needs active protection and a current detail whose State is New.
                editMode = !SolroMex.IsActiveProtectionExpired && _salesManager.DetailManager.CurrentDetail.State == DetailStateType.New;
            }

            if (editMode)
            {
                var itemBEs = Search.FindMultiple<ItemBE>(presenter, baseFilter, !_usePOSMode, true);
                if (itemBEs != null && itemBEs.Count > 0)
                {
                    item = ((ItemBE)itemBEs[0]);
                    if (itemBEs.Count == 1)
                    {
                        _salesManager.DetailManager.SetItem(item);
                        // Re-reads the detail after SetItem and returns the cached global item
                        // only when the detail's key differs from the picked one.
                        ItemBE newItem = GetValidatedItemFromDetail(item, true);
                        if (newItem != null)
                        {
                            item = newItem;
                        }
                    }
                    else
                    {
                        // Each selected item becomes an import line with quantity 1, then the
                        // detail manager is reset.
                        List<ItemDetailImport> itemList = new List<ItemDetailImport>(itemBEs.Count);
                        foreach (ItemBE itbe in itemBEs)
                        {
                            itemList.Add(new ItemDetailImport() { KeyId = itbe.KeyId, Quantity = defaultQty });
                        }

                        var result = _salesManager.ImportDetails(itemList, false);
                        _salesManager.DetailManager.Init();
                        if (!result.Success)
                        {
                            // More than three errors are shown as a list, fewer through the
                            // standard error message.
                            if (result.ErrorList.Count > 3)
                            {
                                MessageDispatcher.ShowMessageList(Localization.Language.Translate(41689), Localization.Language.Translate(41688), result.ErrorList);
                            }
                            else
                            {
                                result.ShowErrorMessage(true);
                            }

                        }
                    }

                    // Returns true even when the import reported errors; item is then the first
                    // selected entry.
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // The single search opens on the detail's current item, and a chosen item is set on
            // the detail.
            item = Search.FindEntity<ItemBE>(presenter, itemOriginal, baseFilter, !_usePOSMode, true);
            if (item != null)
            {
                _salesManager.DetailManager.SetItem(item);
            }

            return item != null;
        }

        /// <summary>
        /// With checkDifference false, it returns the global dictionary entry for the detail's item
        /// key, or null. With checkDifference true, it returns the dictionary entry only when the
        /// detail's key differs from originalItem; if the keys match, it returns the detail's own
        /// item. An empty key or a missing detail gives null.
        /// </summary>
        private ItemBE GetValidatedItemFromDetail(ItemBE originalItem = null, bool checkDifference = false)
        {
            var itemTemp = _salesManager.DetailManager.CurrentDetail?.Item;
            if (!string.IsNullOrEmpty(itemTemp?.KeyId))
            {
                if (!checkDifference || (originalItem != null && itemTemp.KeyId != originalItem.KeyId))
                {

                    if (GlobalVars.GlobalDictionaryItems.TryGetValue(itemTemp.KeyId, out ItemBE foundItem))
                    {
                        return foundItem;
                    }

                    return null;
                }

                return itemTemp;
            }

            return null;
        }

        /// <summary>
        /// Accepts an item id for the current detail. An empty id fails; an unknown item passes
        /// only when auto-creation is allowed. A known item fails if it is unavailable to the
        /// document type, or if it is discontinued while the blocking flag is set and the user is
        /// not an admin.
        /// </summary>
        public bool ValidateItem(string ItemId, out string errorMessage)
        {
            errorMessage = "";
            if (ItemId == null || ItemId == "")
            {
                errorMessage = Localization.Language.Translate(33884);
                return false;
            }

            string errorMsg = null;
            ItemBE itemBE = _salesManager.DetailManager.FindItem(ItemId, true, _salesManager.IsPurchase, ref errorMsg);
            if (itemBE == null)
            {
                if (!_salesManager.AllowItemAutoCreation)
                {
                    errorMessage = Localization.Language.Translate(33885);
                    return false;
                }
            }
            else
            {
                if (itemBE.IsUnavailableTo(_salesManager.DocType))
                {
                    errorMessage = Localization.Language.Translate(40610);
                    return false;
                }
                else
                {
                    if (itemBE.Discontinued && FlagSettingsManager.HasFlag(AdvancedFlags.BlockSaleDiscontinuedProducts) && !SystemSettings.CurrentUser.IsAdmin)
                    {
                        errorMessage = Localization.Language.Translate(40315, itemBE.Description);
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Needs a current detail. The search result is passed to SetItemGroup even when it is
        /// null.
        /// </summary>
        public bool FindItemGroup(out ItemGroupBE itemGroup, string baseFilter = "")
        {
            itemGroup = null;
            if (_salesManager.DetailManager.CurrentDetail == null)
            {
                return false;
            }

            itemGroup = Search.FindEntity<ItemGroupBE>(GlobalVars.GlobalListItemGroups, null, baseFilter, !_usePOSMode);
            _salesManager.DetailManager.SetItemGroup(itemGroup);

            return itemGroup != null;
        }

        /// <summary>
        /// True only when the broker finds the function and also returns a non-null command.
        /// </summary>
        public bool ValidateFunction(string viewId, string FunctionName, out DelegateCommand<CommandParameter> command, out string parameter)
        {
            if (CommandBroker.FindFunction(viewId, FunctionName, out command, out parameter) && command != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validate the bar code from the SCALE, identifing the item KeyId and its Quantity to way.
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public bool ValidateScaleBarcode(string barcode)
        {
            // A ticket already marked Processed is rejected with a message. Otherwise its details
            // are applied to the current detail. A parse failure or missing details give false.
            FunctionResponse<ScaleTicket> response = new GenericScaleManager().ParseBarcode(barcode);
            if (response.Success)
            {
                ScaleTicket ticket = response.ResponseData;
                if (ticket != null && ticket.Processed)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(37797), Localization.Language.Translate(38608));
                    return false;
                }

                if (ticket?.Details != null)
                {
                    return _salesManager.DetailManager.SetDataFromTicket(ticket);
                }
            }

            return false;
        }

        #region helpers
        /// <summary>
        /// Columns the current document type marks as visible.
        /// </summary>
        private ObservableCollection<Column> GetDocTypeViewColumns()
        {
            XConfigDocumentsTypesPresenter presenter = new XConfigDocumentsTypesPresenter();
            return presenter.GetDocumentVisibleFields(_salesManager.CurrentDocument.TypeEntity);
        }

        /// <summary>
        /// Calculates the value for the current document.
        /// </summary>
        public void Calculate()
        {
            _salesManager.Calculate();
        }

        /// <summary>
        /// Asks the view for payment details. When handled, it rebuilds the list and adds a change
        /// line on overpayment, then returns true. When not handled, it cancels the loyalty hold,
        /// undoes item contract changes and returns false. With no handler it returns false without
        /// undoing anything.
        /// </summary>
        public bool ShowPaymentDetails()
        {
            if (DocumentPaymentDetailsRequest != null)
            {
                if (_salesManager.ItemContractManager != null && !_salesManager.ItemContractManager.SaveOriginDocument)
                {
                    return true; // Se for documento aglutinado devolve sem validar os meios de pagamento associados
                }

                var eventArgs = new DocumentPaymentDetailsRequestEventArgs();
                DocumentPaymentDetailsRequest(this, eventArgs);
                if (eventArgs.Handled)
                {
                    // The list is replaced as a whole, and entries with a total of zero or less
                    // are dropped.
                    _salesManager.CurrentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>();

                    foreach (InvoicePaymentDetailsBE ipd in eventArgs.PaymentDetails)
                    {
                        if (ipd.Total > 0)
                        {
                            // Transfer and cheque lines with no business account take the account
                            // of their bank detail.
                            if (ipd != null && ipd.BusinessAccountId == 0 && ipd.PaymentBankDetail != null &&
                                (ipd.PaymentMechanism == PaymentMechanism.TB.ToString() || ipd.PaymentMechanism == PaymentMechanism.CH.ToString()))
                            {
                                ipd.BusinessAccountId = ipd.PaymentBankDetail.BusinessAccountId;
                            }

                            _salesManager.CurrentDocument.PaymentDetails.Add(ipd);
                        }
                    }

                    #region Calculo de Troco
                    if (_salesManager.CurrentDocument.PaymentDetails != null)
                    {
                        // Each line is converted to base currency, summed, and rounded to the
                        // document currency's decimal places.
                        Decimal paymentDetailsTotalInBaseCurrency = Math.Round(_salesManager.CurrentDocument.PaymentDetails.Sum(x => x.PaymentType().Currency().ToBaseCurrency(x.Total, CurrentDocument.Currency.EuroConvertionRate)), CurrentDocument.Currency.DecimalPlaces);
                        // Overpayment adds a negative NU line marked as change. With payments
                        // summing to 50.00 and a PaymentAmount of 42.30, a document with cashier
                        // items gets −7.70; otherwise PaidAmount replaces 42.30 in the
                        // subtraction.
                        if (paymentDetailsTotalInBaseCurrency > CurrentDocument.PaymentAmount)
                        {
                            //Para documentos caixa
                            decimal paymentAmount = _salesManager.CurrentDocument.HasAnyCashierItem ? CurrentDocument.PaymentAmount : _salesManager.CurrentDocument.PaidAmount;

                            _salesManager.CurrentDocument.PaymentDetails.Add(
                                new InvoicePaymentDetailsBE
                                {
                                    InvoiceNumber = _salesManager.CurrentDocument.Number,
                                    SerieId = _salesManager.CurrentDocument.Series,
                                    DocumentTypeId = _salesManager.CurrentDocument.Type,
                                    PaymentMechanism = PaymentMechanism.NU.ToString(),
                                    IsChange = true,
                                    CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                                    CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                    PaymentTypeId = (GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals(PaymentMechanism.NU.ToString())) ?? GlobalVars.GlobalListPaymentType[0]).Id,
                                    Total = (-1) * (paymentDetailsTotalInBaseCurrency - paymentAmount),
                                    BusinessAccountId = eventArgs.ViewModel.CashierAccountId

                                });
                        }
                    }
                    #endregion
                    return true;
                }

                // The view declined, so held loyalty movements and contract changes are rolled
                // back.
                _salesManager.LoyaltyCancelHoldMovement();

                if (_salesManager.ItemContractManager != null)
                {
                    _salesManager.ItemContractManager.UndoItemContractChanges(_salesManager);
                    _salesManager.DetailManager.Init();
                }
            }

            return false;
        }

        /// <summary>
        /// Attaches a direct debit to the first payment detail, so PaymentDetails must hold at
        /// least one entry. Rectifying documents and customers with no active debits fail with a
        /// message. Exactly one active debit is used without asking; otherwise the global selector
        /// event decides.
        /// </summary>
        public FunctionResponse HandleCustomerDirectDebits(string directDebitId)
        {

            FunctionResponse response = new FunctionResponse() { Success = true };
            if (SolroMex.ClientCountryCode == 34) //Spain not handling this
            {
                return response;
            }

            List<CustomerDirectDebit> directDebitList = new CustomerDirectDebitProvider(_context).GetActive(_salesManager.CurrentDocument.EntityId);

            // Rectifying documents cannot use a direct debit.
            if (_salesManager.CurrentDocument.TypeEntity.IsRectifyingFiscalDocument())
            {
                response.Success = false;
                response.ErrorList.Add(Localization.Language.Translate(41690));
                return response;
            }

            if (directDebitList == null || directDebitList.Count == 0)
            {
                response.Success = false;
                response.ErrorList.Add(Localization.Language.Translate(41691));
                return response;
            }

            // Exactly one debit that is Active is applied directly through its EndToEndId.
            if (directDebitList.Count == 1 && directDebitList[0].Status == DirectDebitStatus.Active)
            {
                _salesManager.CurrentDocument.PaymentDetails[0].DirectDebitId = directDebitList[0].EndToEndId;
                return response;
            }

            //Show Direct Debit View Selector
            var eventArgs = new CustomerDirectDebitRequestEventArgs()
            {
                Customer = _salesManager.CurrentDocument.Entity,
                DirectDebits = directDebitList,
                DirectDebitId = directDebitId
            };

            // Success requires a handled selection with a non-empty id; the passed directDebitId
            // preselects an entry.
            GlobalVars.OnCustomerDirectDebitRequest(this, eventArgs);

            if (eventArgs.Handled && !string.IsNullOrEmpty(eventArgs.DirectDebitId))
            {
                _salesManager.CurrentDocument.PaymentDetails[0].DirectDebitId = eventArgs.DirectDebitId;
            }
            else
            {
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// Deleted documents are refused. Each action has its own permission rule, and unknown
        /// actions are never allowed. The request event runs only for allowed actions and returns
        /// Handled. It returns true both when no handler exists and after the not-allowed message.
        /// </summary>
        public bool ShowDocumentReferenceDetails(string action, ItemTransactionDocument originDocument = null)
        {
            if (CurrentDocument.Deleted)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33886), Localization.Language.Translate(33887));
                return false;
            }

            bool actionAllowed = false;
            if (action == ViewCommandParameters.Conversion)
            {
                actionAllowed = CanAskForConversion();
            }
            else if (action == ViewCommandParameters.ConvertTo)
            {
                // Conversion to another type needs a type that allows it and a saved document.
                actionAllowed = _salesManager.CurrentDocument.TypeEntity.CanBeConverted() && !_salesManager.CurrentDocument.IsNew;
            }
            else if (action == ViewCommandParameters.Origin)
            {
                actionAllowed = CanAskForOrigins();
            }
            else if (action == ViewCommandParameters.ReturnGoods)
            {
                // Returning goods needs a new document of a fiscal sale type.
                actionAllowed = _salesManager.CurrentDocument.IsNew && _salesManager.CurrentDocument.TypeEntity.IsFiscalSaleDocument(false);
            }
            else if (action == ViewCommandParameters.Copy)
            {
                actionAllowed = true;
            }

            if (actionAllowed)
            {
                if (DocumentReferenceDetailsRequest != null)
                {
                    DocumentReferenceRequestEventArgs eventArgs = new DocumentReferenceRequestEventArgs(action, originDocument);
                    DocumentReferenceDetailsRequest(this, eventArgs);
                    // Only a handled ConvertTo builds a new document from the chosen series, type
                    // and details.
                    if (eventArgs.Handled && action == ViewCommandParameters.ConvertTo)
                    {
                        GenerateNewDocument(eventArgs.NewDocumentSeries, eventArgs.NewDocumentType, eventArgs.NewDetails);
                    }

                    return eventArgs.Handled;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33890), Localization.Language.Translate(33889));
            }

            return true;
        }

        /// <summary>
        /// Origins may be picked only by new documents whose InvoiceType, compared in upper case,
        /// is one of the listed codes. Any exception, such as a missing type entity, gives false.
        /// </summary>
        public bool CanAskForOrigins()
        {
            //Check to see if its new and type list has referencable fields
            try
            {
                string invoiceType = _salesManager.CurrentDocument.TypeEntity.InvoiceType.ToUpper();

                if (invoiceType == "NC" || invoiceType == "NCF" || invoiceType == "ND" || invoiceType == "NDF" || invoiceType == "FRT" || invoiceType == "RTF")
                {
                    return _salesManager.CurrentDocument.IsNew;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Needs a type that allows conversion and a document with no destinations yet.
        /// </summary>
        public bool CanAskForConversion()
        {
            return _salesManager.CurrentDocument.TypeEntity.CanAskForConversion() && !_salesManager.DocumentHasDestinations;
        }


        /// <summary>
        /// Attempts to update the number of copies of a document after it was printed
        /// </summary>
        /// <returns></returns>
        internal bool UpdateNumberCopies(ItemTransactionDocument document)
        {
            // Delegates to the manager; the document is passed as given.
            return _salesManager.UpdateNumberCopies(document);
        }

        /// <summary>
        /// Saves the reference through a provider bound to this presenter's context.
        /// </summary>
        public bool SaveDocumentExtraFieldReference(DocumentExtraFieldReference docRef, bool isNew)
        {
            DocumentExtraFieldReferenceProvider epProvider = new DocumentExtraFieldReferenceProvider(_context);
            return epProvider.Save(docRef, isNew);
        }

        /// <summary>
        /// Looks up the document-level reference by passing an empty detail Guid.
        /// </summary>
        public DocumentExtraFieldReference GetDocumentExtraFieldReference(ItemTransactionDocument document)
        {
            DocumentExtraFieldReferenceProvider paymentProvider = new DocumentExtraFieldReferenceProvider(_context);
            return paymentProvider.Get(document.Guid.ToString(), string.Empty);
        }
        public DocumentExtraFieldReference GetDocumentExtraFieldReference(ItemTransactionDocument document, string detailGuid)
        {
            DocumentExtraFieldReferenceProvider paymentProvider = new DocumentExtraFieldReferenceProvider(_context);
            return paymentProvider.Get(document.Guid.ToString(), detailGuid);
        }
        /// <summary>
        /// Returns the identifier of an existing document with this extra reference for the entity
        /// and type, as the provider finds it.
        /// </summary>
        public DocumentIdentifier AlreadyExistExtraDocReference(string entityKeyId, string extraDocReference, int documentTypeId)
        {
            return new SalesDocumentProvider(_context).AlreadyExistExtraDocReference(entityKeyId, extraDocReference, documentTypeId);
        }

        /// <summary>
        /// Turns the current document into a new unsaved one of the chosen type and series,
        /// carrying the chosen details. Each detail and component gets a fresh Guid and a Logistics
        /// reference back to its origin line. It finishes by recalculating and raising
        /// DocumentInitialized as new.
        /// </summary>
        private void GenerateNewDocument(XConfigDocumentsSeriesBE series, XConfigDocumentsTypesBE document, ObservableCollection<SalesDocumentDetail> details)
        {
            ItemTransactionDocument originalDocument = _salesManager.CurrentDocument;

            // CurrentDocument is switched to the clone before the manager's setters run, because
            // those setters act on CurrentDocument.
            ItemTransactionDocument transaction = _salesManager.CurrentDocument.Clone(false, false, true);
            transaction.DocumentReferences = new List<DocumentReferenceBE>();
            _salesManager.CurrentDocument = transaction;
            transaction.Closed = false;

            transaction.Guid = System.Guid.NewGuid();
            transaction.Series = series.Id;
            transaction.Type = document.Id;
            transaction.TypeEntity = document;
            transaction.SeriesEntity = series;


            DateTime maxDate;
            // The number must be set before the loop, since each reference stores the identifier
            // built from it; GetNextNumber also returns the latest date used.
            transaction.Number = _salesManager.GetNextNumber(document.Id, series.Id, out maxDate);
            transaction.Details = new ObservableCollection<SalesDocumentDetail>();

            // Print copies, AT code, custom value ids and original stock restart for the new
            // document.
            transaction.NumbersCopies = 0;
            transaction.ATDocCodeId = String.Empty;

            transaction.ClearCustomValuesIds();
            transaction.OriginalStock = new Dictionary<string, decimal>();

            // Se a ultima data for a do dia de hoje, assume a data e hora de agora !
            if (maxDate.Date == DateTime.Now.Date)
            {
                maxDate = DateTime.Now;
            }

            if (_salesManager.CurrentDocument is SalesDocument doc)
            {
                doc.MBReference = null;
            }

            // Tax point, creation date, payment mode, type and due date are reapplied through the
            // manager, with the due date derived from the mode and maxDate.
            _salesManager.DefaultTaxPointDate = DateTime.Now;

            _salesManager.SetCreateDate(maxDate);
            _salesManager.SetPaymentMode(transaction.PaymentMode);

            _salesManager.SetPaymentType(transaction.PaymentType);
            _salesManager.SetDueDate(transaction.PaymentMode.CalculateDueDate(maxDate));

            // For DocumentType 0, IsPublicEntity follows whether the entity's HoldingTaxType is 3.
            if (transaction.TypeEntity.DocumentType == 0)
            {
                transaction.ExtraInfo.IsPublicEntity = transaction.Entity.HoldingTaxType == 3;
            }

            foreach (SalesDocumentDetail detail in details)
            {
                // The origin line Guid is kept before the detail gets its new one, so the
                // reference can point back to it.
                Guid as400OriginalGuid = detail.Guid;

                detail.Guid = System.Guid.NewGuid();

                detail.ClearCustomValuesIds();
                detail.CloseUserId = SystemSettings.CurrentUser.Id;
                detail.Terminal = IniFile.Terminal;

                detail.DetailReferences = new List<DocumentReferenceBE>();

                // Stock flow is copied only for stock-controlled items; stock behaviour is copied
                // for every line.
                if (detail.Item.StockControl)
                {
                    detail.StockFlow = (StockFlow)document.StockFlow;
                }

                detail.StockBehavior = (StockBehaviour)document.StockBehaviour;
                detail.DocumentGuid = transaction.Guid;

                
                DocumentReferenceBE reference = new DocumentReferenceBE
                {
                    OriginDocumentGuid = originalDocument.Guid,
                    OriginBodyGuid = as400OriginalGuid,
                    OriginDocIdentifier = originalDocument.GetIdentifier(),
                    DestinationBodyGuid = detail.Guid,
                    DestinationDocumentGuid = transaction.Guid,
                    DestinationDocIdentifier = transaction.GetIdentifier(),
                    Quantity = detail.Quantity,
                    RelationType = DocumentRelationType.Logistics
                };

                // The tax point date is reset when the origin type has no stock flow, or when its
                // flow or behaviour differ from the new type.
                if (originalDocument.TypeEntity.StockFlow == (int)StockFlow.None ||
                    originalDocument.TypeEntity.StockFlow != document.StockFlow ||
                    originalDocument.TypeEntity.StockBehaviour != document.StockBehaviour)
                {
                    detail.TaxPointDate = _salesManager.DefaultTaxPointDate;
                }

                // The same reference is added at document level and to the detail's own list.
                transaction.DocumentReferences.Add(reference);
                detail.DetailReferences.Add(reference);
                ProcessComponents(document, detail, originalDocument, transaction);
                transaction.Details.Add(detail);
                detail.ClearCustomValuesIds();
            }

            transaction.IsNew = true;
            _salesManager.Calculate();
            OnDocumentInitialized(true);
        }

        /// <summary>
        /// Gives each component of a detail a new Guid, links it to the detail's new Guid, and
        /// copies stock flow and behaviour as for the detail. Its reference goes into the
        /// document's references only. Details without components are left as they are.
        /// </summary>
        private static void ProcessComponents(XConfigDocumentsTypesBE document, SalesDocumentDetail detail, ItemTransactionDocument origin, ItemTransactionDocument transaction)
        {
            if (!detail.HasComponents)
            {
                return;
            }

            foreach (SalesDocumentDetailComponent compDetail in detail.Components)
            {
                Guid as400OriginalGuid = compDetail.Guid;

                compDetail.Guid = System.Guid.NewGuid();
                compDetail.ParentGuid = detail.Guid;

                if (compDetail.Item.StockControl)
                {
                    compDetail.StockFlow = (StockFlow)document.StockFlow;
                }

                compDetail.StockBehavior = (StockBehaviour)document.StockBehaviour;

                compDetail.Reference = new DocumentReferenceBE
                {
                    OriginDocumentGuid = origin.Guid,
                    OriginBodyGuid = as400OriginalGuid,
                    OriginDocIdentifier = origin.GetIdentifier(),
                    DestinationBodyGuid = compDetail.Guid,
                    DestinationDocumentGuid = transaction.Guid,
                    DestinationDocIdentifier = transaction.GetIdentifier(),
                    Quantity = compDetail.Quantity,
                    RelationType = DocumentRelationType.Logistics
                };
                transaction.DocumentReferences.Add(compDetail.Reference);
            }
        }

        /// <summary>
        /// True only for saved documents with an ItemContract reference; new documents always give
        /// false.
        /// </summary>
        public bool IsContractConsumptionDocument
        {
            get
            {
                if (CurrentDocument != null && !CurrentDocument.IsNew)
                {
                    return CurrentDocument.DocumentReferences.Any(x => x.RelationType == DocumentRelationType.ItemContract);
                }

                return false;
            }
        }

        /// <summary>
        /// Deletes the mobile items behind MobileItemReference references, then removes inventories
        /// left empty. Errors are logged and not rethrown.
        /// </summary>
        public void ClearMobileItemReferences()
        {
            try
            {
                if (_salesManager.CurrentDocument.DocumentReferences != null && _salesManager.CurrentDocument.DocumentReferences.Count > 0)
                {
                    MobileDocumentProvider provider = new MobileDocumentProvider(_context);

                    foreach (var reference in _salesManager.CurrentDocument.DocumentReferences)
                    {
                        if (reference.RelationType == DocumentRelationType.MobileItemReference)
                        {
                            provider.DeleteItem(reference.OriginBodyGuid);
                        }
                    }

                    provider.DeleteEmptyInventories();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// Detaches all request handlers and disposes the manager; after this the presenter is not
        /// usable.
        /// </summary>
        public void Dispose()
        {
            DocumentInitialized = null;
            DocumentStatusReasonRequest = null;
            DocumentPaymentDetailsRequest = null;
            DocumentReferenceDetailsRequest = null;
            UpdateViewColumnsRequest = null;
            _salesManager.Dispose();
        }
        #endregion

        /// <summary>
        /// Mirrors AlreadyExistsDocumentWithMbWayPayment for the GA mechanism, using its own
        /// counter and the shared GA provider.
        /// </summary>
        public bool AlreadyExistsDocumentWithGuitaPaid(ItemTransactionDocument originDocument,
            ObservableCollection<ItemTransactionDocument> originDocumentsList)
        {
            if (_verificationGuitaPayment > 0)
            {
                return true;
            }

            var originDocumentWithGuita = originDocument.PaymentDetails.Any(x => x.PaymentMechanism == PaymentMechanism.GA.ToString());
            bool currentDocumenTwithotAssociations = CurrentDocument.Details.Count == 1;

            if (originDocumentWithGuita && originDocumentsList.Count > 0)
            {
                return true;
            }

            if (originDocumentWithGuita && currentDocumenTwithotAssociations)
            {
                _verificationGuitaPayment += 1;
            }

            if (CurrentDocument.Details.Count > 1)
            {
                if (_verificationGuitaPayment > 0)
                {
                    return true;
                }
                return CheckIsPaidWithGuita(originDocument.Guid);
            }

            return false;
        }

        /// <summary>
        /// True when any GA payment record exists for the given document Guid.
        /// </summary>
        public bool CheckIsPaidWithGuita(Guid originDocument)
        {
            var data = _guitaPaymentDetailProvider.GetByDocumentGuid(originDocument);

            return data != null;
        }

        /// <summary>
        /// The GA counter is cleared only once the document is back to a single detail.
        /// </summary>
        public void ResetVerificationGuitaPayment()
        {
            if (_verificationGuitaPayment > 0 && CurrentDocument.Details.Count == 1)
            {
                _verificationGuitaPayment = 0;
            }
        }
    }


    #endregion
}
