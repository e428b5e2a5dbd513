/*
 * Adds many item lines to the open sales document in one pass: ImportDetails builds lines from
 * import records found in GlobalVars.GlobalDictionaryItems, and AppendDetailLines takes ready-made
 * detail lines. Both first drop a trailing detail still in the New state and show a waiting
 * dialog. They then collect lines in a working list. For stock-count or inventory document types,
 * they match lines by unique key and settle repeats through _repeatedStockOption or the
 * NotifyRepeatedItemStock event. Finally they swap that list in as _document.Details and
 * recalculate. The shared _detailManager works on whichever detail was last passed to Init, so
 * each line is set up with Init before its setters and UpdateDetailStock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Framework;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Reports per-item failures in the returned response and keeps going, so one bad record
        /// does not stop the rest. A null or empty list returns at once with an error and leaves
        /// the document untouched.
        /// </summary>
        public FunctionResponse ImportDetails(List<ItemDetailImport> list)
        {
            FunctionResponse response = new FunctionResponse();
            response.Success = true;
            if (list == null || list.Count == 0)
            {
                response.AppendError("Não há artigos a importar");
                return response;
            }

            // Removes the last detail only when its state is New, so saved or edited lines are
            // never dropped here.
            if (_document.Details.Count >= 1 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
                _document.Details.RemoveAt(_document.Details.Count - 1);

            var waitDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(39309));
            List<SalesDocumentDetail> details = new List<SalesDocumentDetail>();
            var existentItems = BuildDetailsDictionary(details);

            // Only count and inventory stock flows merge repeated items. For any other document
            // type, existentItems is never read (see the hasStockFlow test below), and every
            // imported line is simply appended to a copy of the current details.
            bool hasStockFlow = _document.TypeEntity.StockFlow == (int)RalnoRa.Entities.StockFlow.count || _document.TypeEntity.StockFlow == (int)RalnoRa.Entities.StockFlow.inventory;
            if (hasStockFlow)
            {
                details = new List<SalesDocumentDetail>();
                existentItems = BuildDetailsDictionary(details);
            }
            else
                details = _document.Details.ToList();

            string itemUniqueKey;

            ItemBE globalItem;
            FunctionResponse fRetAux;
            
            SalesDocumentDetail newDetail;
            foreach (var i in list)
            {
                // Records whose KeyId is not in the global item dictionary are skipped silently,
                // with no error added to the response.
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(i.KeyId))
                {
                    globalItem = GlobalVars.GlobalDictionaryItems[i.KeyId];
                    itemUniqueKey = i.GetUniqueKey();
                    // Resets the detail manager to a fresh detail before SetItem; CurrentDetail
                    // below is that new detail.
                    _detailManager.Init(false);

                    fRetAux = _detailManager.SetItem(globalItem, i.Attributes, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.isBulkOperation);
                    if (fRetAux.Success)
                    {
                        // Quantity and net price are nullable, so a missing value keeps whatever
                        // SetItem put on the detail.
                        if (i.Quantity != null)
                            _detailManager.SetQuantity(i.Quantity.Value);
                        if (i.NetPrice != null)
                            _detailManager.SetPrice(i.NetPrice.Value);

                        //VALIDATE STOCK
                        if (!_detailManager.ValidateDetailStock(_detailManager.CurrentDetail, false, false, details))
                        {
                            // The stock check is made against the working list, so lines imported
                            // earlier in this same call count towards it. A failing line is
                            // reported by item key and description and is not added.
                            response.AppendError(string.Format(Language.Translate(39891), globalItem.KeyId, globalItem.Description));
                            continue;
                        }

                        _detailManager.CurrentDetail.State = DetailStateType.Edit;
                    }
                    else
                    {
                        response.Merge(fRetAux);
                        continue;
                    }

                    newDetail = _detailManager.CurrentDetail;

                    // The key comes from the import record (GetUniqueKey), so two records with the
                    // same key hit this branch. If the chosen option matches none of the three
                    // handled below, nothing is added and the imported line is dropped.
                    if (hasStockFlow && existentItems.ContainsKey(itemUniqueKey))
                    {
                        // The configured option applies unless it is AlwaysAsk; in that case the
                        // event handler's SelectedOption decides for this one item.
                        OptionRepeatItemStock option = _repeatedStockOption; 
                        NotifyRepeatedItemStockEventArgs eventArgs = new NotifyRepeatedItemStockEventArgs() { CurrentDetail = existentItems[itemUniqueKey], NewDetail = newDetail };
                        
                        if (_repeatedStockOption == OptionRepeatItemStock.AlwaysAsk)
                        {
                            OnNotifyRepeatedItemStock(eventArgs);
                            option = eventArgs.SelectedOption;
                        }

                        if (option == OptionRepeatItemStock.ReplaceOldItem)
                        {
                            // The old line leaves the list, and any document references that
                            // pointed at its Guid are dropped with it.
                            details.Remove(eventArgs.CurrentDetail);
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == eventArgs.CurrentDetail.Guid);

                            details.Add(newDetail);
                            existentItems[itemUniqueKey] = newDetail;
                        }
                        else if (option == OptionRepeatItemStock.AddQuantityToNewItem)
                        {
                            details.Remove(eventArgs.CurrentDetail);
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == eventArgs.CurrentDetail.Guid);

                            // Moves the old line's references onto the new line by retargeting
                            // DestinationBodyGuid. They are also added back to the document's
                            // list, which the RemoveAll above had cleared of them.
                            foreach (var reference in eventArgs.CurrentDetail.DetailReferences)
                            {
                                reference.DestinationBodyGuid = newDetail.Guid;
                                newDetail.DetailReferences.Add(reference);
                                _document.DocumentReferences.Add(reference);
                            }

                            // Example: old quantity 3 and new quantity 2 leave a single new line
                            // of 5. The manager is re-initialised on it so that stock is
                            // recomputed for the total.
                            newDetail.Quantity += eventArgs.CurrentDetail.Quantity;
                            _detailManager.Init(newDetail, false, true);
                            if (newDetail.StockFlow != StockFlow.none)
                                _detailManager.UpdateDetailStock(newDetail);

                            details.Add(newDetail);
                            existentItems[itemUniqueKey] = newDetail;
                        }
                        else if (option == OptionRepeatItemStock.AddQuantityToOldItem)
                        {
                            // The new detail is discarded and only the old line grows. If the
                            // record had no quantity, the old line is left as it was.
                            if (i.Quantity != null)
                                eventArgs.CurrentDetail.Quantity += i.Quantity.Value;
                            _detailManager.Init(eventArgs.CurrentDetail, false, true);
                            if (eventArgs.CurrentDetail.StockFlow != StockFlow.none)
                                _detailManager.UpdateDetailStock(eventArgs.CurrentDetail);
                        }
                    }
                    else
                        details.Add(_detailManager.CurrentDetail);
                }
            }

            // Replaces the collection as a whole rather than editing it, then recalculates and
            // raises Details so bound views refresh.
            _document.Details = new ObservableCollection<SalesDocumentDetail>(details);
            this.Calculate();
            waitDialog.Cancel();
            RaiseProperty("Details");
            return response;
        }





        /// <summary>
        /// Any exception inside the main loop is caught and shown with the line errors; the waiting
        /// dialog is always closed in the finally block. applyEntityPrices set to false skips
        /// customer price updating and only recalculates.
        /// </summary>
        public void AppendDetailLines(ObservableCollection<RalnoRa.Entities.SalesDocumentDetail> DetailsToAppend, bool applyEntityPrices)
        {
            // Message template for lines that fail the stock check: {0} takes the item key, {1}
            // the quantity formatted with the configured quantity mask.
            string detailError1 = Language.Translate(30129) + ": {0} - " + Language.Translate(31595) + ": {1:" + RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityMask() + "}";

            List<string> errorMessages = new List<string>();

            if (DetailsToAppend == null || DetailsToAppend.Count == 0)
                return;

            if (this._document.Details.Count >= 1 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
                _document.Details.RemoveAt(_document.Details.Count - 1);

            var waitDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(39309));

            // Case-insensitive, but used only when hasStockFlow replaces it; for other document
            // types it stays empty and is never read.
            Dictionary<string, SalesDocumentDetail> existentItems = new Dictionary<string, SalesDocumentDetail>(StringComparer.InvariantCultureIgnoreCase);
            List<SalesDocumentDetail> details;
            bool hasStockFlow = _document.TypeEntity.StockFlow == (int)StockFlow.count || _document.TypeEntity.StockFlow == (int)StockFlow.inventory;
            if (hasStockFlow)
            {
                details = new List<SalesDocumentDetail>();
                existentItems = BuildDetailsDictionary(details);
            }
            else
                details = _document.Details.ToList();

            // Set when at least one EcoTax line was skipped. Those lines are not appended; they
            // are regenerated later as child lines of the appended details.
            bool hasNonInventoriableItems = false;

            try
            {
                var now = DateTime.Now;

                foreach (SalesDocumentDetail d in DetailsToAppend)
                {
                    if (d.Item.ItemType == (int)ItemType.EcoTax)
                    {
                        hasNonInventoriableItems = true;
                        continue;
                    }

                    var option = _repeatedStockOption;

                    // Every appended line gets the manager's default tax point date and warehouse,
                    // the current salesman, and one shared timestamp taken before the loop.
                    d.TaxPointDate = _defaultTaxPointDate;
                    d.OriginWarehouse = _defaultWarehouseId;
                    d.SystemEntryDate = now;
                    d.UserId = this.SalesmanId;

                    // When the line's tax mode differs from the document's, it switches to the
                    // matching price from d.Price. Each discount percentage is then set again
                    // through the manager so the line's amounts follow the new unit price.
                    if (_document.HasTaxIncludedPrices != d.IsTaxIncluded)
                    {
                        d.IsTaxIncluded = this._document.HasTaxIncludedPrices;
                        if (_document.HasTaxIncludedPrices)
                            d.UnitPrice = d.Price.TaxIncludedPrice;
                        else
                            d.UnitPrice = d.Price.NetPrice;

                        _detailManager.Init(d, false);

                        _detailManager.SetDiscountPercentage1(d.DiscountPercent.Percentage1, true);
                        _detailManager.SetDiscountPercentage2(d.DiscountPercent.Percentage2, true);
                        _detailManager.SetDiscountPercentage3(d.DiscountPercent.Percentage3, true);
                    }

                    // Repeats are detected with GetUniqueKey(false), the same key form used when
                    // lines are registered in existentItems.
                    if (hasStockFlow && existentItems.ContainsKey(d.GetUniqueKey(false)))
                    {
                        NotifyRepeatedItemStockEventArgs eventArgs = new NotifyRepeatedItemStockEventArgs() { CurrentDetail = existentItems[d.GetUniqueKey(false)], NewDetail = d };

                        if (option == OptionRepeatItemStock.AlwaysAsk)
                        {
                            this.OnNotifyRepeatedItemStock(eventArgs);
                            option = eventArgs.SelectedOption;
                        }

                        if (option == OptionRepeatItemStock.ReplaceOldItem)
                        {
                            details.Remove(eventArgs.CurrentDetail);
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == eventArgs.CurrentDetail.Guid);
                            // The line gets a stock flow only when its item has stock control;
                            // otherwise it is none and UpdateDetailStock is skipped.
                            d.StockFlow = d.Item.StockControl ? (StockFlow)_document.TypeEntity.StockFlow : StockFlow.none;
                            d.Guid = Guid.NewGuid();
                            d.DocumentGuid = _document.Guid;
                            d.ItemKeyId = d.Item.KeyId;
                            _detailManager.Init(d, false, true);
                            if (d.StockFlow != StockFlow.none)
                                _detailManager.UpdateDetailStock(d);
                            details.Add(d);
                            existentItems[d.GetUniqueKey(false)] = d;
                        }
                        else if (option == OptionRepeatItemStock.AddQuantityToNewItem)
                        {
                            details.Remove(eventArgs.CurrentDetail);
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == eventArgs.CurrentDetail.Guid);

                            d.StockFlow = d.Item.StockControl ? (StockFlow)_document.TypeEntity.StockFlow : StockFlow.none;
                            // The new Guid is assigned before the old line's references are moved,
                            // so they are retargeted to this line's final Guid.
                            d.Guid = Guid.NewGuid();
                            foreach (var reference in eventArgs.CurrentDetail.DetailReferences)
                            {
                                reference.DestinationBodyGuid = d.Guid;
                                d.DetailReferences.Add(reference);
                                _document.DocumentReferences.Add(reference);
                            }
                            d.DocumentGuid = _document.Guid;
                            d.ItemKeyId = d.Item.KeyId;
                            d.Quantity += eventArgs.CurrentDetail.Quantity;
                            _detailManager.Init(d, false, true);
                            if (d.StockFlow != StockFlow.none)
                                _detailManager.UpdateDetailStock(d);
                            details.Add(d);
                            existentItems[d.GetUniqueKey(false)] = d;
                        }
                        else if (option == OptionRepeatItemStock.AddQuantityToOldItem)
                        {
                            // The appended line is not added; only the old line's quantity and
                            // stock are updated.
                            eventArgs.CurrentDetail.Quantity += d.Quantity;
                            _detailManager.Init(eventArgs.CurrentDetail, false, true);
                            if (eventArgs.CurrentDetail.StockFlow != StockFlow.none)
                                _detailManager.UpdateDetailStock(eventArgs.CurrentDetail);
                        }
                    }
                    else
                    {
                        // A line with no repeat gets fresh identity fields and the item's first
                        // tax code before its stock is updated.
                        d.StockFlow = d.Item.StockControl ? (StockFlow)_document.TypeEntity.StockFlow : StockFlow.none;
                        d.Guid = Guid.NewGuid();
                        d.DocumentGuid = _document.Guid;
                        d.ItemKeyId = d.Item.KeyId;
                        _detailManager.Init(d, false, true);
                        _detailManager.SetTaxCodeId(d.Item.Tax1);
                        if (d.StockFlow != StockFlow.none)
                            _detailManager.UpdateDetailStock(d);
                        // Registered before validation, so a later line with the same key takes
                        // the repeated path. The Add cannot throw on a duplicate key because this
                        // branch runs only when the key is absent or hasStockFlow is false.
                        if (hasStockFlow)
                            existentItems.Add(d.GetUniqueKey(false), d);

                        // Passing null checks this line's stock without the working list; a
                        // failing line is left out and reported with the template above.
                        bool validate = _detailManager.ValidateDetailStock(d, false, false, null);

                        if (validate)
                            details.Add(d);
                        else
                            errorMessages.Add(string.Format(detailError1, d.ItemKeyId.ToUpper(), d.Quantity));
                    }
                }

                if (details.Count > 0)
                {
                    if (hasNonInventoriableItems)
                    {
                        SalesDocumentDetail detToAssociateTo = null;
                        for (int i = 0; i < details.Count; i++)
                        {
                            // Only details that came in through DetailsToAppend get associated
                            // items, compared by reference; lines already in the document are left
                            // alone.
                            detToAssociateTo = details[i];
                            if (!DetailsToAppend.Contains(detToAssociateTo))
                                continue;
                            detToAssociateTo.ChildDetails.Clear();
                            _detailManager.HandleAssociatedItems(detToAssociateTo, true, false);

                            for (int j = 0; j < detToAssociateTo.ChildDetails.Count; j++)
                            {
                                detToAssociateTo.ChildDetails[j].State = DetailStateType.Edit;
                                // Children are inserted right after their parent, in order.
                                // Example: a parent at index 2 with two children puts them at 3
                                // and 4.
                                details.Insert(i + j + 1, detToAssociateTo.ChildDetails[j]);
                            }

                            // Skips past the inserted children so they are not handled as parents;
                            // with two children at index 2, i becomes 4 and the loop moves on to
                            // 5.
                            i += detToAssociateTo.ChildDetails.Count;
                        }
                    }
                }

                _document.Details = new ObservableCollection<SalesDocumentDetail>(details);
                // Non-stock documents re-price against the customer when applyEntityPrices is
                // true; stock documents, or a false flag, only recalculate.
                if (this.DocType != RalnoRa.Entities.EDocumentType.Stock && applyEntityPrices != false)
                    this.UpdateDetailsForCustomer(true);
                else
                    this.Calculate();
            }
            catch (Exception ex) { errorMessages.Add(ex.Message); }
            finally { waitDialog.Cancel(); waitDialog.Dispose(); }

            // Raised even when an exception was caught, since the tax-mode fields of the lines may
            // already have changed.
            this.RaisePropertyChanged("CanChangeTaxCalculationType");

            // All line and exception errors are shown together in one list after the waiting
            // dialog is closed.
            if (errorMessages.Count > 0)
                MessageDispatcher.ShowMessageList(Language.Translate(39310), Language.Translate(32275), errorMessages);
        }


    }
}
