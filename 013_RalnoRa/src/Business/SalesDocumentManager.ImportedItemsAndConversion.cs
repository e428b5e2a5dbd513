/*
 * Builds sales document lines from imported item data, saves items created on the fly, and links
 * document lines to unconverted lines of earlier documents. InsertItem runs a shared
 * SalesDocumentDetailManager through item, quantity, tax, price, discount, batch and serial
 * settings. It then decides whether the line is new, replaces a repeat, or merges into one,
 * updating the caller's newDetails list and currentItems dictionary in place.
 * HandleAssociatedItems looks up an item's complements and either creates eco-tax child lines
 * directly or sends complement items back through InsertItem. The public AutomaticConversion
 * overloads build selection criteria and pass the matching origin lines to a private allocator,
 * which writes each reference into both the line and the document reference lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml.Serialization;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Returns a successful response whose ResponseData is the detail that ends up representing
        /// the imported item: the new line, the line it replaced, or the existing line it was
        /// merged into. newDetails and currentItems belong to the caller and are shared across
        /// calls. currentItems maps each line's unique key to its detail, so a later import of the
        /// same item can be detected.
        /// </summary>
        private FunctionResponse<SalesDocumentDetail> InsertItem(SalesDocumentDetailManager detailManager, ItemDetailImport idi, ItemBE item, List<SalesDocumentDetail> newDetails, Dictionary<string, SalesDocumentDetail> currentItems, ItemInsertionSettings itemInsertionSettings)
        {
            FunctionResponse<SalesDocumentDetail> response = new FunctionResponse<SalesDocumentDetail>(true);
            // A missing item produces an error quoting the upper-cased import key, and leaves the
            // manager and both collections untouched.
            if (item == null)
            {
                response.AppendError(string.Format(Language.Translate(40043), idi.KeyId.ToUpper()));
                return response;
            }

            // The manager is re-initialised before SetItem. Every setter below then acts on its
            // CurrentDetail.
            detailManager.Init(false);

            SalesDocumentDetail newItemDetail = null;
            // Imports always validate, update stock and run as a bulk operation. Discontinued
            // items are accepted only when CanInsertDiscontinuedItem allows it.
            ItemDetailAdditionFlags itemDetailAdditionFlags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.isBulkOperation;
            if (this.CanInsertDiscontinuedItem(item))
            {
                itemDetailAdditionFlags |= ItemDetailAdditionFlags.AllowDiscountinued;
            }

            // If SetItem fails, the else branch further down returns this response at once. None
            // of the overrides are applied and nothing is added to the collections.
            response.Merge(detailManager.SetItem(item, idi.Attributes, itemDetailAdditionFlags));

            if (response.Success)
            {
                if (idi.Quantity != null)
                {
                    // Quantity is only overridden when the import supplies one; otherwise the line
                    // keeps whatever SetItem gave it. A rejected quantity ends the call with an
                    // error naming the item key.
                    if (!detailManager.SetQuantity(idi.Quantity.Value, false, false, false, true, true))
                    {
                        response.AppendError(Language.Translate(40648) + detailManager.CurrentDetail.ItemKeyId);
                        return response;
                    }
                }

                // The tax is looked up by its rate within the document's tax region, or the global
                // region when the document has none. If no tax matches that rate, the tax chosen
                // by SetItem stays.
                if (itemInsertionSettings.ApplyIncomingTaxRate)
                {
                    var tcp = new TaxCodeProvider(_context);
                    var tax = tcp.GetTaxByValue(idi.TaxRate, this.CurrentDocument.TaxRegion?.Id ?? GlobalVars.GlobalXConfigBE.RegionId);
                    if (tax != null)
                        detailManager.SetTaxId(tax.Id);
                }

                // The unit price is applied before the net or tax-included price below, so those
                // are set after it.
                if (idi.UnitPrice != null)
                {
                    detailManager.SetUnitPrice(idi.UnitPrice.Value, true, true);
                }

                // At most one of the two prices is applied. On a tax-included document the retail
                // price wins when both are given; on any other document the net price wins.
                // Example: with RetailPrice 12.30 and NetPrice 10 both set, a tax-included
                // document calls only SetTaxIncludedPrice(12.30), and a tax-exclusive one calls
                // only SetNetPrice(10).
                if ((_document.HasTaxIncludedPrices) && idi.RetailPrice != null)
                {
                    detailManager.SetTaxIncludedPrice(idi.RetailPrice.Value);
                }
                else if ((_document.HasTaxIncludedPrices) && idi.NetPrice != null)
                {
                    detailManager.SetNetPrice(idi.NetPrice.Value);
                }
                else if (!(_document.HasTaxIncludedPrices) && idi.NetPrice != null)
                {
                    detailManager.SetNetPrice(idi.NetPrice.Value);
                }
                else if (!(_document.HasTaxIncludedPrices) && idi.RetailPrice != null)
                {
                    detailManager.SetTaxIncludedPrice(idi.RetailPrice.Value);
                }

                // The item's own description is kept unless the import carries a non-blank text
                // and the settings allow it to be used.
                if (!string.IsNullOrWhiteSpace(idi.Description) && itemInsertionSettings.UseIncomingDescription)
                {
                    detailManager.SetItemDescription(idi.Description);
                }

                // Outside user-assisted mode, a batch or serial mismatch ends the call with the
                // validation response itself. In assisted mode this check is skipped, but the
                // values are still applied below.
                if (!itemInsertionSettings.UserAssistedMode)
                {
                    var validateResponse = this.ValidateBatchAndSerialNumber(item, idi);
                    if (!validateResponse.Success)
                        return validateResponse;
                }

                this.SetBatchAndSerialNumber(detailManager, idi, item);

                // The percentages are edited through a local variable and then assigned back at
                // the end. That way the change lands whether DiscountPercent is a value type or a
                // reference type.
                var discounts = detailManager.CurrentDetail.DiscountPercent;

                // Each incoming discount replaces the item's own only when it is positive, or
                // whenever AlwaysApplyIncomingDiscount is set. In that case a null becomes 0.
                // Example: Discount1 null with the setting on gives Percentage1 = 0. Discount2 = 5
                // with the setting off gives 5. Discount3 = 0 with the setting off keeps the
                // item's value.
                if ((idi.Discount1 != null && idi.Discount1.GetValueOrDefault() > 0) || itemInsertionSettings.AlwaysApplyIncomingDiscount)
                    discounts.Percentage1 = idi.Discount1.GetValueOrDefault();

                if ((idi.Discount2 != null && idi.Discount2.GetValueOrDefault() > 0) || itemInsertionSettings.AlwaysApplyIncomingDiscount)
                    discounts.Percentage2 = idi.Discount2.GetValueOrDefault();

                if ((idi.Discount3 != null && idi.Discount3.GetValueOrDefault() > 0) || itemInsertionSettings.AlwaysApplyIncomingDiscount)
                    discounts.Percentage3 = idi.Discount3.GetValueOrDefault();

                detailManager.CurrentDetail.DiscountPercent = discounts;

                // A non-empty set of incoming custom values replaces the detail's whole
                // collection. An empty set leaves the detail's values as they are.
                if (idi.CustomValues.Count > 0)
                {
                    detailManager.CurrentDetail.CustomValues = idi.CustomValues;
                }

                if (!string.IsNullOrWhiteSpace(idi.Observations))
                {
                    detailManager.CurrentDetail.Observations = idi.Observations;
                }

                // The stock check is given newDetails, the lines already gathered in this batch,
                // along with the current detail. A failure reports the item key and description
                // and adds nothing.
                if (!detailManager.ValidateDetailStock(detailManager.CurrentDetail, false, false, newDetails))
                {
                    response.AppendError(string.Format(Language.Translate(39891), item.KeyId, item.Description));
                    return response;
                }

                // The advanced discount line setting runs last, after every price and discount
                // override has been applied.
                detailManager.SetAdvancedDiscountLineSetting(detailManager.CurrentDetail);
            }
            else
                return response;

            // The key is computed with the same arguments used when adding to currentItems further
            // down, so lookups and insertions agree.
            newItemDetail = detailManager.CurrentDetail;
            var uniqueKey = newItemDetail.GetUniqueKey(false, true, false);

            // Repeat handling only runs when CheckIfExists is set and a detail with the same key
            // is already recorded. Otherwise control goes to the merge-or-add path further down.
            if (itemInsertionSettings.CheckIfExists && currentItems.ContainsKey(uniqueKey))
            {
                detailManager.CurrentDetail.State = DetailStateType.Edit;

                // The manager-level choice is used unless it is AlwaysAsk. Only then is the event
                // raised and the handler's SelectedOption taken. If that option matches none of
                // the three branches below, nothing is added and ResponseData stays null.
                OptionRepeatItemStock selectedOption = this._repeatedStockOption;
                NotifyRepeatedItemStockEventArgs args = new NotifyRepeatedItemStockEventArgs { CurrentDetail = currentItems[uniqueKey], NewDetail = newItemDetail };
                if (this._repeatedStockOption == OptionRepeatItemStock.AlwaysAsk)
                {
                    this.OnNotifyRepeatedItemStock(args);

                    selectedOption = args.SelectedOption;
                }

                // The old line is removed from newDetails, along with every document reference
                // pointing at it. The new line takes its place in both the list and the
                // dictionary, so the old quantity is dropped.
                if (selectedOption == OptionRepeatItemStock.ReplaceOldItem)
                {
                    newDetails.Remove(args.CurrentDetail);
                    _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == args.CurrentDetail.Guid);
                    newDetails.Add(newItemDetail);
                    currentItems[uniqueKey] = newItemDetail;

                    response.ResponseData = newItemDetail;
                }
                else if (selectedOption == OptionRepeatItemStock.AddQuantityToNewItem)
                {
                    // The old line is removed and its references are moved onto the new line's
                    // Guid and re-added to the document. Quantity, batches and serial numbers are
                    // then added on top. Example: old quantity 3 plus new 2 gives 5.
                    newDetails.Remove(args.CurrentDetail);
                    _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == args.CurrentDetail.Guid);

                    foreach (var item1 in args.CurrentDetail.DetailReferences)
                    {
                        item1.DestinationBodyGuid = newItemDetail.Guid;
                        newItemDetail.DetailReferences.Add(item1);
                        _document.DocumentReferences.Add(item1);
                    }
                    newItemDetail.Quantity += args.CurrentDetail.Quantity;
                    newItemDetail.Batches.AddRange(args.CurrentDetail.Batches);
                    newItemDetail.ListItemSerialNumber.AddRange(args.CurrentDetail.ListItemSerialNumber);
                    // Re-initialising the manager on the merged detail makes the stock update
                    // below work on the combined totals. Lines with no stock flow skip that
                    // update.
                    detailManager.Init(newItemDetail, false, true);

                    if (newItemDetail.StockFlow != TransactionStockFlow.None)
                        detailManager.UpdateDetailStock(newItemDetail);

                    newDetails.Add(newItemDetail);
                    currentItems[uniqueKey] = newItemDetail;

                    response.ResponseData = newItemDetail;
                }
                else if (selectedOption == OptionRepeatItemStock.AddQuantityToOldItem)
                {
                    // The new detail is discarded and never added to newDetails. The existing line
                    // grows by the imported quantity, or by exactly 1 when the import gave none.
                    // Example: existing 4 with no incoming quantity becomes 5.
                    if (idi.Quantity != null)
                    {
                        args.CurrentDetail.Quantity += idi.Quantity.Value;
                    }
                    else
                    {
                        args.CurrentDetail.Quantity++;
                    }

                    args.CurrentDetail.Batches.AddRange(newItemDetail.Batches);
                    args.CurrentDetail.ListItemSerialNumber.AddRange(newItemDetail.ListItemSerialNumber);
                    // The manager is pointed at the existing detail so that the stock update below
                    // is applied to it rather than to the discarded new line.
                    detailManager.Init(args.CurrentDetail, false, true);


                    if (args.CurrentDetail.StockFlow != TransactionStockFlow.None)
                        detailManager.UpdateDetailStock(args.CurrentDetail);

                    response.ResponseData = args.CurrentDetail;
                }
            }
            else
            {
                // Detail-level merging is only tried when CheckIfExists is off. When CheckIfExists
                // is on but the key was not found, repeatedItem stays null and the line is simply
                // added.
                SalesDocumentDetail repeatedItem = null;
                if (!itemInsertionSettings.CheckIfExists && detailManager.MustMergeDetail(newDetails, detailManager.CurrentDetail, out repeatedItem))
                {
                    detailManager.MergeDetails(detailManager.CurrentDetail, repeatedItem);
                }

                // A merged line is not added again, and the response returns the line it merged
                // into. A new line is added to newDetails, but it enters currentItems only if its
                // key is absent, so the first detail with a key keeps it.
                if (repeatedItem == null)
                {
                    newDetails.Add(detailManager.CurrentDetail);
                    string key = newItemDetail.GetUniqueKey(false, true, false);

                    if (!currentItems.ContainsKey(key))
                        currentItems.Add(key, newItemDetail);

                    response.ResponseData = detailManager.CurrentDetail;
                }
                else
                    response.ResponseData = repeatedItem;

                if (response.Success)
                    detailManager.CurrentDetail.State = DetailStateType.Edit;
            }

            return response;
        }

        /// <summary>
        /// A batch or serial number is applied only when three things hold: the item has that type,
        /// the import supplies a non-blank value, and the type's movement applies to this document
        /// according to CheckItemMovementType.
        /// </summary>
        private void SetBatchAndSerialNumber(SalesDocumentDetailManager detailManager, ItemDetailImport idi, ItemBE item)
        {
            if (item.BatchType != null
                && !string.IsNullOrWhiteSpace(idi.Batch)
                && ItemTransactionValidator.CheckItemMovementType(this._document, item.BatchType.MovementType))
            {
                // The batch is set with a zero quantity. An incoming expiration date is written
                // only when SetItemBatch reports the batch as new, so existing batches keep their
                // own date.
                var response = detailManager.SetItemBatch(idi.Batch, decimal.Zero);
                if (response.Success && detailManager.CurrentDetail.Batches.Count > 0 && idi.BatchExpirationDate != null && response.ResponseData.IsNew)
                {
                    response.ResponseData.ExpirationDate = idi.BatchExpirationDate;
                }
            }

            if (item.SerialNumberType != null
                && !string.IsNullOrWhiteSpace(idi.SerialNumber)
                && ItemTransactionValidator.CheckItemMovementType(this._document, item.SerialNumberType.MovementType))
            {
                detailManager.SetItemSerialNumber(idi.SerialNumber);
            }
        }

        /// <summary>
        /// Runs four checks in order and stops at the first failure: a batch given for an item
        /// without a batch type, a batch missing where the batch type applies, then the same two
        /// for serial numbers. Batch errors are therefore reported before serial errors.
        /// </summary>
        private FunctionResponse<SalesDocumentDetail> ValidateBatchAndSerialNumber(ItemBE item, ItemDetailImport idi)
        {
            FunctionResponse<SalesDocumentDetail> response = new FunctionResponse<SalesDocumentDetail>(true);

            if (item.BatchType == null && !string.IsNullOrWhiteSpace(idi.Batch))
            {
                response.AppendError(Language.Translate(45514, new[] { idi.KeyId }));
                return response;
            }

            if (item.BatchType != null
                && string.IsNullOrWhiteSpace(idi.Batch)
                && ItemTransactionValidator.CheckItemMovementType(this._document, item.BatchType.MovementType))
            {
                response.AppendError(Language.Translate(46461, new[] { idi.KeyId }));
                return response;
            }

            if (item.SerialNumberType == null && !string.IsNullOrWhiteSpace(idi.SerialNumber))
            {
                response.AppendError(Language.Translate(45515, new[] { idi.KeyId }));
                return response;
            }

            if (item.SerialNumberType != null
                && string.IsNullOrWhiteSpace(idi.SerialNumber)
                && ItemTransactionValidator.CheckItemMovementType(this._document, item.SerialNumberType.MovementType))
            {
                response.AppendError(Language.Translate(46462, new[] { idi.KeyId }));
                return response;
            }

            return response;
        }

        /// <summary>
        /// Saves items that were created while building lines, that is, every detail flagged
        /// NewItem. It only does this when AllowItemAutoCreation is set; otherwise it returns
        /// success without touching anything.
        /// </summary>
        private FunctionResponse SaveNewItems()
        {
            FunctionResponse response = new FunctionResponse(true);
            // The key set is case-insensitive. A second line for an item already saved in this
            // call has its flag cleared without saving again.
            HashSet<string> addedItemIds = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            if (AllowItemAutoCreation)
            {
                ItemProvider ip = new ItemProvider(_context);

                // One timestamp is taken before the loop, so every item saved in the same call
                // gets the same creation date.
                DateTime now = DateTime.Now;
                foreach (SalesDocumentDetail detail in _document.Details.Cast<SalesDocumentDetail>().Where(detail => detail.ObjectStatus.HasFlag(ObjectStatus.NewItem)))
                {
                    try
                    {
                        if (addedItemIds.Contains(detail.Item.KeyId))
                        {
                            detail.ResetStatus(ObjectStatus.NewItem);
                            continue;
                        }

                        // A line with a blank description produces an error and keeps its NewItem
                        // flag, so its item is not saved.
                        if (string.IsNullOrEmpty(detail.Description) || detail.Description.Trim() == "")
                        {
                            response.AppendError(string.Format(Language.Translate(45818), detail.ItemKeyId, Language.Translate(45819)));
                            continue;
                        }

                        detail.Item.Description = detail.Description;
                        detail.Item.ShortName1 = detail.Description;

                        // The item's first tax is taken from the tax group matching the line's
                        // tax. When no group matches, the item keeps the tax it already had.
                        var xconfigTaxgroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == detail.TaxValue.Id);
                        if (xconfigTaxgroup != null)
                        {
                            detail.Item.Tax1 = xconfigTaxgroup.TaxCodeId;
                        }

                        detail.Item.CreationDate = now;

                        if (!String.IsNullOrEmpty(detail.Item.Barcode))
                        {
                            // A barcode already used by a cached item, compared
                            // case-insensitively, triggers ProcessBarcodeGeneration for the new
                            // item before it is saved.
                            if (GlobalVars.GlobalListItemBE.Find(x => x.Barcode != null && x.Barcode.Equals(detail.Item.Barcode, StringComparison.InvariantCultureIgnoreCase)) != null)
                            {
                                BarcodeGenerator.ProcessBarcodeGeneration(detail.Item, false);
                            }
                        }

                        ip.Save(detail.Item, true);
                        detail.ResetStatus(ObjectStatus.NewItem);

                        // After saving, the item is added to the global list and dictionary so
                        // that later lookups in this session can find it.
                        GlobalVars.GlobalListItemBE.Add(detail.Item);
                        GlobalVars.GlobalDictionaryItems.Add(detail.Item.KeyId, detail.Item);

                        Framework.DataOperationsManager.OnCreate(detail.Item);
                        addedItemIds.Add(detail.Item.KeyId);
                    }
                    catch (Exception ex)
                    {
                        response.AppendError(string.Format(Language.Translate(45818), detail.ItemKeyId, ex.Message));
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Converts from unconverted lines of documents of one type for the same customer. A zero
        /// series or number means no filter, and a non-zero number is used as both bounds, so it
        /// selects exactly that number. The call is rejected when the document has no customer (an
        /// empty or "0" entity id) or already holds an origin or conversion reference.
        /// </summary>
        public FunctionResponse AutomaticConversion<T>(int originDocumentTypeId, int originSerieId, long originNumber)
            where T : ItemTransactionDocument, new()
        {
            FunctionResponse response = new FunctionResponse(true);

            try
            {
                if (String.IsNullOrEmpty(_document?.EntityId) || _document.EntityId == "0")
                {
                    response.AppendError("must inform customer");
                }
                else
                {
                    if (_document.DocumentReferences != null && _document.DocumentReferences.Any(p => p.RelationType == DocumentRelationType.ReferenceOrigin || p.RelationType == DocumentRelationType.Conversion))
                    {
                        response.AppendError("document already has references");
                    }
                    else
                    {
                        DocumentSelectionCriteria criteria;
                        List<DocumentBodyBE> origins;

                        long? ori_number = null;
                        if (originNumber != 0)
                        {
                            ori_number = originNumber;
                        }

                        int? ori_serie = null;
                        if (originSerieId != 0)
                        {
                            ori_serie = originSerieId;
                        }

                        SalesDocumentProvider _provider = new SalesDocumentProvider(_context);
                        criteria = new DocumentSelectionCriteria
                        {
                            InitialEntity = _document.EntityId,
                            FinalEntity = _document.EntityId,
                            TypeId = originDocumentTypeId,
                            SeriesId = ori_serie,
                            InitialNumber = ori_number,
                            FinalNumber = ori_number
                        };

                        origins = _provider.GetUnconvertedDetails(criteria);

                        if (origins.Count == 0)
                        {
                            response.AppendError("no documents");
                        }
                        else
                        {
                            response.Merge(AutomaticConversion(origins));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.AppendError(ex);
            }

            return response;
        }

        /// <summary>
        /// Works like the type-based overload, but selects by document id. It also limits origins
        /// to those dated on or before _originalTaxPointDate.
        /// </summary>
        public FunctionResponse AutomaticConversion<T>(List<int> documentIds, int originSerieId, long originNumber)
        {
            FunctionResponse response = new FunctionResponse(true);

            try
            {
                if (String.IsNullOrEmpty(_document?.EntityId) || _document.EntityId == "0")
                {
                    response.AppendError("must inform customer");
                }
                else
                {
                    if (_document.DocumentReferences != null && _document.DocumentReferences.Any(p => p.RelationType == DocumentRelationType.ReferenceOrigin || p.RelationType == DocumentRelationType.Conversion))
                    {
                        response.AppendError("document already has references");
                    }
                    else
                    {
                        DocumentSelectionCriteria criteria;
                        List<DocumentBodyBE> origins;

                        long? ori_number = null;
                        if (originNumber != 0)
                        {
                            ori_number = originNumber;
                        }

                        int? ori_serie = null;
                        if (originSerieId != 0)
                        {
                            ori_serie = originSerieId;
                        }

                        SalesDocumentProvider _provider = new SalesDocumentProvider(_context);
                        criteria = new DocumentSelectionCriteria
                        {
                            InitialEntity = _document.EntityId,
                            FinalEntity = _document.EntityId,
                            DocumentIds = documentIds,
                            SeriesId = ori_serie,
                            InitialNumber = ori_number,
                            FinalNumber = ori_number,
                            FinalDate = _originalTaxPointDate
                        };

                        origins = _provider.GetUnconvertedDetails(criteria);

                        if (origins.Count == 0)
                        {
                            response.AppendError(Language.Translate(47246));
                        }
                        else
                        {
                            response.Merge(AutomaticConversion(origins));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.AppendError(ex);
            }

            return response;
        }

        /// <summary>
        /// Passing zero for series and number leaves both filters off.
        /// </summary>
        public FunctionResponse AutomaticConversion<T>(List<int> documentIds)
            where T : ItemTransactionDocument, new()
        {
            return AutomaticConversion<T>(documentIds, 0, 0);
        }

        /// <summary>
        /// Passing zero for series and number selects every unconverted document of that type for
        /// the customer.
        /// </summary>
        public FunctionResponse AutomaticConversion<T>(int originDocumentTypeId)
            where T : ItemTransactionDocument, new()
        {
            return AutomaticConversion<T>(originDocumentTypeId, 0, 0);
        }

        /// <summary>
        /// The response starts unsuccessful and turns successful once any reference is created.
        /// Each destination line takes quantity from the origins FindForReference offers, in order,
        /// until its own quantity is used up. Origin quantities are reduced in place, so later
        /// destination lines only see what is left.
        /// </summary>
        private FunctionResponse AutomaticConversion(List<DocumentBodyBE> origins)
        {
            FunctionResponse response = new FunctionResponse(false);

            foreach (SalesDocumentDetail destDet in _document.Details)
            {
                var availableOrigins = origins.FindForReference(destDet);

                decimal qty = destDet.Quantity;

                foreach (DocumentBodyBE originDet in availableOrigins)
                {
                    if (qty == 0) break;

                    DocumentReferenceBE reference = null;

                    // An origin that fits is used up completely; otherwise only the remaining
                    // quantity is taken from it. Example: destination 10 against origins of 4 and
                    // 8 gives references of 4 and 6, and leaves the origins at 0 and 2.
                    if (originDet.Quantity <= qty)
                    {
                        reference = new DocumentReferenceBE(originDet.DocumentGuid, originDet.Guid, originDet.Quantity,
                                                            destDet.DocumentGuid, destDet.Guid, DocumentRelationType.Conversion);
                        reference.OriginDocIdentifier = new DocumentIdentifier { Type = originDet.DocumentTypeId, Series = originDet.SerieId, Number = originDet.Number };
                        qty -= originDet.Quantity;
                        originDet.Quantity = 0;
                    }
                    else
                    {
                        reference = new DocumentReferenceBE(originDet.DocumentGuid, originDet.Guid, qty,
                                                            destDet.DocumentGuid, destDet.Guid, DocumentRelationType.Conversion);
                        reference.OriginDocIdentifier = new DocumentIdentifier { Type = originDet.DocumentTypeId, Series = originDet.SerieId, Number = originDet.Number };
                        originDet.Quantity -= qty;
                        qty = 0;
                    }

                    if (reference != null)
                    {
                        reference.DestinationDocIdentifier = new DocumentIdentifier { Type = _document.Type, Series = _document.Series, Number = _document.Number };

                        // Both reference lists are created when missing. Each reference is stored
                        // on the line and on the document.
                        if (destDet.DetailReferences == null)
                            destDet.DetailReferences = new List<DocumentReferenceBE>();

                        destDet.DetailReferences.Add(reference);

                        if (_document.DocumentReferences == null)
                            _document.DocumentReferences = new List<DocumentReferenceBE>();

                        _document.DocumentReferences.Add(reference);

                        // Destination components are paired with origin components by index. Each
                        // gets a conversion reference for its own full quantity. When one line
                        // draws on several origins, each pass replaces component.Reference, while
                        // every one is still appended to DocumentReferences.
                        if (destDet.HasComponents)
                        {
                            for (int ic = 0; ic < destDet.Components.Count; ic++)
                            {
                                var component = destDet.Components[ic];
                                component.Reference = new DocumentReferenceBE()
                                {
                                    OriginDocumentGuid = reference.OriginDocumentGuid,
                                    OriginBodyGuid = originDet.Components[ic].Guid,
                                    OriginDocIdentifier = reference.OriginDocIdentifier,
                                    DestinationBodyGuid = component.Guid,
                                    DestinationDocumentGuid = _document.Guid,
                                    DestinationDocIdentifier = _document.GetIdentifier(),
                                    Quantity = component.Quantity,
                                    RelationType = DocumentRelationType.Conversion
                                };
                                _document.DocumentReferences.Add(component.Reference);
                            }
                        }

                        response.Success = true;
                    }
                }
            }

            // After a successful allocation, each origin document that still has quantity left is
            // added once to ErrorList, by its identifier string. In the example above, the origin
            // holding 2 would be listed.
            if (!response.Success)
                response.AppendError(Language.Translate(44420));
            else
            {
                foreach (var originId in origins.Where(x => x.Quantity > 0).GroupBy(x => new DocumentIdentifier(x.DocumentTypeId, x.SerieId, x.Number).StringIdentifier))
                {
                    response.ErrorList.Add(originId.Key);
                }
            }

            return response;
        }

        /// <summary>
        /// Adds the complement lines of a detail. Sales documents load Ration and EcoTax
        /// complements; all other documents load EcoTax complements only.
        /// </summary>
        private void HandleAssociatedItems(SalesDocumentDetailManager detailManager, SalesDocumentDetail detail, List<SalesDocumentDetail> newDetails, bool checkIfExists, Dictionary<string, SalesDocumentDetail> currentItems, bool userAssistedMode)
        {
            ItemComplementProvider icp = new ItemComplementProvider(this._context);
            List<ItemComplementBE> itemComplements;
            if (this._document.TypeEntity.DocumentType == (int)EDocumentType.Sales)
                itemComplements = icp.GetAll(detail.ItemKeyId, ComplementType.Ration, ComplementType.EcoTax);
            else
                itemComplements = icp.GetAll(detail.ItemKeyId, ComplementType.EcoTax);

            var ecoDetail = detail;

            if (itemComplements != null && itemComplements.Count > 0)
            {
                for (int i = 0; i < itemComplements.Count; i++)
                {
                    ItemComplementBE ic = itemComplements[i];

                    // Eco-tax lines are built for sales, or for purchases when the
                    // EcoTaxesInPurchases flag is set. In every other case an EcoTax complement
                    // falls through to the plain-item branch below.
                    if (ic.ComplementType == ComplementType.EcoTax && (this.IsSale || (this.IsPurchase && FlagSettingsManager.HasFlag(AdvancedFlags.EcoTaxesInPurchases))))
                    {
                        // The eco tax must be known. It is then applied if this is a sale to an
                        // entity that applies eco taxes on sale, or if eco-tax sales are allowed
                        // globally.
                        if (GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(ic.ComplementKeyId) && ((this.IsSale && this._document.Entity != null && this._document.Entity.ApplyEcoTaxOnSale) || GlobalVars.GlobalXConfigBE.OtherConfigurations.AllowSalesWithEcoTax))
                        {
                            var ecoTax = GlobalVars.GlobalDictionaryItemEcoTax[ic.ComplementKeyId].Clone();
                            var ecoTaxFormula = new ExpressionEvaluator(ecoTax.Formula);

                            // No line is created when the formula is empty or fails to parse.
                            // Otherwise it is evaluated with the parent's capacity and total net
                            // amount, the complement quantity as ItemTax, and the eco tax's own
                            // rate.
                            if (!string.IsNullOrEmpty(ecoTax.Formula) && !ecoTaxFormula.HasErrors)
                            {
                                ecoTaxFormula.TrySetParamValue("Capacity", ecoDetail.Item.Capacity);
                                ecoTaxFormula.TrySetParamValue("TotalNetAmount", ecoDetail.TotalNetAmount);
                                ecoTaxFormula.TrySetParamValue("ItemTax", ic.Quantity);
                                ecoTaxFormula.TrySetParamValue("Tax", ecoTax.Tax);
                                var totalEcoTaxLine = ecoTaxFormula.GetValue();

                                detailManager.Init(false);
                                ItemDetailAdditionFlags itemDetailAdditionFlags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;

                                detailManager.SetItem(GlobalVars.GlobalDictionaryItems[ecoTax.KeyId], new List<ItemAttributeElement>(), itemDetailAdditionFlags);
                                // The child line uses the parent's quantity, or its volume count
                                // when the complement is calculated by volumes. Its net price is
                                // the formula result, or 0 when the result is null.
                                var count = ecoDetail.Quantity;
                                if (ic.CalculationType == EcoTaxCalculationType.CalculateByVolumes)
                                    count = ecoDetail.VolumeCount;

                                detailManager.SetQuantity(count, false, true);
                                detailManager.SetNetPrice(totalEcoTaxLine.GetValueOrDefault());
                                var detailCreated = detailManager.CurrentDetail;
                                // The child is linked to its parent by ParentGuid and
                                // ChildDetails, then added straight to newDetails. This bypasses
                                // InsertItem's repeat handling and currentItems.
                                detailCreated.ParentGuid = ecoDetail.Guid;
                                detailCreated.EcoTaxCalculationType = ic.CalculationType;
                                detailCreated.State = DetailStateType.Edit;

                                ecoDetail.ChildDetails.Add(detailCreated);
                                newDetails.Add(detailManager.CurrentDetail);
                            }
                        }
                    }
                    else
                    {
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(ic.ComplementKeyId))
                        {
                            // A zero complement quantity is treated as 1 and written back onto the
                            // complement. The line quantity is the parent quantity times this
                            // value. Example: parent 3 and complement 2 give 6. Shipment cost
                            // items are always fixed at 1.
                            if (ic.Quantity == 0)
                            {
                                ic.Quantity = 1;
                            }

                            decimal itemQuantity = detail.Quantity * ic.Quantity;
                            var itemToInsert = GlobalVars.GlobalDictionaryItems[ic.ComplementKeyId];

                            if ((ItemType)itemToInsert.ItemType == ItemType.ShipmentCosts)
                                itemQuantity = 1;

                            List<ItemAttributeElement> itemAttributeList = null;

                            if (itemToInsert.AttributeInfo.HasAttributes)
                            {
                                SelectItemAttributeEventArgs aargs = new SelectItemAttributeEventArgs(itemToInsert.AttributeInfo.Attributes, false, false)
                                {
                                    ItemAttributesCode = String.Empty,
                                    ItemKeyid = itemToInsert.KeyId,
                                    ItemDescription = itemToInsert.Description
                                };

                                GlobalVars.RequestItemAttributes(this, aargs);

                                // When attribute selection is not handled, the method returns
                                // immediately, so any remaining complements are skipped as well.
                                if (!aargs.Handle)
                                    return;
                                else
                                    itemAttributeList = aargs.ItemAttributesResult;
                            }

                            ItemDetailImport idi = new ItemDetailImport
                            {
                                KeyId = itemToInsert.KeyId,
                                Warehouse = detail.OriginWarehouse,
                                Attributes = itemAttributeList,
                                Quantity = itemQuantity,
                            };

                            ItemInsertionSettings iis = new ItemInsertionSettings { CheckIfExists = checkIfExists, UserAssistedMode = userAssistedMode };

                            // The complement goes through the same InsertItem path as an import,
                            // taking its warehouse from the parent's origin warehouse. Its
                            // response is not checked here.
                            this.InsertItem(detailManager, idi, itemToInsert, newDetails, currentItems, iis);
                        }
                    }
                }
            }
        }
    }
}
