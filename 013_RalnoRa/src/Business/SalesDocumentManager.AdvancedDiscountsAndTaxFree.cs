/*
 * Business logic of the sales-document manager for automatic offers and discounts, loyalty
 * subscription, serial-number and batch checks, tax-free handling, stock and duplicate checks, and
 * saving. ProcessAdvancedDiscounts gathers discount settings from the license-gated discount
 * engine and, when a subscriber qualifies, from the loyalty processor.
 * ApplyAdvancedDiscountSettings then persists those settings and applies them to lines, the header
 * or vouchers, and recalculates the totals once at the end. Save stops the bulk update service
 * around the whole save and restarts it in a finally block. New documents and existing ones take
 * separate paths, and an update may release the document counter and generate tax-free data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RestSharp;
using RalnoRa.License;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using RalnoRa.Loyalty_Processor;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {

        #region Private Methods
        /// <summary>
        /// Discounts are collected first, and only then can loyalty discounts be merged into the
        /// same list, so that one apply pass handles both. When the list is empty nothing is
        /// touched, so totals are not recalculated.
        /// </summary>
        private void ProcessAdvancedDiscounts()
        {
            List<AdvancedDiscountSettings> settings = GetAdvancedDiscountSettings();
            // Loyalty discounts are merged only when the loyalty system is active, the document's
            // customer validates as a subscriber and the processor reports it has discounts. The
            // processor works on a simplified header-and-lines copy built by
            // PrepareLoyaltyMovement.
            if (GlobalVars.IsLoyaltySystemActive && LoyaltyProcessor.Current.ValidateSubscriber(_document.Entity) &&
                LoyaltyProcessor.Current.HasDiscounts())
            {
                var loyaltySimpleDocument = new DocumentHeaderBE();
                var details = new List<DocumentBodyBE>();
                PrepareLoyaltyMovement(loyaltySimpleDocument, details);
                LoyaltyProcessor.Current.SetDiscountsToAdvancedDiscountSettings(settings,
                    loyaltySimpleDocument, details);
            }

            // Voucher-type settings are dropped for documents that are not fiscal sales, so no
            // voucher can be issued from them. Discounts and quantity offers are kept.
            if (!_document.TypeEntity.IsFiscalSaleDocument(false))
            {
                settings.RemoveAll(setting => setting.Changes == AdvancedDiscountSettings.ChangeType.VoucherAmount ||
                                              setting.Changes == AdvancedDiscountSettings.ChangeType.VoucherPercentage);
            }

            if (settings.Count > 0)
            {
                ApplyAdvancedDiscountSettings(settings);
            }
        }

        /// <summary>
        /// Returns an empty list unless every gate passes: the advanced-discount module is
        /// licensed, the document is new, a DiscountsManager exists, the document type is 0 with
        /// cashier flow 1, and the invoice type is not "VCH". An empty list makes
        /// ProcessAdvancedDiscounts do nothing.
        /// </summary>
        private List<AdvancedDiscountSettings> GetAdvancedDiscountSettings()
        {
            var advancedDiscountSettings = new List<AdvancedDiscountSettings>();
            if (SolroMex.IsModuleActive(LicenseModules.AdvancedDiscount) && _document.IsNew &&
                DiscountsManager != null &&
                _document.TypeEntity.DocumentType == 0 && _document.TypeEntity.CashierFlow == 1 &&
                _document.InvoiceType != "VCH")
            {
                var simpleDocument = new DocumentHeaderBE();
                simpleDocument.FromItemTransaction(_document);

                DocumentBodyBE item = null;
                var documentDetails = new List<DocumentBodyBE>();
                // Lines whose discount was already evaluated, and lines already marked as
                // automatic offers, are left out. This way a second pass does not grant an offer
                // again on lines it created or changed itself.
                foreach (SalesDocumentDetail detail in _document.Details)
                {
                    if (!detail.DiscountWasEvaluated && detail.IsOffer != OfferMethod.Automatic)
                    {
                        item = new DocumentBodyBE();
                        SalesDocumentDetailExtensions.FillFromSalesDocumentDetail(item, detail, _document);
                        documentDetails.Add(item);
                    }
                }

                advancedDiscountSettings = new List<AdvancedDiscountSettings>();
                // Line-level settings from the detail manager go first, followed by document-level
                // settings that the discounts engine computes from the simplified copy.
                // ApplyAdvancedDiscountSettings processes them in this order.
                advancedDiscountSettings.AddRange(_detailManager.GetAdvancedDiscountDetailsSettings());
                advancedDiscountSettings.AddRange(
                    DiscountsManager.ApplyDocumentDiscounts(simpleDocument, documentDetails));
            }

            return advancedDiscountSettings;
        }

        /// <summary>
        /// Runs only for new invoices while the loyalty system is active. If the customer has no
        /// key or the key "0", the user is offered two translated options, and each one routes to
        /// the loyalty processor. After that, any earlier hold flag is cleared and the movement is
        /// held again against the resulting customer.
        /// </summary>
        private void ProcessLoyaltySubscription()
        {
            /*If LoyaltySystem is active and document type is an invoice and tis is a new document*/
            if (GlobalVars.IsLoyaltySystemActive && _document.TypeEntity.IsInvoice() && _document.IsNew)
            {
                if (string.IsNullOrEmpty(_document.Entity.KeyId) || _document.Entity.KeyId == "0")
                {
                    var customer = _document.Entity;
                    // The chosen option is found by comparing its text with the same translated
                    // strings built here. The labels used in the comparisons must therefore stay
                    // identical to the ones added to this list.
                    List<MessageOption> options = new List<MessageOption>(2);
                    options.Add(new MessageOption(string.Empty,
                        Language.Translate(40944, LoyaltyProcessor.Current.Name),
                        Language.Translate(40945, LoyaltyProcessor.Current.Name)));
                    options.Add(new MessageOption(string.Empty,
                        Language.Translate(40946, LoyaltyProcessor.Current.Name),
                        Language.Translate(40947, LoyaltyProcessor.Current.Name)));

                    MessageOption result = MessageDispatcher.ShowOptionsMessage(true, Language.Translate(40948),
                        string.Empty,
                        Language.Translate(40949, LoyaltyProcessor.Current.Name), options);

                    if (result != null)
                    {
                        var identifier = _document.ExtraInfo.LoyaltyCustomerIdentifier;
                        if (result.Option == Language.Translate(40944, LoyaltyProcessor.Current.Name))
                        {
                            // CustomerSetter is set before the processor call so that the
                            // processor can push the customer it resolves back into this manager.
                            // The customer and the identifier are passed by ref and may be
                            // replaced.
                            LoyaltyProcessor.Current.CustomerSetter = SetEntityForLoyaltySystem;
                            LoyaltyProcessor.Current.GetCustomerIdentifier(_context, ref customer, ref identifier, "");
                            RaisePropertyChanged("ShowLoyaltyDiscount");
                        }
                        else if (result.Option == Language.Translate(40946, LoyaltyProcessor.Current.Name))
                        {
                            LoyaltyProcessor.Current.CustomerSetter = SetEntityForLoyaltySystem;
                            LoyaltyProcessor.Current.CreateSubscriptionCustomer(_context, ref customer, ref identifier, null, true);
                        }

                        // Written back even when neither known option was chosen, in which case
                        // the identifier is stored unchanged. If the dialog returned null, this
                        // step is skipped.
                        _document.ExtraInfo.LoyaltyCustomerIdentifier = identifier;
                    }

                    // Assigned whether or not the user chose anything. The ref calls above may
                    // have swapped the customer object, and this is where the document takes the
                    // new one.
                    _document.Entity = customer;
                }

                // Reset before validating, so a hold from an earlier pass is not reported as
                // successful for this one.
                LoyaltyProcessor.Current.IsHoldSuccessful = false;
                if (LoyaltyProcessor.Current.ValidateSubscriber(CurrentDocument.Entity))
                {
                    var loyaltySimpleDocument = new DocumentHeaderBE();
                    var details = new List<DocumentBodyBE>();
                    PrepareLoyaltyMovement(loyaltySimpleDocument, details);
                    LoyaltyProcessor.Current.HoldMovement(_document.Entity, loyaltySimpleDocument, details);
                    LoyaltyProcessor.Current.GetSubscriberBalance(_document.Entity);
                }
                else
                {
                    // A non-subscriber gets a cleared balance and campaign set, so no figures from
                    // a previous customer stay visible.
                    LoyaltyProcessor.Current.ResetBalanceAndCampaigns();
                }
            }
        }

        /// <summary>
        /// Skipped when details are not being validated. Because &amp;&amp; binds tighter than ||,
        /// it also returns early when the serial-number module is unlicensed, or when the type
        /// requests serial numbers on a non-conversion document with no references. In every other
        /// case it validates.
        /// </summary>
        private void ProcessSerialNumbers(ItemTransactionValidatorProperties properties)
        {
            if (!properties.ValidateDetails)
            {
                return;
            }

            if (!SolroMex.IsModuleActive(LicenseModules.SerialNumbers) ||
                _document.TypeEntity.SerialNumbersRequest != EntitySerialNumbersRequestType.NoRequest &&
                !properties.Conversion && (_document.DocumentReferences == null || _document.DocumentReferences.Count <= 0))
            {
                return;
            }
            
            // A copy of the lines is made, so adding components extends only the validation list
            // and leaves the document's Details unchanged.
            var docDetails = new List<DocumentDetail>(_document.Details);

            // Adicionar as descrições dos componentes à lista de detalhes para posterior validação.
            foreach (var detail in _document.Details)
            {
                if (detail.HasComponents)
                {
                    docDetails.AddRange(new List<SalesDocumentDetailComponent>(detail.Components));
                }
            }

            // On failure, the errors are shown only when notification is allowed and at least one
            // error exists. The exception is then thrown in every case, which aborts the caller's
            // validation.
            FunctionResponse result = HandleSerialNumber(docDetails, false, false, properties.OnlyEmptySerialNumbersHandle);
            if (result.Success == true)
            {
                return;
            }

            if (properties.CanNotify && result.ErrorList.Count > 0)
            {
                result.ShowErrorMessage(true, false);
            }

            throw new DocumentValidationException(Language.Translate(40933));
        }

        /// <summary>
        /// Same gating as ProcessSerialNumbers, but it depends on the batches module and the type's
        /// batch request setting.
        /// </summary>
        private void ProcessBatches(ItemTransactionValidatorProperties properties)
        {
            if (!properties.ValidateDetails)
            {
                return;
            }

            if (!SolroMex.IsModuleActive(LicenseModules.Batches) ||
                _document.TypeEntity.BatchesRequest != EntityBatchRequestType.NoRequest &&
                !properties.Conversion &&
                (_document.DocumentReferences == null || _document.DocumentReferences.Count <= 0))
            {
                return;
            }

            var docDetails = new List<DocumentDetail>(_document.Details);

            foreach (var detail in _document.Details)
            {
                if (detail.HasComponents)
                {
                    foreach (var comp in detail.Components)
                    {
                        // Each component is stamped with its parent line's item key before it
                        // joins the list, so HandleBatch can tell which line a component belongs
                        // to.
                        comp.ComponentBelongs = detail.ItemKeyId;
                        docDetails.Add(comp);
                    }
                }
            }

            FunctionResponse result = HandleBatch(docDetails, false, properties.OnlyEmptyBatchesHandle, false, false);
            if (result.Success == true)
            {
                return;
            }

            if (properties.CanNotify && result.ErrorList.Count > 0)
            {
                result.ShowErrorMessage(true, false);
            }

            throw new DocumentValidationException(Language.Translate(40932));
        }

        /// <summary>
        /// The issued voucher is cleared first, so voucher settings build it up from nothing on
        /// each apply. Settings are saved before any are applied. Settings with a zero Amount are
        /// skipped, and this also skips line percentage discounts whose Amount is zero. Calculate
        /// and the details refresh run once, after all settings.
        /// </summary>
        private void ApplyAdvancedDiscountSettings(List<AdvancedDiscountSettings> discountSettings)
        {
            _document.IssuedVoucher = null;

            var settingsProvider = new AdvancedDiscountSettingsProvider(_context);

            settingsProvider.SaveAllNew(discountSettings);
            
            foreach (var setting in discountSettings)
            {
                if (setting.Amount == 0)
                    continue;

                switch (setting.AffectedObjectType)
                {
                    case AdvancedDiscountSettings.AffectedType.Line:
                        switch (setting.Changes)
                        {
                            // Marks lines of the offered item as free (100% discount), working
                            // from the last matching line backwards until Amount units are
                            // covered. A line larger than what remains is split. Example: lines
                            // A(qty 2), B(qty 1) and Amount 2 are visited as B then A. B becomes
                            // free and 1 unit remains. A is then cut to 1, and a new free line of
                            // 1 is inserted right after it.
                            case AdvancedDiscountSettings.ChangeType.QuantityOffer:
                                 {
                                    string offerItemKeyId;
                                    var detail = _document.Details.FirstOrDefault(x => x.Guid == setting.AffectedObjectId);
                                    decimal remainingQuantity = setting.Amount;
                                    // When the setting names no offered item, the item of the line
                                    // it targets is used, so the same item is given away.
                                    if (!string.IsNullOrWhiteSpace(setting.OfferedItemKeyId)) offerItemKeyId = setting.OfferedItemKeyId;
                                    else offerItemKeyId = detail.ItemKeyId;
                                    var detailsToChange = _document.Details.Where(x => x.ItemKeyId == offerItemKeyId)
                                        .ToList();
                                    detailsToChange.Reverse();
                                    foreach (var det in detailsToChange)
                                    {
                                        if (det.Quantity <= remainingQuantity)
                                        {
                                            _detailManager.Init(det, false, false);
                                            _detailManager.SetTotalDiscountPercentage(_detailManager.CurrentDetail,
                                                100, true, false);
                                            det.IsOffer = OfferMethod.Automatic;
                                            det.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                                            det.DiscountWasEvaluated = true;
                                            remainingQuantity -= det.Quantity;
                                        }
                                        else
                                        {
                                            // The index is read before the clone is committed, so
                                            // the free copy can be inserted directly after the
                                            // line it was split from.
                                            var detailIndex = _document.Details.IndexOf(det);

                                            // The original keeps the paid units and is flagged as
                                            // evaluated, so a later collection pass leaves it out.
                                            det.Quantity -= remainingQuantity;
                                            det.DiscountWasEvaluated = true;
                                            var tempDetail = det.Clone(true, true, true);
                                            tempDetail.Quantity = remainingQuantity;
                                            tempDetail.IsOffer = OfferMethod.Automatic;
                                            tempDetail.SetStatus(ObjectStatus.ItemOfferOrDiscount);

                                            _detailManager.Init(tempDetail, false, false);
                                            _detailManager.SetDiscountPercentage1(_detailManager.CurrentDetail, 100,
                                                true, false);

                                            // The state and the quantity are set again after the
                                            // discount call and before Commit, so the split copy
                                            // is committed as a new line with exactly the offered
                                            // units.
                                            tempDetail.State = DetailStateType.New;
                                            tempDetail.Quantity = remainingQuantity;

                                            _detailManager.Commit(false, false, true);

                                            if (det.DetailReferences != null)
                                            {
                                                // Reference quantities are moved the same way as the
                                                // line. Each reference of the original loses the
                                                // offered units, and a cloned reference carrying
                                                // those units is pointed at the new line. Example: a
                                                // reference of 5 with 2 offered becomes 3, plus a
                                                // new reference of 2.
                                                foreach (var r in det.DetailReferences)
                                                {
                                                    r.Quantity -= remainingQuantity;
                                                }

                                                foreach (var r in det.DetailReferences)
                                                {
                                                    var reference = r.Clone();
                                                    reference.Quantity = remainingQuantity;
                                                    reference.DestinationBodyGuid = tempDetail.Guid;
                                                    _document.DocumentReferences.Add(reference);
                                                }
                                            }

                                            // The clone starts with empty batch and serial lists.
                                            // FillBatches then moves the offered quantity from the
                                            // original's batches into it, which keeps the batch
                                            // totals of both lines equal to their quantities.
                                            tempDetail.Batches = new List<ItemBatch>();
                                            tempDetail.ListItemSerialNumber = new List<ItemSerialNumber>();
                                            FillBatches(det, remainingQuantity, tempDetail);
                                            _document.Details.Insert(detailIndex + 1, tempDetail);
                                            remainingQuantity = 0;
                                        }

                                        if (remainingQuantity <= 0)
                                        {
                                            break;
                                        }
                                    }
                                    break;
                                }
                            // Adds a new free line for the offered item. The line is committed
                            // only if both the item key and the quantity are accepted. Otherwise
                            // the setting is silently skipped.
                            case AdvancedDiscountSettings.ChangeType.QuantityOfferNewItem:
                                _detailManager.Init(false, true);
                                if (_detailManager.SetItemID(setting.OfferedItemKeyId) &&
                                    _detailManager.SetQuantity(setting.Amount, true, true))
                                {
                                    var detail = _detailManager.CurrentDetail;
                                    detail.IsOffer = OfferMethod.Automatic;
                                    detail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                                    _detailManager.SetTotalDiscountPercentage(_detailManager.CurrentDetail, 100,
                                        true, false);
                                    _detailManager.Commit(false, true, true);
                                }

                                break;
                            // The percentage is read from DiscountPercentage, not from Amount.
                            // Lines whose discount was set by the user are left alone. A
                            // percentage of 0 clears the offer status and the evaluated flag, so
                            // the line can be evaluated again.
                            case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                                {
                                    var detail = _document.Details.FirstOrDefault(x => x.Guid == setting.AffectedObjectId);
                                    if (detail == null || detail.DiscountSetByUser)
                                    {
                                        break;
                                    }

                                    _detailManager.Init(detail, false, false);
                                    _detailManager.SetTotalDiscountPercentage(_detailManager.CurrentDetail,
                                        setting.DiscountPercentage, true, false);

                                    if (setting.DiscountPercentage > 0)
                                    {
                                        detail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                                        detail.IsOffer = OfferMethod.Automatic;
                                        detail.DiscountWasEvaluated = true;
                                    }
                                    else
                                    {
                                        detail.ResetStatus();
                                        detail.IsOffer = OfferMethod.None;
                                        detail.DiscountWasEvaluated = false;
                                    }
                                    break;
                                }
                            case AdvancedDiscountSettings.ChangeType.DiscountAmount:
                                {
                                    var detail =
                                        _document.Details.FirstOrDefault(x => x.Guid == setting.AffectedObjectId);
                                    if (detail == null || detail.DiscountSetByUser)
                                    {
                                        break;
                                    }

                                    _detailManager.Init(detail, false, false);
                                    // Amount is a per-unit value, multiplied by the line quantity.
                                    // Example: 1.5 per unit on a line of 4 gives a discount amount
                                    // of 6.
                                    _detailManager.SetDiscountAmount(setting.Amount*detail.Quantity);
                                    detail.IsOffer = OfferMethod.Automatic;
                                    detail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                                    detail.DiscountWasEvaluated = true;
                                    break;
                                }
                            case AdvancedDiscountSettings.ChangeType.VoucherAmount:
                            case AdvancedDiscountSettings.ChangeType.VoucherPercentage:
                                // Line-level vouchers go to MergeVoucher, which can combine
                                // several settings. Document-level vouchers below go to
                                // InitVoucher instead.
                                MergeVoucher(
                                    setting.Amount,
                                    setting.VoucherData.ActiveAfterNumberOfDays,
                                    setting.VoucherData.ExpiresAfterNumberOfDays
                                );

                                break;
                        }

                        break;
                    case AdvancedDiscountSettings.AffectedType.Document:
                        switch (setting.Changes)
                        {
                            case AdvancedDiscountSettings.ChangeType.DiscountAmount:
                                SetHeaderDiscountAmount(setting.Amount);
                                break;
                            case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                                // At document level the percentage is taken from Amount, unlike
                                // the line-level case above, which reads DiscountPercentage.
                                SetHeaderDiscountPercentage1(setting.Amount);
                                break;
                            case AdvancedDiscountSettings.ChangeType.VoucherAmount:
                                InitVoucher(
                                    setting.Amount, 
                                    setting.VoucherData.ActiveAfterNumberOfDays,
                                    setting.VoucherData.ExpiresAfterNumberOfDays
                                );
                                break;
                            case AdvancedDiscountSettings.ChangeType.VoucherPercentage:
                                // The percentage is converted to a value from the current total.
                                // Example: a total of 200 with Amount 10 gives a voucher of 20.
                                decimal amount = (CurrentDocument.TotalAmount * setting.Amount) / 100;
                                InitVoucher(
                                    amount, 
                                    setting.VoucherData.ActiveAfterNumberOfDays,
                                    setting.VoucherData.ExpiresAfterNumberOfDays
                                );
                                break;
                        }

                        break;
                }
            }

            Calculate();
            OnRefreshDetails();
        }

        /// <summary>
        /// Moves offerQuantity from the target's batches into tempDetail, in batch order. Whole
        /// batches are moved as clones and removed from the target. The batch that crosses the
        /// limit is split. Example: offering 5 from batches [3, 4] gives tempDetail [3, 2] and
        /// leaves the target with [2]. Nothing happens when the target has no batches.
        /// </summary>
        private static void FillBatches(SalesDocumentDetail target, decimal offerQuantity, SalesDocumentDetail tempDetail)
        {
            var targetBatches = target.Batches;
            if (targetBatches != null && targetBatches.Count > 0)
            {
                var remaining = offerQuantity;
                var batchesToRemove = new List<Guid>();
                foreach (var batch in target.Batches)
                {
                    if (remaining <= 0)
                    {
                        break;
                    }

                    var tempBatch = batch.Clone();
                    if (batch.Quantity <= remaining)
                    {
                        tempDetail.Batches.Add(tempBatch);
                        remaining -= tempBatch.Quantity;
                        batchesToRemove.Add(batch.Guid);
                        continue;
                    }

                    tempBatch.Quantity = remaining;
                    tempDetail.Batches.Add(tempBatch);
                    batch.Quantity -= remaining;
                    remaining = 0;
                }

                // Removal by Guid runs after the loop, because removing from target.Batches while
                // enumerating it would throw.
                foreach (var batchGuid in batchesToRemove)
                {
                    target.Batches.RemoveAll(x => x.Guid == batchGuid);
                }
            }
        }

        /// <summary>
        /// Reports every duplicate after its first occurrence instead of stopping at the first one.
        /// It returns success with no errors when duplicate checking is off.
        /// </summary>
        public FunctionResponse ValidateDuplicateItems()
        {
            FunctionResponse result = new FunctionResponse { Success = true };
            if (!MustCheckForDuplicates())
            {
                return result;
            }
            // Keys are compared case-insensitively, so item keys that differ only in letter case
            // still count as duplicates.
            Dictionary<string, SalesDocumentDetail> uniqueDetails = new Dictionary<string, SalesDocumentDetail>(StringComparer.InvariantCultureIgnoreCase);
            int row = 1;
            foreach (var detail in _document.Details)
            {
                // Removed lines and comment lines are not checked, but row still increments for
                // them. The reported row therefore matches the line's position in Details.
                if (detail.State != DetailStateType.Removed && detail.Item.ItemType != (int)ItemType.comment)
                {
                    string uniqueKey = detail.GetUniqueKey(false, true, false);
                    if (!uniqueDetails.ContainsKey(uniqueKey))
                    {
                        uniqueDetails.Add(uniqueKey, detail);
                    }
                    else
                    {
                        result.AppendError(string.Format(Language.Translate(40952), row, detail.ItemKeyId.ToUpper()));
                    }
                }
                row++;
            }
            return result;
        }
        #endregion

        #region Tax-Free
        /// <summary>
        /// Settings passed to TaxFreeManager by ValidateTaxFree and GenerateTaxFree.
        /// </summary>
        public TaxFreeSettings TaxFreeSetting
        {
            get
            {
                return _taxFreeSettings;
            }
            set
            {
                _taxFreeSettings = value;
            }
        }

        /// <summary>
        /// Raises a change notification after each switch, so bindings on TaxFreeIsSet refresh.
        /// </summary>
        public void TaxFreeActivate()
        {
            _taxFreeActive = true;
            base.RaisePropertyChanged("TaxFreeIsSet");
        }

        public void TaxFreeDisable()
        {
            _taxFreeActive = false;
            base.RaisePropertyChanged("TaxFreeIsSet");
        }

        /// <summary>
        /// Always false for non-sale documents. Otherwise tax-free is active when it was switched
        /// on manually, or when an existing document already carries a customer identification
        /// number.
        /// </summary>
        public bool IsTaxFreeActive()
        {
            return IsSale && (_taxFreeActive || !_document.IsNew && !string.IsNullOrWhiteSpace(_document.ExtraInfo.CustomerIdentificationNumber));
        }

        /// <summary>
        /// On success the address, country code and VAT notifications are raised, because
        /// validation may have filled these customer fields in.
        /// </summary>
        public FunctionResponse ValidateTaxFree()
        {
            var taxFreeManager = new TaxFreeManager(_context);
            var response = taxFreeManager.ValidateTaxFree((SalesDocument)_document, _taxFreeSettings, this);

            if (response.Success)
            {
                RaisePropertyChanged("Model.Address");
                RaisePropertyChanged("CustomerCountryCode");
                RaisePropertyChanged("CustomerVat");
            }

            return response;
        }

        private void GenerateTaxFree()
        {
            var taxFreeManager = new TaxFreeManager(_context);
            taxFreeManager.GenerateTaxFree((SalesDocument)_document, _taxFreeSettings, this);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Lines whose stock was already validated are skipped. The first failure throws with its
        /// 1-based row and item key, so the method never returns false.
        /// </summary>
        public bool ValidateStock()
        {
            for (int i = 0; i < _document.Details.Count; i++)
            {
                if (!_document.Details[i].StockWasValidated && !_detailManager.ValidateDetailStock(_document.Details[i], false, true, null))
                {
                    throw new DocumentValidationException(Language.Translate(PhraseId: 39173, args: new[] { (i + 1).ToString(), _document.Details[i].ItemKeyId.ToUpper() }));
                }
            }
            return true;
        }

        /// <summary>
        /// Determines if the SalesDocumentManager can change its customer
        /// if for example the taxation region changes the tax id for
        /// one of its tax's raises an error
        /// </summary>
        private bool CanChangeCustomer(Entity newCustomer)
        {
            // The check runs only when the document has lines and the new customer's region
            // differs from the document's tax region. Otherwise the change is always allowed.
            try
            {

                if (CurrentDocument.Details != null
                    && CurrentDocument.Details.Count > 0
                    && CurrentDocument.TaxRegion.Id != newCustomer.RegionId)
                {

                    var taxProvider = new TaxCodeProvider(_context);

                    foreach (var detail in CurrentDocument.Details)
                    {
                        if (detail.Item.Tax1 != 0)
                        {
                            // A customer region of 0 or less falls back to the global
                            // configuration region. A single item tax code with no primary tax in
                            // that region blocks the change.
                            var regionId = (newCustomer.RegionId > 0) ? newCustomer.RegionId : GlobalVars.GlobalXConfigBE.RegionId;
                            if (taxProvider.GetPrimaryTax(detail.Item.Tax1, regionId) == null)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception err)
            {
                // Logs and rethrows the original exception unchanged, so callers still see the
                // failure.
                Log.Write(err);
                throw;
            }
        }

        public bool RequestEmissionReason
        {
            get
            {
                // True for "NC" or "ND" types when the client country code is 351 or 244, or for
                // "FRT" documents when it is 34.
                return (((_document.TypeEntity.InvoiceType == "NC"
                               || _document.TypeEntity.InvoiceType == "ND")
                              && (SolroMex.ClientCountryCode == 351
                                  || SolroMex.ClientCountryCode == 244))
                             || (_document.InvoiceType == "FRT" && (SolroMex.ClientCountryCode == 34)));
            }
        }

        /// <summary>
        /// A line counts as referenced whether it is the origin or the destination of a document
        /// reference.
        /// </summary>
        public bool DetailHasReferences(SalesDocumentDetail detail)
        {
            return _document.DocumentReferences.FirstOrDefault(x => x.OriginBodyGuid == detail.Guid || x.DestinationBodyGuid == detail.Guid) != null;
        }

        public override bool Save()
        {
            return Save(false);
        }

        /// <summary>
        /// Steps run in order: contract check, associated voucher, due value, then date checks
        /// (skipped for bulk or stock documents). After that comes one of three paths: new save,
        /// non-fiscal-data save, or full update. Any exception unlocks the type/series counter, is
        /// logged and is rethrown.
        /// </summary>
        public bool Save(bool bulkOperation, bool updateSessionDate = true)
        {
            var documentCounterProvider = new DocumentCounterProvider(_context);

            //Para o serviço porque o mesmo pode tentar fazer upload do movimento a meio da gravação
            BulkUpdateService.StopService(false);
            try
            {
                bool retValue;
                // When contract consumption was issued for all lines, the save ends here and
                // returns the value given by that check.
                if (ContractConsumptionWasIssuedForAllDetails(out retValue))
                {
                    return retValue;
                }

                ProcessAssociatedVoucher();

                SetDueValue();

                if (!bulkOperation && !IsStock)
                {
                    CheckLoadPlaceDateTime();
                    CheckTaxPointDate();
                }

                if (_document.IsNew)
                {
                    return SaveNewDocument(updateSessionDate, documentCounterProvider);
                }
                else if (SolroMex.ClientCountryCode == 351 && _document.SeriesEntity.CertificationNumber != Convert.ToInt32(Constant.SoftwareCertificateNumber) && _document.TypeEntity.IsSignedDocument())
                {
                    var provider = new SalesDocumentProvider(_context);
                    return provider.SaveNonFiscalData(_document);
                }

                return UpdateDocument(documentCounterProvider);
            }
            catch (Exception err)
            {
                documentCounterProvider.UnlockCounter(_document.Type, _document.Series);
                Log.Write(err);
                throw;
            }
            finally
            {
                BulkUpdateService.StartService();
            }
        }

        /// <summary>
        /// Leaves DueValue untouched when the document has receipts. A payment mode with increment
        /// days, or a payment type sent to the checking account, on a customer other than "0", sets
        /// it to the total due, or to the paid amount when the total due is 0. A payment type not
        /// sent to the checking account sets it to 0.
        /// </summary>
        private void SetDueValue()
        {
            if (!_document.HasReceipts)
            {
                if (((_document.PaymentMode != null && _document.PaymentMode.IncrementDays > 0)
                    || (_document.PaymentType != null && _document.PaymentType.SendToCheckingAccount))
                    && !_document.Entity.KeyId.Equals("0"))
                {
                    _document.DueValue = _document.TotalDueValue != 0
                        ? _document.TotalDueValue
                        : _document.PaidAmount;
                } 
                else if (_document.PaymentType != null && !_document.PaymentType.SendToCheckingAccount) _document.DueValue = 0;
            }
        }

        private bool UpdateDocument(DocumentCounterProvider counterProvider)
        {
            var provider = new SalesDocumentProvider(_context);
            XConfigDocumentsCountersBE counters = null;
            // The counters and the fiscalized flag filled in here decide whether the counter is
            // saved and unlocked after the document is saved.
            bool counterToUpdate = CheckSequencialCreationDates(ref counters, counterProvider, provider, out var wasFiscalized);

            if (_document.TypeEntity.IsInvoice())
            {
                _document.Points = _pointsManager.GetPoints(_document);
            }

            // Aborts when the loaded document with the same Guid now shows a different number. The
            // stack trace is logged first to find the path that changed the number.
            if (_originalDocument != null && _originalDocument.Guid == _document.Guid && _originalDocument.Number != _document.Number)
            {
                var stackTrace = new StackTrace();
                Log.Write($"ERROR UPDATING DOCUMENT: {_originalDocument.DocumentIdentifier} {_document.Guid}");
                Log.Write(stackTrace.ToString());

                throw new DocumentValidationException("O número do documento é diferente do número original. Recarregue o documento e volte a tentar.");
            }

            var result = provider.Save(_document, false);
            // The counter is unlocked only when fiscalization happened and counters were loaded.
            // It is saved first only when the creation-date check reported a change.
            if (wasFiscalized && counters != null)
            {
                if (counterToUpdate)
                {
                    counterProvider.Save(counters, false);
                }
                counterProvider.UnlockCounter(_document.Type, _document.Series);
            }

            // Generate tax-free (if needed)
            if (!string.IsNullOrWhiteSpace(_document.ExtraInfo.CustomerIdentificationNumber))
            {
                // Tax-free data is generated only after the document itself has been saved.
                GenerateTaxFree();
            }

            return result;
        }
        #endregion

    }
}
