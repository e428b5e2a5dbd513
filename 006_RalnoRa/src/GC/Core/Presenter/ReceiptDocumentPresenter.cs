/*
 * Drives editing of one receipt document: a ReceiptDocumentManager owns the current receipt, and
 * most members just pass through to it, such as the setters for type, series, number and salesman.
 * Saved receipts for the current type and series are read through ReceiptDocumentProvider and
 * cached, and the cache is reloaded when the type or series changes. Payment details and status
 * reasons come from the view through the request handlers, so a view must attach them before
 * calling ShowPaymentDetails or OnDocumentStatusReasonRequest. Series lists are read from global
 * configuration and filtered by the rectifying flag and, when offline, by the terminal's offline
 * series.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RalnoRa.GC.Core.Presenter
{
    public class ReceiptDocumentPresenter : PresenterBase<ReceiptDocument>
    {


        /// <summary>
        /// Cache filled by GetAll for the current type and series. It stays null until the first
        /// GetAll, and AddDocumentToMemory puts new receipts at its front.
        /// </summary>
        private List<ReceiptDocument> _DocumentList;
        public ReceiptDocumentManager ReceiptManager;

        public event DocumentInitializeEventHandler<ReceiptDocument> DocumentInitialized;
        public EventHandler<DocumentStatusReasonRequestEventArgs> DocumentStatusReasonRequest;
        public EventHandler<DocumentPaymentDetailsRequestEventArgs> DocumentPaymentDetailsRequest;
        public ReceiptDocumentPresenter(string docNatureId)
        {
            // The manager is initialized before CurrentDocument is read. Defaults are applied and
            // DocumentInitialized is raised with isNew true only when that document has a type
            // entity.
            ReceiptManager = new ReceiptDocumentManager(docNatureId);
            ReceiptManager.Init();

            if (ReceiptManager.CurrentDocument.TypeEntity != null)
            {

                ReceiptManager.SetDocDefaultconfig();
                OnDocumentInitialized(true);
            }
        }

        ~ReceiptDocumentPresenter()
        {

        }

        #region PresentationBase

        /// <summary>
        /// Reloads from the provider when the cache is null or empty, or when its first entry's
        /// Type or Series differs from the current document's. For example, a cache of type 3,
        /// series 1 is reloaded once the current document switches to series 2. The current
        /// document's SeriesEntity and TypeEntity are read before any check, so both must be set.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            var provider = new ReceiptDocumentProvider();
            var DocSelectCriteria = new DocumentSelectionCriteria();
            DocSelectCriteria.SeriesId = ReceiptManager.CurrentDocument.SeriesEntity.Id;
            DocSelectCriteria.TypeId = ReceiptManager.CurrentDocument.TypeEntity.Id;

            if (_DocumentList == null || _DocumentList.Count == 0)
            {
                _DocumentList = provider.GetForTypeAndSeries(DocSelectCriteria);
            }
            else if (_DocumentList.Count > 0)
            {
                if (_DocumentList[0].Type != ReceiptManager.CurrentDocument.Type
                    || _DocumentList[0].Series != ReceiptManager.CurrentDocument.Series)
                {
                    _DocumentList = provider.GetForTypeAndSeries(DocSelectCriteria);
                }
            }

            return _DocumentList;
        }
        /// <summary>
        /// Does nothing until GetAll has created the cache. Inserting at index 0 shows the new
        /// receipt first without reloading from the provider.
        /// </summary>
        public void AddDocumentToMemory(ReceiptDocument document)
        {
            if (_DocumentList != null)
            {
                _DocumentList.Insert(0, document);

            }
        }
        public override bool Save(object value, bool isNew)
        {
            throw new NotImplementedException();
        }

        public override bool Delete(object value)
        {
            throw new NotImplementedException();
        }
        public override List<ReceiptDocument> GetEntityList(bool LoadFullData = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves the id in order: an int is looked up by integer key, a DocumentIdentifier by
        /// type, series and number, and a string that parses as a non-empty Guid by Guid. Any other
        /// id, or the empty Guid, yields null.
        /// </summary>
        public override ReceiptDocument GetEntity<K>(K id)
        {
            // descobrir se é inteiro:
            var integer = id as int?;
            if (integer != null)
            {
                // The int is turned into a string and parsed back to get a plain int key from the
                // generic K.
                if (int.TryParse(Convert.ChangeType(id, typeof(string)).ToString(), out int key))
                {
                    return new ReceiptDocumentProvider().Get(key);
                }
            }

            // Descobrir se o id é do tipo DocumentIdentifier
            var identifier = id as DocumentIdentifier;
            if (identifier != null)
            {
                DocumentIdentifier docId = id as DocumentIdentifier;
                return new ReceiptDocumentProvider().Get(docId.Type, docId.Series, docId.Number);
            }

            // Descobrir se o id é um guid!
            Guid guidId;

            var isGuid = id as string;
            if (isGuid != null && Guid.TryParse(id.ToString(), out guidId))
            {
                if (!guidId.Equals(Guid.Empty))
                {
                    return new ReceiptDocumentProvider().Get(guidId);
                }
            }

            return null;

        }

        public override bool Save(ReceiptDocument value, bool isNew)
        {
            throw new NotImplementedException();
        }

        public override bool Delete(ReceiptDocument value)
        {
            throw new NotImplementedException();
        }

        #endregion
        public List<XConfigDocumentsTypesBE> ReceiptDocuments
        {
            get { return ReceiptManager.ReceiptDocuments; }
        }

        public List<XConfigDocumentsSeriesBE> GetDocumentSeriesList()
        {
            // Rectifying series are always excluded. When offline, a series is kept only if its Id
            // appears in the terminal's offline series list; when online, every non-rectifying
            // series is kept.
            return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => !x.Rectifying && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
        }

        public List<XConfigDocumentsSeriesBE> GetDocumentSeriesListForNew()
        {
            // Same filter as GetDocumentSeriesList, plus the series must report
            // VisibleForDocuments.
            return GlobalVars.GlobalListXConfigDocumentsSeries.Where(x => x.VisibleForDocuments() && !x.Rectifying && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(x.Id) : true)).ToList();
        }

        public ReceiptDocument CurrentDocument 
        {
            get { return ReceiptManager.CurrentDocument; }
        }

        public bool SetType(int docTypeId)
        {
            return ReceiptManager.SetType(docTypeId);
        }

        public bool SetSeries(int seriesId)
        {
            return ReceiptManager.SetSeries(seriesId);
        }

        public bool SetNumber(int number)
        {
            return ReceiptManager.SetNumber(number);
        }

        public bool SetSalesmanId(int salesmanid)
        {
            return ReceiptManager.SetSalesmanId(salesmanid);
        }

        public ObservableCollection<Column> GetReceiptViewColumns()
        {
            XConfigDocumentsTypesPresenter presenter = new XConfigDocumentsTypesPresenter();
            return presenter.GetDocumentVisibleFields(ReceiptManager.CurrentDocument.TypeEntity);
        }

        /// <summary>
        /// Only PaidAmount, MarkedForPayment and ExtraDocReference are editable, and the names are
        /// compared case-sensitively.
        /// </summary>
        public bool CanEditField(string field)
        {
            if (field == "PaidAmount" || field == "MarkedForPayment" || field == "ExtraDocReference")
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public void InitializeNewDocument()
        {
            // Resets the manager's current document without raising DocumentInitialized.
            ReceiptManager.Init();
        }

        private void OnDocumentInitialized(bool isNew)
        {
            if (DocumentInitialized != null)
            {
                DocumentInitialized(this, new DocumentInitializeEventArgs<ReceiptDocument>(isNew, ReceiptManager.CurrentDocument));
            }
        }

        /// <summary>
        /// Returns false when no handler is attached or the handler leaves Handled false; in both
        /// cases the current PaymentDetails are left as they were. Otherwise the list is rebuilt
        /// from the handler's details and true is returned.
        /// </summary>
        public bool ShowPaymentDetails()
        {
            if (this.DocumentPaymentDetailsRequest == null)
            {
                return false;
            }
            else
            {
                DocumentPaymentDetailsRequestEventArgs args = new DocumentPaymentDetailsRequestEventArgs() { };
                DocumentPaymentDetailsRequest(this, args);

                if (args.Handled == false)
                {
                    return false;
                }
                // Replaced before the loop, so earlier details are discarded rather than merged.
                ReceiptManager.CurrentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>();
                foreach (var item in args.PaymentDetails)
                {
                    // Lines with a zero or negative Total are dropped.
                    if(item.Total > 0)
                    {
                        // For TB and CH lines with no account set, the account is copied from the
                        // attached bank detail.
                        if(item != null && item.BusinessAccountId == 0 && item.PaymentBankDetail != null && (item.PaymentMechanism == "TB" || item.PaymentMechanism == "CH"))
                        {
                            item.BusinessAccountId = item.PaymentBankDetail.BusinessAccountId;
                        }
                        ReceiptManager.CurrentDocument.PaymentDetails.Add(item);
                    }

                }

                // caso seja troco da nota de crédito, vamos adicionar
                if (ReceiptManager.CurrentDocument.PaymentDetails != null)
                {
                    decimal total = ReceiptManager.CurrentDocument.PaymentDetails.Sum(x => x.Total);
                    // When the accepted lines add up to more than PaidAmount, a negative NU line
                    // marked IsChange balances them. For example, details of 120 against a
                    // PaidAmount of 100 add a line of -20 on the view model's cashier account. Its
                    // payment type is the first type with the NU mechanism, or else the first
                    // payment type in the global list.
                    if (total > CurrentDocument.PaidAmount)
                    {
                        // The change line carries the receipt's number, series and type, and uses
                        // the current global currency and its rate.
                        ReceiptManager.CurrentDocument.PaymentDetails.Add(
                            new InvoicePaymentDetailsBE()
                            {
                                InvoiceNumber = ReceiptManager.CurrentDocument.Number,
                                SerieId = ReceiptManager.CurrentDocument.Series,
                                DocumentTypeId = ReceiptManager.CurrentDocument.Type,
                                PaymentMechanism = PaymentMechanism.NU.ToString(),
                                IsChange = true,
                                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                                CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                                PaymentTypeId = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals(PaymentMechanism.NU.ToString())) == null ? GlobalVars.GlobalListPaymentType[0].Id : GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals(PaymentMechanism.NU.ToString())).Id,
                                Total = -1 * (total - ReceiptManager.CurrentDocument.PaidAmount),
                                BusinessAccountId = args.ViewModel.CashierAccountId
                            });
                    }
                }
                
                return true;
            }
        }

        public string OnDocumentStatusReasonRequest()
        {
            if (this.DocumentStatusReasonRequest != null)
            {
                // The view is told to limit the reason to 50 characters. An empty string comes
                // back when there is no handler or the handler does not set Handled.
                DocumentStatusReasonRequestEventArgs args = new DocumentStatusReasonRequestEventArgs() { TextMaxLength = 50 };
                DocumentStatusReasonRequest(this, args);
                if (args.Handled)
                {
                    return args.StatusReason;
                }
            }
            return "";
        }

        internal bool UpdateNumberCopies()
        {
            return ReceiptManager.UpdateNumberCopies();
        }


        public List<ReceiptDocumentDetail> GetAllSupplierPendingDocuments()
        {
			try
			{
                // Any exception is logged and an empty list is returned, so callers see a failure
                // the same way as having no pending documents.
                return new ReceiptDocumentProvider().GetAllSupplierPendingDocuments();
			}
			catch(Exception ex)
			{
                Log.Write(ex);
                return new List<ReceiptDocumentDetail>();
			}
        }
    }
}
