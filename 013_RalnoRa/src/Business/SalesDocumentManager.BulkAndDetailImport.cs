/*
 * Fills a sales document's lines from outside sources: a bulk-generation request, a list of
 * imported item rows, or the details of an existing stock document. GenerateBulkDocument prepares
 * the header (series, dates, entity, addresses, salesman, payment) and then passes its rows to
 * ImportDetails. ImportDetails resolves each row to an item, which it may auto-create or expand by
 * attributes, and inserts it through a detail manager. ImportInventoryCountItems copies stock
 * document details instead, settles repeated items with a stored or user-chosen option and records
 * Conversion references back to the source lines. Both paths build a working list, assign it to
 * _document.Details and then recalculate the document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Builds a whole document from one settings object without user interaction. The entity
        /// must already be in the global entity dictionary; otherwise an error response is returned
        /// before the document is touched.
        /// </summary>
        public FunctionResponse GenerateBulkDocument(BulkDocumentGenerationSettings settings)
        {
            if (!GlobalVars.GlobalDictionaryEntities.ContainsKey(settings.EntityKeyId))
            {
                FunctionResponse response = new FunctionResponse(false);
                response.AppendError(Language.Translate("XD1810002003"));
                return response;
            }
            Entity entity = GlobalVars.GlobalDictionaryEntities[settings.EntityKeyId];

            // A series id of 0 means none was given, so the series selector picks one for the
            // document type.
            int serieId = settings.SerieId;
            if (serieId == 0)
            {
                serieId = DocumentSeriesSelector.Select(settings.DocumentTypeId, null, null);
            }
            // Init must run before every setter below, because they all write to the _document it
            // prepares.
            Init(settings.DocumentTypeId, serieId);
            SetCreationAndShipmentDates(settings.CreationDate, settings.ShipmentDate);
            SetEntity(entity, false);
            SetAddressBulkDocument(settings, entity);

            // The tax point date is applied only when it was actually supplied, that is, when it
            // is neither DateTime.MinValue nor the default tax point date.
            if (settings.TaxPointDate != DateTime.MinValue && settings.TaxPointDate != DefaultTaxPointDate)
            {
                SetTaxPointDate(settings.TaxPointDate);
            }
            // Ignoring the entity discount clears both the per-line customer discount and the
            // header discount percentage. This runs after SetEntity.
            if (settings.IgnoreEntityDiscount)
            {
                _customerLineDiscount = 0;
                UpdateHeaderDiscountPercentage(0);
            }
            if (settings.WarehouseId != 0)
            {
                DefaultWarehouseId = settings.WarehouseId;
            }
            if (settings.SalesmanId != 0)
            {
                SetSalesmanId(settings.SalesmanId);
            }
            // If the settings gave no salesman and the document still has none, the current
            // employee number is used, so the document always ends with a salesman id set.
            if (_document.SalesManId == 0)
            {
                SetSalesmanId(GlobalVars.GlobalEmployeeNumber);
            }
            // A payment mode or payment type id that is not found in the global lists is silently
            // ignored, and the document keeps whatever it already had.
            if (settings.PaymentModeId != 0)
            {
                PaymentModeBE paymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault(x => x.Id == settings.PaymentModeId);
                if (paymentMode != null)
                {
                    SetPaymentMode(paymentMode);
                }
            }
            if (settings.PaymentTypeId != 0)
            {
                PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == settings.PaymentTypeId);
                if (paymentType != null)
                {
                    SetPaymentType(paymentType);
                }
            }

            if (!string.IsNullOrEmpty(settings.ExtraReference))
            {
                _document.ExtraDocReference = settings.ExtraReference;
            }

            // Lines are imported with userAssistedMode false, so no waiting dialog or attribute
            // prompt is shown. Discontinued items are then governed by Always or Never rather than
            // Request.
            return ImportDetails(settings.ItemDetails, false);
        }

        /// <summary>
        /// Looks up the invoice address and the unload address by id in the customer's own address
        /// list. An id of 0, or an id the customer does not have, leaves that address unchanged.
        /// </summary>
        private void SetAddressBulkDocument(BulkDocumentGenerationSettings settings, Entity customer)
        {
            if (settings.AddressId != 0)
            {
                EntityAddress address = customer.AddressList.FirstOrDefault(x => x.Id == settings.AddressId);
                if (address != null)
                {
                    SetAddress(address.ToAddress());
                }
            }
            if (settings.UnloadAddressId != 0)
            {
                EntityAddress unloadAddress = customer.AddressList.FirstOrDefault(x => x.Id == settings.UnloadAddressId);
                if (unloadAddress != null)
                {
                    SetUnloadPlace(unloadAddress.ToAddress());
                }
            }
        }

        /// <summary>
        /// The requested creation date replaces a later document date freely. An earlier or equal
        /// date is accepted only if no counter exists for the type and series, or if the counter
        /// was last incremented on or before that date, so the document is not dated before the
        /// series' last increment.
        /// </summary>
        private void SetCreationAndShipmentDates(DateTime creationDate, DateTime shipmentDate)
        {
            if (_document.CreateDate < creationDate)
            {
                _document.CreateDate = creationDate;
            } else
            {
                var counterProvider = new DocumentCounterProvider(_context);
                XConfigDocumentsCountersBE counter = counterProvider.Get(_document.Type, _document.Series);
                if (counter != null && counter.LastIncrementDate <= creationDate)
                {
                    _document.CreateDate = creationDate;
                }
                else if (counter == null)
                {
                    _document.CreateDate = creationDate;
                }
            }
            // Loading uses the shipment date as given. Unloading is set to 23:59 on the following
            // day; for example, a shipment at 14:00 on day D gives an unload time of 23:59:00 on
            // day D+1.
            _document.LoadPlaceDate = shipmentDate;
            DateTime docUnloadDate = shipmentDate.AddDays(1);
            _document.UnloadPlaceDate = new DateTime(docUnloadDate.Year, docUnloadDate.Month, docUnloadDate.Day, 23, 59, 00);
        }

        /// <summary>
        /// Copies the details of the stock document identified by type, series and number into this
        /// document, linking each copied line back to its source line.
        /// </summary>
        public void ImportInventoryCountItems(int docType, int seriesId, int number)
        {
            var provider = new RalnoRa.Data.SalesDocumentProvider(_context);
            List<SalesDocumentDetail> incomingDetails = new List<SalesDocumentDetail>();
            var response = false;
            incomingDetails = new List<SalesDocumentDetail>(provider.Get<StockDocument>(docType, seriesId, number).Details);
            // The warehouse check runs only when the OriginWarehouse column is hidden. At the
            // first source line whose origin warehouse differs from the document's, the user is
            // asked. Yes marks all lines for re-homing. No aborts the whole import before the
            // document is changed.
            if (!IsColumnVisible("OriginWarehouse"))
            {
                if (incomingDetails != null && incomingDetails.Count > 0)
                {
                    foreach (var item in incomingDetails)
                    {
                        if (item.OriginWarehouse != _document.OriginWarehouse?.Id)
                        {
                            if (MessageDispatcher.Show(Language.Translate("XD1775501528"), Language.Translate("XD1256705345"), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                            {
                                response = true;
                                break;
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // Only after the user has agreed does every incoming line take the document's origin
            // warehouse, and its destination warehouse or 0 when the document has none. If all
            // warehouses already matched, the lines keep their own values.
            if (response)
            {
                foreach (var item in incomingDetails)
                {
                    if (_document.OriginWarehouse != null)
                        item.OriginWarehouse = _document.OriginWarehouse.Id;
                    if (_document.DestinationWarehouse != null)
                        item.DestinationWarehouse = _document.DestinationWarehouse.Id;
                    else
                        item.DestinationWarehouse = 0;
                }
            }
            // A trailing detail still in the New state is removed before the existing details are
            // replaced.
            if (_document.Details.Count >= 1 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
            {
                _document.Details.RemoveAt(_document.Details.Count - 1);
            }
            // finalList becomes the document's entire detail list at the end. currentItems is
            // built from it while it is still empty, and the two are kept in step so that repeats
            // within the imported lines can be found by unique key.
            List<SalesDocumentDetail> finalList = new List<SalesDocumentDetail>();
            Dictionary<string, SalesDocumentDetail> currentItems = BuildDetailsDictionary(finalList);
            for (int i = 0; i < incomingDetails.Count; i++)
            {
                try
                {
                    SalesDocumentDetail newDetail = incomingDetails[i];
                    // A stored option other than None is reused for every repeat. With None, each
                    // repeat raises OnNotifyRepeatedItemStock and that answer applies to this line
                    // only.
                    OptionRepeatItemStock repeatedItemOption = _repeatedStockOption;
                    if (currentItems.ContainsKey(newDetail.GetUniqueKey(false, true, false)))
                    {
                        NotifyRepeatedItemStockEventArgs e = new NotifyRepeatedItemStockEventArgs();
                        e.CurrentDetail = currentItems[newDetail.GetUniqueKey(false, true, false)];
                        e.NewDetail = incomingDetails[i];
                        if (_repeatedStockOption == OptionRepeatItemStock.None)
                        {
                            OnNotifyRepeatedItemStock(e);
                            repeatedItemOption = e.SelectedOption;
                        }
                        // Replace: the old line and any references aimed at its Guid are dropped,
                        // and the incoming line is added in its place under a new Guid.
                        if (repeatedItemOption == OptionRepeatItemStock.ReplaceOldItem)
                        {
                            finalList.Remove(e.CurrentDetail);
                            if (newDetail.DetailReferences != null && newDetail.DetailReferences.Count > 0)
                            {
                                newDetail.DetailReferences.RemoveAll(x => x.DestinationBodyGuid == e.CurrentDetail.Guid);
                            }
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == e.CurrentDetail.Guid);
                            newDetail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                            // The origin side of the reference is filled from the incoming line's
                            // DocumentGuid and Guid before they are overwritten below. Doing it
                            // afterwards would point the reference at this document instead of the
                            // source line.
                            var reference = new DocumentReferenceBE();
                            reference.RelationType = DocumentRelationType.Conversion;
                            reference.OriginDocumentGuid = newDetail.DocumentGuid;
                            reference.OriginBodyGuid = newDetail.Guid;
                            reference.DestinationDocumentGuid = _document.Guid;
                            reference.Quantity = newDetail.Quantity;
                            reference.OriginDocIdentifier = new DocumentIdentifier(docType, seriesId, number);
                            newDetail.Guid = Guid.NewGuid();

                            reference.DestinationBodyGuid = newDetail.Guid;
                            if (!newDetail.DetailReferences.Contains(reference))
                            {
                                newDetail.DetailReferences.Add(reference);
                            }
                            if (!_document.DocumentReferences.Contains(reference))
                            {
                                _document.DocumentReferences.Add(reference);
                            }
                            newDetail.DocumentGuid = _document.Guid;
                            newDetail.ItemKeyId = newDetail.Item.KeyId;
                            // Init and UpdateDetailStock run on the re-keyed line, so stock is
                            // recomputed for its new document and Guid.
                            _detailManager.Init(newDetail, false, false);
                            _detailManager.UpdateDetailStock(newDetail);
                            finalList.Add(newDetail);
                            currentItems[newDetail.GetUniqueKey(false, true, false)] = newDetail;
                        }
                        else if (repeatedItemOption == OptionRepeatItemStock.AddQuantityToNewItem)
                        {
                            finalList.Remove(e.CurrentDetail);
                            if (newDetail.DetailReferences != null && newDetail.DetailReferences.Count > 0)
                            {
                                newDetail.DetailReferences.RemoveAll(x => x.DestinationBodyGuid == e.CurrentDetail.Guid);
                            }
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == e.CurrentDetail.Guid);
                            MergeBatches(e.CurrentDetail.Batches, newDetail.Batches);
                            newDetail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                            var reference = new DocumentReferenceBE();
                            reference.RelationType = DocumentRelationType.Conversion;
                            reference.OriginDocumentGuid = newDetail.DocumentGuid;
                            reference.OriginBodyGuid = newDetail.Guid;
                            reference.DestinationDocumentGuid = _document.Guid;
                            // The reference records only the incoming quantity. For example, with
                            // an old quantity of 3 and a new quantity of 2, the reference holds 2
                            // and the resulting line holds 5.
                            reference.Quantity = newDetail.Quantity;
                            reference.OriginDocIdentifier = new DocumentIdentifier(docType, seriesId, number);
                            newDetail.Guid = Guid.NewGuid();
                            reference.DestinationBodyGuid = newDetail.Guid;
                            if (!newDetail.DetailReferences.Contains(reference))
                            {
                                newDetail.DetailReferences.Add(reference);
                            }
                            if (!_document.DocumentReferences.Contains(reference))
                            {
                                _document.DocumentReferences.Add(reference);
                            }
                            // Each of the old line's references is redirected to the new Guid and
                            // added to both the line's and the document's reference lists.
                            foreach (DocumentReferenceBE r in e.CurrentDetail.DetailReferences)
                            {
                                r.DestinationBodyGuid = newDetail.Guid;
                                newDetail.DetailReferences.Add(r);
                                _document.DocumentReferences.Add(r);
                            }
                            newDetail.DocumentGuid = _document.Guid;
                            newDetail.ItemKeyId = newDetail.Item.KeyId;
                            newDetail.Quantity = newDetail.Quantity + e.CurrentDetail.Quantity;
                            _detailManager.Init(newDetail, false, false);
                            _detailManager.UpdateDetailStock(newDetail);
                            finalList.Add(newDetail);
                            currentItems[newDetail.GetUniqueKey(false, true, false)] = newDetail;
                        }
                        else if (repeatedItemOption == OptionRepeatItemStock.AddQuantityToOldItem)
                        {
                            e.CurrentDetail.Quantity = e.CurrentDetail.Quantity + newDetail.Quantity;
                            MergeBatches(newDetail.Batches, e.CurrentDetail.Batches);
                            var reference = new DocumentReferenceBE();
                            reference.RelationType = DocumentRelationType.Conversion;
                            reference.OriginDocumentGuid = newDetail.DocumentGuid;
                            reference.OriginBodyGuid = newDetail.Guid;
                            reference.DestinationDocumentGuid = _document.Guid;
                            reference.Quantity = newDetail.Quantity;
                            reference.DestinationBodyGuid = e.CurrentDetail.Guid;
                            reference.OriginDocIdentifier = new DocumentIdentifier(docType, seriesId, number);
                            if (!e.CurrentDetail.DetailReferences.Contains(reference))
                            {
                                e.CurrentDetail.DetailReferences.Add(reference);
                            }
                            if (!_document.DocumentReferences.Contains(reference))
                            {
                                _document.DocumentReferences.Add(reference);
                            }
                            _detailManager.Init(e.CurrentDetail, false, false);
                            _detailManager.UpdateDetailStock(e.CurrentDetail);
                        }
                    }
                    else
                    {
                        // An item that has not been seen yet is always added: it gets a Conversion
                        // reference to its source line and a fresh Guid, and is registered in both
                        // currentItems and finalList. If a repeated item's option matches none of
                        // the three branches above, the incoming line is not added.
                        newDetail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                        var reference = new DocumentReferenceBE();
                        reference.RelationType = DocumentRelationType.Conversion;
                        reference.OriginDocumentGuid = newDetail.DocumentGuid;
                        reference.OriginBodyGuid = newDetail.Guid;
                        reference.DestinationDocumentGuid = _document.Guid;
                        reference.Quantity = newDetail.Quantity;
                        reference.OriginDocIdentifier = new DocumentIdentifier(docType, seriesId, number);
                        newDetail.Guid = Guid.NewGuid();
                        reference.DestinationBodyGuid = newDetail.Guid;
                        newDetail.DetailReferences.Add(reference);
                        _document.DocumentReferences.Add(reference);
                        newDetail.DocumentGuid = _document.Guid;
                        newDetail.ItemKeyId = newDetail.Item.KeyId;
                        _detailManager.Init(newDetail, false, false);
                        _detailManager.UpdateDetailStock(newDetail);
                        currentItems.Add(newDetail.GetUniqueKey(false, true, false), newDetail);
                        finalList.Add(newDetail);
                    }
                }
                catch (Exception)
                {
                    // A failing line does not stop the import. The user is shown a message with
                    // the 1-based position of that line, and the loop continues.
                    MessageDispatcher.Show(Language.Translate("XD1322310099") + (i + 1).ToString());
                }
            }
            // finalList replaces the detail collection. Non-stock documents then refresh their
            // lines for the customer; stock documents are only recalculated.
            _document.Details = new ObservableCollection<SalesDocumentDetail>(finalList);
            if (this.DocType != EDocumentType.Stock)
            {
                UpdateDetailsForCustomer(true, false);
            }
            else
            {
                Calculate();
            }
        }

        /// <summary>
        /// Adds each batch of original into destination. Batches match when item key, batch key and
        /// attribute code are equal under BatchStockKeyComparer; a match adds its quantity, and a
        /// batch with no match is appended as the same object. For example, original {A:2} into
        /// destination {A:3, B:1} gives {A:5, B:1}. A null or empty original changes nothing.
        /// </summary>
        private void MergeBatches(List<ItemBatch> original, List<ItemBatch> destination)
        {
            if (original != null && original.Count > 0)
            {
                var cmp = new BatchStockKeyComparer();
                bool found = false;
                var key1 = new BatchStockKey();
                var key2 = new BatchStockKey();
                foreach (ItemBatch batch in original)
                {
                    found = false;
                    key1 = new BatchStockKey();
                    key1.ItemKeyId = batch.ItemKeyId;
                    key1.KeyId = batch.KeyId;
                    key1.AttributeKey = batch.AttributeCode;
                    foreach (ItemBatch destinationbatch in destination)
                    {
                        key2 = new BatchStockKey();
                        key2.ItemKeyId = destinationbatch.ItemKeyId;
                        key2.KeyId = destinationbatch.KeyId;
                        key2.AttributeKey = destinationbatch.AttributeCode;
                        if (cmp.Equals(key1, key2))
                        {
                            destinationbatch.Quantity += batch.Quantity;
                            found = true;
                            // Only the first matching destination batch receives the quantity.
                            break;
                        }
                    }
                    if (!found)
                    {
                        destination.Add(batch);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one detail per import row, or one per chosen attribute combination, and gathers
        /// every per-row failure into the returned response rather than stopping. A null or empty
        /// list returns an error before the document or any dialog is touched.
        /// </summary>
        public FunctionResponse ImportDetails(List<ItemDetailImport> list, bool userAssistedMode, ImportDetailsExtraArgs importDetailsExtraArgs = null, bool alwaysApplyIncomingDiscount = false)
        {
            var response = new FunctionResponse() { Success = true };
            var detailManager = GetNewDetailManager(false);

            bool responseNoValidList;
            if (list == null || list.Count == 0) { responseNoValidList = true; } 
            else { responseNoValidList = false; }

            if (responseNoValidList)
            {
                response.AppendError(Language.Translate("XD1810002004"));
                return response;
            }

            // Works on a copy of the current details from which any trailing New line has been
            // dropped.
            _document.Details = GetNewListForCommitedDetails(_document.Details);

            // The waiting dialog exists only in user-assisted mode. It is cancelled on the success
            // path and again before an exception is rethrown, so it never stays open.
            var waitingDialogCancellationTokenSource = ShowWaitingDialog(userAssistedMode);

            try
            {
                //check if exists only applies to TypeEntity.StockFlow = (int)StockFlow.NoStock || TypeEntity.StockFlow = (int)StockFlow.OnlyBalanceStock
                var checkIfExists = _document.TypeEntity.StockFlow == (int)StockFlow.count || _document.TypeEntity.StockFlow == (int)StockFlow.inventory;
                // The duplicate check is enabled only for count and inventory stock flows, and it
                // decides whether BuildDetailsDictionary indexes the existing lines.
                Dictionary<string, SalesDocumentDetail> currentItems = BuildDetailsDictionary(checkIfExists, _document.Details, out List<SalesDocumentDetail> newDetails);

                ItemInsertionSettings itemInsertionSettings = new ItemInsertionSettings()
                {
                    CheckIfExists = checkIfExists,
                    UserAssistedMode = userAssistedMode,
                    AlwaysApplyIncomingDiscount = alwaysApplyIncomingDiscount,
                    ApplyIncomingTaxRate = importDetailsExtraArgs?.ApplyIncomingTaxRate ?? false,
                    UseIncomingDescription = importDetailsExtraArgs?.UseIncomingDescription ?? true
                };

                // The discontinued-item policy is reset on every import. An answer "for all"
                // therefore lasts only until the next call.
                _allowDiscontinuedItemSetting = GetDefaultDiscontinuedItemInsertionValue(userAssistedMode);

                foreach (var idi in list)
                {
                    try
                    {
                        ItemBE item = GetImportedItemBE(detailManager, newDetails, idi, out bool newItem, userAssistedMode, out List<SalesDocumentDetail> attributesItemsToInsert, importDetailsExtraArgs);
                        // A null item means the row's key and barcode could not be resolved,
                        // auto-creation was off, or the attribute request was cancelled. All three
                        // cases are reported as the same error with the key in upper case.
                        if (item == null)
                        {
                            response.AppendError(string.Format(Language.Translate("XD1418115448"), idi.KeyId.ToUpper()));
                            continue;
                        }

                        //if selected an option to insert by attributes with multiple values
                        if (attributesItemsToInsert != null && attributesItemsToInsert.Count > 0)
                        {
                            // Each chosen combination is inserted from a clone of the row, so the
                            // original row keeps its own attribute code, quantity and price.
                            foreach (var detail in attributesItemsToInsert)
                            {
                                var aux = idi.Clone();
                                aux.AttributeCode = ItemAttributeElement.GetKey(detail.ItemAttributes);
                                aux.Quantity = detail.Quantity;
                                aux.UnitPrice = detail.UnitPrice;

                                response.Merge(InsertItem(detailManager, aux, item, newDetails, currentItems, itemInsertionSettings, newItem));
                            }
                        }
                        else
                        {
                            response.Merge(InsertItem(detailManager, idi, item, newDetails, currentItems, itemInsertionSettings, newItem));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from a single row are recorded with the row's key and do not
                        // stop the rest of the import.
                        response.AppendError(idi.KeyId + " - " + ex.Message);
                    }
                }

                // Contracts are applied only after all rows are in, and Calculate runs after them
                // so that totals reflect the contract prices. The Details property change is
                // raised last.
                _document.Details = new ObservableCollection<SalesDocumentDetail>(newDetails);
                ApplyEntityContracts();
                Calculate();
                waitingDialogCancellationTokenSource?.Cancel();
                RaiseProperty("Details");
                return response;
            }
            catch
            {
                waitingDialogCancellationTokenSource?.Cancel();
                throw;
            }
        }

        /// <summary>
        /// Removes a trailing New-state detail from the passed collection itself, then returns a
        /// new collection holding the remaining items.
        /// </summary>
        private ObservableCollection<SalesDocumentDetail> GetNewListForCommitedDetails(ObservableCollection<SalesDocumentDetail> details)
        {
            if (details != null && details.Count >= 1 && details[details.Count - 1].State == DetailStateType.New)
            {
                details.RemoveAt(details.Count - 1);
            }

            return new ObservableCollection<SalesDocumentDetail>(details);
        }

        private static CancellationTokenSource ShowWaitingDialog(bool userAssistedMode)
        {
            CancellationTokenSource cancellationTokenSource = null;
            if (userAssistedMode)
            {
                cancellationTokenSource = RalnoRa.Framework.MessageDispatcher.ShowWaitingDialog(Language.Translate("XD1549251081"), false);
            }

            return cancellationTokenSource;
        }

        /// <summary>
        /// Resolves an import row to an item, first by its key and then by its barcode. If neither
        /// resolves and AllowItemAutoCreation is set, a new item is built from the row, and newItem
        /// reports which case applied.
        /// </summary>
        private ItemBE GetImportedItemBE(SalesDocumentDetailManager detailManager, List<SalesDocumentDetail> newDetails, ItemDetailImport idi, out bool newItem, bool userAssistedMode, out List<SalesDocumentDetail> attributDetails, ImportDetailsExtraArgs importDetailsExtraArgs = null)
        {
            string attributeCode = null;
            attributDetails = null;

            ItemBE item = detailManager.HandleItemKeyId(idi.KeyId, ref attributeCode, true, importDetailsExtraArgs);
            if (item == null && !string.IsNullOrWhiteSpace(idi.Barcode))
                item = detailManager.HandleItemKeyId(idi.Barcode, ref attributeCode, true, importDetailsExtraArgs);

            newItem = false;
            if (item == null && AllowItemAutoCreation)
            {
                item = GetNewImportedItemBE(newDetails, idi);
                newItem = true;
            }

            // The attribute prompt applies only in user-assisted mode, to an existing item that
            // has attributes when the row brings none.
            if (userAssistedMode && !newItem && item != null && item.AttributeInfo.HasAttributes
                && (idi.Attributes == null || idi.Attributes.Count == 0))
            {
                // With the bypass set, attributDetails is an empty list. The caller treats that
                // like no selection and inserts the row as it stands.
                if (importDetailsExtraArgs?.BypassOnRequestItemAttributes == true) 
                {
                    attributDetails = new List<SalesDocumentDetail>();
                } else
                {
                    ItemAttributesRequestEventArgs e = new ItemAttributesRequestEventArgs();
                    // Cancel starts as true, so unless a handler explicitly clears it, the item is
                    // treated as cancelled and null is returned.
                    e.Cancel = true;
                    e.Item = item;
                    e.TaxIncluded = _document.HasTaxIncludedPrices;
                    e.PriceLine = _detailManager.GetPriceLine(item, _itemSupplierData, idi.Attributes);
                    e.DetailManager = GetNewDetailManager(false);
                    e.Manager = this;
                    e.ItemSupplierData = _itemSupplierData;
                    _detailManager.OnRequestItemAttributes(e);
                    if (e.Cancel)
                        return null; //Operation was canceled by user. Abort current item insert/update
                    attributDetails = e.Details;
                }
            }
            // An attribute code found while resolving the key is copied onto the row only when the
            // row has no attribute list of its own.
            if (idi.Attributes == null && !string.IsNullOrWhiteSpace(attributeCode))
            {
                idi.AttributeCode = attributeCode;
            }
            return item;
        }

        /// <summary>
        /// Gets the default value to determine if a discontinued item/service can be added, 
        /// considering not only the item, but the current user as well.
        /// If the Advanced flag for preventing discontinued items usage is not active, returns Request in user assisted mode and Always otherwise.
        /// If the flag is active and the current user is admin in user assisted mode, returns Request, 
        /// so it will ask for authorization every time a discontinued item is found.
        /// Otherwise, returns Never.
        /// </summary>
        private static ItemInsertionSettings.AllowDiscontinuedSetting GetDefaultDiscontinuedItemInsertionValue(bool userAssistedMode)
        {
            if (!FlagSettingsManager.HasFlag(AdvancedFlags.PreventDiscontinuedItemsUsage))
            {
                if (userAssistedMode) 
                    return ItemInsertionSettings.AllowDiscontinuedSetting.Request;

                return ItemInsertionSettings.AllowDiscontinuedSetting.Always;
            } else
            {
                if (userAssistedMode && SystemSettings.CurrentUser.IsAdmin)
                    return ItemInsertionSettings.AllowDiscontinuedSetting.Request;

                return ItemInsertionSettings.AllowDiscontinuedSetting.Never;
            }
        }

        /// <summary>
        /// Determines if a discontinued item can be added using the following criteria:
        /// <para/> - When insertion is set to Never, or the item is not discontinued, it returns false.
        /// <para/> - When insertion is set to Always, it returns true.
        /// <para/> - When insertion is set to Request, it asks for authorization and returns true or false depending on the answer.
        /// <para/> - If the answer applies to all items, the setting becomes Always or Never for the rest of the document.
        /// </summary>
        private bool CanInsertDiscontinuedItem(ItemBE item)
        {
            if (_allowDiscontinuedItemSetting == ItemInsertionSettings.AllowDiscontinuedSetting.Never)
                return false;

            if (!item.Discontinued)
                return false;

            if (_allowDiscontinuedItemSetting == ItemInsertionSettings.AllowDiscontinuedSetting.Always)
                return true;

            // Only an answer marked "for all" changes the stored policy; any other answer affects
            // this one item only.
            bool IsValidated = RequestDiscontinuedAuthorization(item.KeyId, out bool sameForAll);
            if (sameForAll)
            {
                if (IsValidated)
                    _allowDiscontinuedItemSetting = ItemInsertionSettings.AllowDiscontinuedSetting.Always;
                else
                    _allowDiscontinuedItemSetting = ItemInsertionSettings.AllowDiscontinuedSetting.Never;
            }

            return IsValidated;
        }

        /// <summary>
        /// Offers four options. Indexes 0 and 1 authorize the item, and indexes 1 and 3 apply the
        /// answer to every remaining item. For example, choosing index 3 refuses the item, and
        /// CanInsertDiscontinuedItem then switches the policy to Never.
        /// </summary>
        private bool RequestDiscontinuedAuthorization(string itemKeyId, out bool sameForAll)
        {
            var options = new List<MessageOption>()
            {
                new MessageOption(Language.Translate("XD1234878627")),
                new MessageOption(Language.Translate("XD1749327696")),
                new MessageOption(Language.Translate("XD1742920139")),
                new MessageOption(Language.Translate("XD1362248929"))
            };

            var userOption = MessageDispatcher.ShowOptionsMessage(false, "", Language.Translate("XD1104935743"), Language.Translate("XD1279257894", new string[] { itemKeyId }), options, null);

            var selectedOption = options.IndexOf(userOption);

            sameForAll = selectedOption == 1 || selectedOption == 3; // ForAll options

            return selectedOption <= 1;
        }

        /// <summary>
        /// Builds the item for an unknown key. It reuses the item of an earlier new line with the
        /// same key, compared case-insensitively, so repeats in one import share a single ItemBE.
        /// Otherwise it clones the row's model item, or falls back to a default item.
        /// </summary>
        private ItemBE GetNewImportedItemBE(List<SalesDocumentDetail> newDetails, ItemDetailImport idi)
        {
            var existingItem = newDetails.Find(x => string.Equals(x.ItemKeyId, idi.KeyId, StringComparison.InvariantCultureIgnoreCase))?.Item;
            ItemBE item = existingItem ?? idi.ModelItemBE?.Item?.Clone() ?? NewDefaultItem();

            item.KeyId = idi.KeyId;
            // Description and barcode are overwritten only when the row supplies them.
            item.Description = idi.Description ?? item.Description;
            item.Barcode = idi.Barcode ?? item.Barcode;

            // Attributes are copied only when the ItemAttributes module is active and the row
            // carries attributes; otherwise the item is returned without them.
            if (!SolroMex.IsModuleActive(LicenseModules.ItemAttributes) || !idi.HasAttributes())
                return item;

            foreach (var attributeElement in idi.Attributes)
            {
                // Attribute ids or value ids that are not in the global attribute dictionary are
                // skipped rather than treated as errors.
                if (!GlobalVars.GlobalDicItemAttribute.TryGetValue(attributeElement.ItemAttributeId, out ItemAttribute itemAttribute))
                    continue;

                ItemAttributeValue attributeValue = itemAttribute.Values.FirstOrDefault(x => x.Id == attributeElement.ItemAttributeValueId);
                if (attributeValue == null)
                    continue;

                ItemAttribute attribute = item.AttributeInfo.Attributes.Find(x => x.Id == attributeElement.ItemAttributeId);
                if (attribute == null)
                {
                    // A newly added attribute is cloned with its values cleared, so it holds only
                    // the values used by the rows, and it takes the item's stock control.
                    attribute = itemAttribute.Clone();
                    attribute.Values.Clear();
                    attribute.StockControl = item.StockControl;
                    item.AttributeInfo.Attributes.Add(attribute);
                }

                ItemAttributeValue value = attribute.Values.FirstOrDefault(x => x.Id == attributeValue.Id);
                if (value == null)
                {
                    value = attributeValue.Clone();
                    // Orders are 1-based in the sequence in which values are first seen: the first
                    // value added to an attribute gets 1, the next gets 2.
                    value.Order = attribute.Values.Count + 1;
                    attribute.Values.Add(value);
                }
            }

            return item;
        }

        private void ApplyEntityContracts()
        {
            // Contracts are applied only to new documents that have an entity and a contract
            // manager.
            if (_itemContractManager != null && _document.IsNew && _document.Entity != null)
            {
                _itemContractManager.ApplyEntityContracts(this);
            }
        }

        /// <summary>
        /// Wraps the core insert with post-processing that runs only on success, reading the detail
        /// manager's CurrentDetail after the inner insert.
        /// </summary>
        private FunctionResponse<SalesDocumentDetail> InsertItem(SalesDocumentDetailManager detailManager, ItemDetailImport idi, ItemBE item, List<SalesDocumentDetail> newDetails, Dictionary<string, SalesDocumentDetail> currentItems, ItemInsertionSettings itemInsertionSettings, bool newItem)
        {
            FunctionResponse<SalesDocumentDetail> response = InsertItem(detailManager, idi, item, newDetails, currentItems, itemInsertionSettings);

            if (response.Success)
            {
                // Purchases carrying a supplier item id mark the line with it as a new supplier
                // item key.
                bool manageSupplierItemId = IsPurchase && !string.IsNullOrWhiteSpace(idi.SupplierItemId);
                if (manageSupplierItemId)
                {
                    detailManager.CurrentDetail.IsNewSupplierItemKeyId = true;
                    detailManager.CurrentDetail.SupplierItemKeyId = idi.SupplierItemId;
                }

                if (newItem)
                {
                    response.ResponseData.SetStatus(ObjectStatus.NewItem);
                }

                // Associated items are handled for every sale, and for a purchase only when the
                // eco-taxes-in-purchases flag is set.
                bool manageTaxes = IsSale || (IsPurchase && FlagSettingsManager.HasFlag(AdvancedFlags.EcoTaxesInPurchases));
                if (manageTaxes)
                {
                    HandleAssociatedItems(detailManager, detailManager.CurrentDetail, newDetails, itemInsertionSettings.CheckIfExists, currentItems, itemInsertionSettings.UserAssistedMode);
                }

                // The import row is linked to the Guid of the detail it produced.
                idi.LinkedTo = response.ResponseData.Guid;
            }

            return response;
        }
    }
}
