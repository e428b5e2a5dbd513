/*
 * Adds to the sales document manager the work done around a document's edit and cancellation:
 * reversing item-contract consumption, reporting stock deviations, applying loyalty point
 * discounts, merging issued vouchers and checking the chained document signature. Loyalty calls
 * all go through the shared LoyaltyProcessor.Current, so subscriber validation, balance and hold
 * must already be in place before ProcessLoyaltyPoints can apply a discount. The rest of the file
 * defines the event-argument types the manager raises to its UI, an exception carrying overdue
 * documents, and a JSON-backed per-document-type field configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using System.Data;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.IO;
using System.Threading.Tasks;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Loyalty_Processor;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Gives back to each item contract line the quantity and value consumed by this document's
        /// linked details, then has the contract manager recompute totals once per distinct origin
        /// contract; a document with no contract references instead has its contract record
        /// inactivated through the contract manager. Processing of references stops at the first
        /// one whose destination detail or item is not found, while records already saved stay
        /// saved. Returns true whenever no contract manager exists.
        /// </summary>
        public bool DeleteItemContractRecord()
        {
            if (_itemContractManager != null)
            {
                if (CurrentDocument.DocumentReferences.Any(x => x.RelationType == DocumentRelationType.ItemContract))
                {
                    var references = CurrentDocument.DocumentReferences.FindAll(x => x.RelationType == DocumentRelationType.ItemContract);
                    var itemContractDetailRecordProvider = new ItemContractDetailRecordProvider(_context);
                    foreach (var reference in references)
                    {
                        ItemContractDetailRecord record = itemContractDetailRecordProvider.Get(reference.OriginBodyGuid);
                        SalesDocumentDetail detail = CurrentDocument.Details.FirstOrDefault(x => x.Guid == reference.DestinationBodyGuid);
                        if (detail == null)
                            break;

                        bool taxInclude = false;
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(record.ItemKeyId))
                            taxInclude = GlobalVars.GlobalDictionaryItems[record.ItemKeyId].TaxInclude;
                        else
                            break;

                        // Value uses the gross total for tax-inclusive items and the net amount
                        // otherwise; results are clamped at zero, so a record holding 5 units with
                        // a detail of 8 ends at 0, not -3.
                        record.TotalQuantity -= detail.Quantity;
                        record.TotalValue -= (taxInclude ? detail.Total : detail.TotalNetAmount);
                        if (record.TotalQuantity < 0)
                            record.TotalQuantity = 0;
                        if (record.TotalValue < 0)
                            record.TotalValue = 0;
                        itemContractDetailRecordProvider.Save(record);
                    }

                    // Several references can point to the same contract, so origins are
                    // deduplicated before the recompute.
                    var originGuids = references.Select(x => x.OriginDocumentGuid).Distinct();
                    foreach (var guid in originGuids)
                    {
                        _itemContractManager.UpdateItemContractRecordValues(guid);
                    }
                }
                else
                    return _itemContractManager.InactiveItemContractRecord(CurrentDocument);
            }
            return true;
        }
        public void RaiseProperty(string property)
        {
            this.RaisePropertyChanged(property);
        }
        /// <summary>
        /// Lists each active stock-moving line whose quantity differs from the currently available
        /// stock, or shows an information message when none differ. Only documents whose type moves
        /// stock in or out are checked.
        /// </summary>
        public void ShowStockDeviation()
        {
            if (_document.TypeEntity.StockFlow != (int)DocumentRuleStockFlow.Output && _document.TypeEntity.StockFlow != (int)DocumentRuleStockFlow.Input)
                return;

            List<string> stockLines = new List<string>();
            var msg = Language.Translate(40927);
            for (int i = 0; i < _document.Details.Count; i++)
            {
                var detail = _document.Details[i];
                if (detail.State == DetailStateType.Removed || detail.StockFlow == StockFlow.none)
                    continue;

                // Stock is loaded on demand so lines never refreshed still get compared.
                if (detail.CurrentStock == null)
                    _detailManager.UpdateDetailStock((DocumentDetail)detail);

                if(detail.Quantity != detail.CurrentStock.AvailableQuantity)
                    stockLines.Add(string.Format(msg, i + 1, detail.ItemKeyId.ToUpper(), detail.CurrentStock.AvailableQuantity, detail.Quantity));

            }

            if (stockLines.Count > 0)
            {
                stockLines.Insert(0, Language.Translate(40928));
                // The header line inserted at index 0 is excluded from the count, so three
                // deviating lines give a list of four and a reported count of 3.
                MessageDispatcher.ShowMessageList(String.Format(Language.Translate(40930), stockLines.Count - 1), Language.Translate(40931), stockLines);
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(40925), Language.Translate(40926));

        }
        /// <summary>
        /// Adds the given amount to the voucher already issued for this document, or creates one
        /// when none exists. The usage date is pushed forward to no earlier than the document
        /// creation date plus deductibleAfter days, e.g. created on day 10 with 5 gives day 15;
        /// expiration is then set expirationDays after usage only when that count is positive,
        /// otherwise the existing expiration stays. The amount is rounded to the currency's decimal
        /// places with midpoints away from zero, so 12.345 at two places adds 12.35.
        /// </summary>
        private void MergeVoucher(decimal total, int deductibleAfter, int expirationDays)
        {
            if (_document.IssuedVoucher != null)
            {
                var voucher = _document.IssuedVoucher;
                var allowedCheckDate = _document.CreateDate.AddDays(deductibleAfter).Date;
                if (voucher.UsageDate < allowedCheckDate)
                    voucher.UsageDate = allowedCheckDate;

                var limitDate = voucher.UsageDate.AddDays(expirationDays).Date;
                if (expirationDays > 0)
                    voucher.ExpirationDate = limitDate;

                voucher.TotalValue += Math.Round(total, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
            }
            else
            {
                InitVoucher(total, deductibleAfter, expirationDays);
            }
        }

        /// <summary>
        /// Applies a loyalty points discount to sales invoices when the loyalty system is active,
        /// points are not taken as a payment type, and the customer is a valid subscriber with a
        /// balance and a successful hold. Every early exit and a failed points process still return
        /// Success, so callers cannot tell whether a discount was applied from the response alone.
        /// </summary>
        public FunctionResponse ProcessLoyaltyPoints()
        {
            FunctionResponse response = new FunctionResponse() { Success = true };

            if (!GlobalVars.IsLoyaltySystemActive)
                return response;
            if (CurrentDocument.TypeEntity.DocumentType != (int)EDocumentType.Sales)
                return response;

            if (!CurrentDocument.TypeEntity.IsInvoice())
                return response;

            if (LoyaltyProcessor.Current.UsePointsAsPaymentType)
                return response;

            if (!LoyaltyProcessor.Current.ValidateSubscriber(CurrentDocument.Entity))
                return response;

            if (!LoyaltyProcessor.Current.HasBalance())
                return response;

            if (!LoyaltyProcessor.Current.IsHoldSuccessful)
                return response;

            decimal loylatyDiscount = 0;
            var processResult = LoyaltyProcessor.Current.ProcessPoints(_document.TotalAmount, ref loylatyDiscount);
            if (!processResult.Success)
                return response;

            // Caps the discount at the document total, so a 120 discount on a 100 document becomes
            // 100.
            if (loylatyDiscount >= 0 && loylatyDiscount > CurrentDocument.TotalAmount)
                loylatyDiscount = CurrentDocument.TotalAmount;

            SetLoyaltyDiscountAmount(loylatyDiscount);

            return response;
        }

        /// <summary>
        /// Fetches the subscriber balance on a background task and, once it returns, raises change
        /// notifications for the balance, points and discount-visibility properties from that
        /// task's thread. The method returns before the balance is known.
        /// </summary>
        public void GetLoyaltySubscriberBalanceNewTask()
        {
            Task.Factory.StartNew(() =>
            {
                LoyaltyProcessor.Current.GetSubscriberBalance(this.CurrentDocument.Entity);
                this.RaisePropertyChanged("CustomerBalance");
                this.RaisePropertyChanged("CustomerPoints");
                this.RaisePropertyChanged("CustomerLoyaltyPoints");
                this.RaisePropertyChanged("ShowLoyaltyDiscount");
            });
        }
        /// <summary>
        /// Releases the points hold held by the loyalty processor; reports success without
        /// contacting it when the loyalty system is off.
        /// </summary>
        public bool LoyaltyCancelHoldMovement()
        {
            if (!GlobalVars.IsLoyaltySystemActive)
                return true;

            return LoyaltyProcessor.Current.CancelHoldMovement();
        }

        /// <summary>
        /// Fills the caller's header and body list from the current document, one body per detail
        /// in detail order. Failures are logged and swallowed, so the list may come back partly
        /// filled.
        /// </summary>
        private void PrepareLoyaltyMovement(DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodyList)
        {
            try
            {
                documentHeader.FromItemTransaction(_document);
                foreach (SalesDocumentDetail detail in _document.Details)
                {
                    DocumentBodyBE documentBody = new DocumentBodyBE();
                    documentBody.FillFromSalesDocumentDetail(detail, _document);
                    documentBodyList.Add(documentBody);
                }
            }
            catch (Exception ex)
            {
                Log.Write(new Exception("Failed to prepare Loyalty movement.", ex));
            }
        }

        /// <summary>
        /// Recomputes the document's signature hash and compares it with the stored one; new
        /// documents always fail. Signatures are chained: the hash includes the signature of the
        /// document with the same type and series and the previous number, or an empty string for
        /// number 1 or when that document is missing.
        /// </summary>
        public bool ValidateDocumentSignature()
        {
            if (_document.IsNew)
                return false;

            var salesDocumentProvider = new SalesDocumentProvider(_context);

            string previousSignature = string.Empty;
            var documentType = _document.TypeEntity.KeyId;
            var documentSequence = _document.Series.ToString();
            if (SolroMex.ClientCountryCode == 244) //Angola
            {
                // Here the type passed to the hash is the invoice type and the sequence prefixes
                // the series with the type key.
                documentType = _document.TypeEntity.InvoiceType;
                documentSequence = _document.TypeEntity.KeyId + _document.Series.ToString();
            }

            if (_document.Number > 1)
            {
                var previousDocument = salesDocumentProvider.Get<SalesDocument>(_document.Type, _document.Series, _document.Number - 1);
                if (previousDocument != null)
                {
                    previousSignature = previousDocument.SignatureHashPT;
                }
            }

            var programVersion = XDProg.V1_12;
            // Series certification numbers other than the three listed keep the default program
            // version.
            switch (_document.SeriesEntity.CertificationNumber)
            {
                case 2123:
                    programVersion = XDProg.V1_12;
                    break;

                case 1523:
                    programVersion = XDProg.V1_11;
                    break;

                case 1522:
                    programVersion = XDProg.V1_10;
                    break;
            }

            // The total is converted to the base currency before hashing, so the check depends on
            // the stored exchange data being unchanged.
            string hash = XDCrypt.GetInstance().GetSignatureHash(_document.CreateDate, _document.OsDate, _document.Number, _document.Currency.FromTargetToBaseCurrency(_document.TotalAmount), previousSignature, documentType, documentSequence, 0.52931m, programVersion);
            return _document.SignatureHashPT == hash;

        }
        /// <summary>
        /// Reads the whole file into memory and adds it to the document's archive list, creating a
        /// system root folder with a fresh identifier on first use. Nothing is written to storage
        /// here; the entry is marked in memory and carries the original path.
        /// </summary>
        public void AttachDigitalArchiveFile(string filePath, string description, string hashTag)
        {
            if (CurrentDocument.DigitalArchive == null)
            {
                DigitalArchiveDirectory mainDirectory = new DigitalArchiveDirectory();
                mainDirectory.Caption = "Doc Digital Archive";
                mainDirectory.FolderIdentifier = System.Guid.NewGuid();
                mainDirectory.SystemFolder = true;
                CurrentDocument.DigitalArchive = new Tuple<DigitalArchiveDirectory, List<DigitalArchive>>(mainDirectory, new List<DigitalArchive>());
            }
            FileInfo fileInfo = new FileInfo(filePath);
            byte[] fileContent = File.ReadAllBytes(fileInfo.FullName);

            DigitalArchive digitalArchive = new DigitalArchive();
            digitalArchive.Name = Path.GetFileName(filePath);
            digitalArchive.Path = filePath;
            digitalArchive.Description = description;
            digitalArchive.HashTag = hashTag;
            digitalArchive.Guid = System.Guid.NewGuid();
            digitalArchive.CreationDate = DateTime.UtcNow;
            digitalArchive.LastChange = DateTime.UtcNow;
            digitalArchive.LastUserChange = DateTime.UtcNow;
            digitalArchive.Extension = Path.GetExtension(filePath);
            digitalArchive.InMemory = true;
            digitalArchive.Content = fileContent;
            CurrentDocument.DigitalArchive.Item2.Add(digitalArchive);
        }

        /// <summary>
        /// Stock and purchase document types answer true; every other type, sales included, answers
        /// false.
        /// </summary>
        private bool IsStockOrPurchaseDocument()
        {
            return DocType == EDocumentType.Stock || DocType == EDocumentType.Purchase;
        }

        /// <summary>
        /// Sends the current document to the second-screen listener, if any subscriber is attached.
        /// </summary>
        private void RefreshRetailSecondScreen()
        {
            if (SecondScreenDetailsAndTotalsRequest != null)
                SecondScreenDetailsAndTotalsRequest(this, new RetailSecondScreenEventArgs() { CurrentDocument = CurrentDocument });
        }

    }

    /// <summary>
    /// Carries the entity a warning is raised for; the entity is fixed at construction and
    /// read-only.
    /// </summary>
    public class EntityWarningMessageEventArgs : EventArgs
    {
        private Entity _entity;

        public EntityWarningMessageEventArgs(Entity entity)
        {
            _entity = entity;
        }

        public Entity Entity
        {
            get { return _entity; }
        }
    }

    /// <summary>
    /// Thrown with a translated message and the list of overdue documents that triggered it,
    /// exposed through DueDocuments.
    /// </summary>
    public class OverDueDocumentsException : Exception
    {
        private List<DueDocument> _dueDocuments;
        private bool _creditLimitexceeded;

        public OverDueDocumentsException(List<DueDocument> documents) : base(Language.Translate(36473))
        {
            _dueDocuments = documents;
        }
        public OverDueDocumentsException(List<DueDocument> documents, bool CreditLimitExceeded) : base(Language.Translate(36473))
        {
            _dueDocuments = documents;
            _creditLimitexceeded = CreditLimitExceeded;
        }

        public List<DueDocument> DueDocuments
        {
            get { return _dueDocuments; }
        }
    }

    /// <summary>
    /// Passed to the handler deciding how to treat an item added again when stock is involved; the
    /// handler sets Handled, the chosen option and whether the same choice applies to later
    /// repeats, comparing the existing and new details.
    /// </summary>
    public class NotifyRepeatedItemStockEventArgs : EventArgs
    {
        public NotifyRepeatedItemStockEventArgs()
        { }

        public bool Handled { get; set; }

        public OptionRepeatItemStock SelectedOption { get; set; }

        public bool UseSameDefinition { get; set; }

        public SalesDocumentDetail CurrentDetail { get; set; }
        public SalesDocumentDetail NewDetail { get; set; }
    }

    /// <summary>
    /// Stores the visible column layout for one document type as configuration, keyed by the fixed
    /// Id and a secondary key. SecondaryId falls back to the document type key until explicitly
    /// set.
    /// </summary>
    public class DocumentFieldSettings : IConfig
    {
        private readonly XConfigDocumentsTypesBE _doc;
        private string _secondaryId;
        public DocumentFieldSettings() { }
        public DocumentFieldSettings(XConfigDocumentsTypesBE doc)
        {
            _doc = doc;
        }
        public string Id
        {
            get { return "DocumentFieldSettings"; }
        }

        public string SecondaryId
        {
            get
            {
                if (string.IsNullOrEmpty(_secondaryId))
                    return _doc.KeyId;

                return _secondaryId;
            }
            set
            {
                _secondaryId = value;
            }
        }

        public List<Column> Fields
        {
            get;
            set;
        }

        /// <summary>
        /// Only the Fields list is serialized; the identifiers are not part of the JSON.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(Fields);
        }

        /// <summary>
        /// On malformed JSON both the exception and its inner exception are logged and false is
        /// returned, with Fields left as it was.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                Fields = JsonConvert.DeserializeObject<List<Column>>(objectString);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Log.Write(ex.InnerException);
                return false;
            }
        }
    }

    /// <summary>
    /// Asks the UI for free text with a title, description and length limit; the handler returns
    /// the entered text through Data and may cancel. CurrentText, NullText and DefaultText are
    /// optional display values set by the raiser.
    /// </summary>
    public class TextInfoRequestEventArgs : CancelEventArgs
    {
        private string _title;
        private string _description;
        private int _maxLength = 200;
        public TextInfoRequestEventArgs(string title, string description, int maxLength)
        {
            _title = title;
            _description = description;
            _maxLength = maxLength;
        }

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Data { get; set; }

        public int MaxLength
        {
            get { return _maxLength; }
        }

        public string CurrentText { get; set; }

        public string NullText { get; set; }

        public string DefaultText { get; set; }
    }

    /// <summary>
    /// Hands the candidate contract detail holders to the UI for selection; the handler may replace
    /// the list or cancel.
    /// </summary>
    public class ItemContractDetailsSelectionEventArgs : CancelEventArgs
    {
        public ItemContractDetailsSelectionEventArgs(List<ItemContractSalesDocumentDetailHolder> tempContractDetailsHolder)
        {
            ContractDetails = tempContractDetailsHolder;
        }

        public List<ItemContractSalesDocumentDetailHolder> ContractDetails { get; set; }
    }
}
