/*
 * Adds lines to a sales document in bulk and reconciles them with the lines already on it.
 * InsertStockableItems creates one line per stock-controlled item, or per attribute variant, from
 * the global item list and seeds quantities from warehouse stock. AppendDetailLines takes prepared
 * lines, aligns them with the document's stock flow, tax mode and warehouses, and resolves
 * repeated items. AppendAdvancements and ImportNFCePurchaseFile feed advancement documents and
 * NF-e purchase lines through the detail manager or an import. InsertStockableItems and
 * AppendDetailLines fill a separate list and then replace _document.Details with a new collection,
 * while AppendAdvancements commits each line through _detailManager, which is reinitialised with
 * Init before it works on a line.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Data;
using NLog;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;

namespace RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Builds one line per stock-controlled, non-discontinued, non-service item in
        /// GlobalVars.GlobalListItemBE, or one per attribute variant when the item has stock
        /// attributes. If the document already has real lines, the user chooses add or replace, and
        /// cancelling ends the method with no change. With add, existing lines are kept and items
        /// already present are skipped. With replace, or when there were no lines, the document
        /// ends up holding only the generated lines.
        /// </summary>
        public void InsertStockableItems()
        {
            List<SalesDocumentDetail> details = new List<SalesDocumentDetail>();
            var existentItems = new Dictionary<string, SalesDocumentDetail>(StringComparer.InvariantCultureIgnoreCase);
            // A trailing line in New state is not counted as an existing line, so a document
            // holding only that line gets no prompt. For example, two real lines plus a trailing
            // New line gives detailCount 2.
            int detailCount = _document.Details.Count;

            if (detailCount >= 1
                && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
            {
                detailCount -= 1;
            }

            MessageOption option = null;

            var addOption = new MessageOption("Images/32x32/table_rows-add.png", Language.Translate(37720), Language.Translate(37721), Language.Translate(37722));
            var replaceOption = new MessageOption("Images/32x32/table_rows-remove-add.png", Language.Translate(37723), Language.Translate(37724), Language.Translate(37725));

            List<MessageOption> options = new List<MessageOption>() { addOption, replaceOption };

            if (detailCount > 0)
            {
                var captionMessageOptions = Language.Translate(33827);
                var textMessageOptions = Language.Translate(37556);

                var messageOptionInfo = Language.Translate(37557);

                // options[0] (add) is the preselected choice. A null result ends the method before
                // the waiting dialog opens, leaving the document untouched.
                option = MessageDispatcher.ShowOptionsMessage(true, captionMessageOptions, textMessageOptions, messageOptionInfo, options, options[0]);

                if (option == null)
                {
                    return;
                }
            }

            // This token source controls the waiting dialog. The finally block cancels and
            // disposes it on every exit from the try, including the path where an exception is
            // swallowed.
            var waitCancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(39309), true);

            try
            {
                ItemStockProvider itemStockProvider = new ItemStockProvider(_context);

                Dictionary<string, ItemStock> stock = null;

                // Count-flow documents read stock as of _defaultTaxPointDate, and other flows read
                // the warehouse stock without a date. The dictionary is looked up by
                // ItemStock.GetUniqueKey(false) in the per-item insert.
                if (_document.TypeEntity.StockFlow == (int)StockFlow.count)
                {
                    stock = itemStockProvider.GetAllForWarehouse(_defaultWarehouseId, _defaultTaxPointDate);
                }
                else
                {
                    stock = itemStockProvider.GetAllForWarehouse(_defaultWarehouseId);
                }

                bool checkIfExists = false;

                // option is compared by reference with addOption. When no prompt was shown option
                // is null, so this block is skipped and details starts empty. With add, details
                // receives the kept existing lines and existentItems their keys, which InsertItem
                // uses to skip items already present.
                if (option == options[0])
                {
                    checkIfExists = true;
                    existentItems = BuildDetailsDictionary(details);
                }

                // Ecotax items are skipped here; the type, stock-control and discontinued filters
                // are applied in InsertItem.
                for (int i = 0; i < GlobalVars.GlobalListItemBE.Count; i++)
                {
                    if (GlobalVars.GlobalListItemBE[i].ItemType == (int)(ItemType.EcoTax))
                    {
                        continue;
                    }
                    InsertItem(checkIfExists, existentItems, GlobalVars.GlobalListItemBE[i], details, stock);
                }

                // The generated list replaces the collection in one assignment. A trailing New
                // line never reaches the new collection, because BuildDetailsDictionary skips New
                // lines and replace starts from an empty list.
                _document.Details = new ObservableCollection<SalesDocumentDetail>(details);

                Calculate();
                OnRefreshDetails();
            }
            catch
            {
                // Any exception ends the method without a message. If it is raised before the
                // assignment above, the document keeps its old lines. Exceptions inside a single
                // item's insert are already caught there and only drop that item.
                return;
            }
            finally
            {
                waitCancellationTokenSource.Cancel();
                waitCancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Chooses the starting list for an append. With checkIfExists it fills newDetails with the
        /// document's kept lines through the overload below and returns their keys. Otherwise
        /// newDetails is a plain copy of details, including any New or service lines, and the
        /// returned dictionary is empty.
        /// </summary>
        private Dictionary<string, SalesDocumentDetail> BuildDetailsDictionary(bool checkIfExists, ObservableCollection<SalesDocumentDetail> details, out List<SalesDocumentDetail> newDetails)
        {
            var existentItems = new Dictionary<string, SalesDocumentDetail>(StringComparer.InvariantCultureIgnoreCase);
            if (checkIfExists)
            {
                newDetails = new List<SalesDocumentDetail>();
                existentItems = BuildDetailsDictionary(newDetails);
            }
            else
            {
                newDetails = details.ToList();
            }
            return existentItems;
        }

        /// <summary>
        /// Copies the document's lines that are neither in New state nor service items into
        /// details, and maps each line's GetUniqueKey(false, true, false) to it. When two kept
        /// lines share a key, both go into the list but the dictionary keeps the first, so later
        /// duplicate matching targets that first line. Lines skipped here are absent from any list
        /// the caller builds from details.
        /// </summary>
        private Dictionary<string, SalesDocumentDetail> BuildDetailsDictionary(List<SalesDocumentDetail> details)
        {
            Dictionary<string, SalesDocumentDetail> existentItems = new Dictionary<string, SalesDocumentDetail>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var detail in _document.Details)
            {
                if (detail.State == DetailStateType.New || detail.Item.ItemType == (int)(ItemType.Service))
                {
                    continue;
                }
                var key = detail.GetUniqueKey(false, true, false);
                details.Add(detail);
                if (!existentItems.ContainsKey(key))
                {
                    existentItems.Add(key, detail);
                }

            }
            return existentItems;
        }

        /// <summary>
        /// Filters out service, non-stock-controlled and discontinued items. It then inserts either
        /// one line per combination of the item's stock attribute values or a single plain line.
        /// With checkExistence, any variant or item whose key is already in existentItems is
        /// skipped. insert is recomputed for every variant, so one existing variant does not block
        /// the others.
        /// </summary>
        private void InsertItem(bool checkExistence, Dictionary<string, SalesDocumentDetail> existentItems, ItemBE item, List<SalesDocumentDetail> details, Dictionary<string, ItemStock> stock)
        {
            if (item.ItemType == (int)ItemType.Service || !item.StockControl || item.Discontinued)
            {
                return;
            }

            bool insert = true;

            if (item.AttributeInfo != null && item.AttributeInfo.HasAttributes)
            {
                List<ItemAttribute> attributes = item.AttributeInfo.GetStockAttributes();
                List<List<ItemAttributeElement>> bases = new List<List<ItemAttributeElement>>();
                foreach (var attribute in attributes)
                {
                    // Builds the Cartesian product of attribute values. For each attribute, old
                    // snapshots the combinations so far. Value 0 is appended in place to every
                    // existing combination, and each further value gets its own deep copy of the
                    // snapshot. Trace for size S,M and colour R,G: after size, bases is [S],[M]; R
                    // extends them to [S,R],[M,R]; G adds the copies [S,G],[M,G], giving four
                    // variants. The per-list ToList copies keep the in-place appends for value 0
                    // out of the copies.
                    List<List<ItemAttributeElement>> old = bases.Select(x => x.ToList()).ToList();
                    for (int i = 0; i < attribute.Values.Count; i++)
                    {
                        if (old.Count > 0)
                        {
                            if (i == 0)
                            {
                                foreach (List<ItemAttributeElement> current in bases)
                                {
                                    current.Add(new ItemAttributeElement(attribute.Id, attribute.Values[i].Id));
                                }
                            }
                            else
                            {
                                List<List<ItemAttributeElement>> innerOld = old.Select(x => x.ToList()).ToList();

                                foreach (List<ItemAttributeElement> current in innerOld)
                                {
                                    current.Add(new ItemAttributeElement(attribute.Id, attribute.Values[i].Id));
                                }
                                bases.AddRange(innerOld);
                            }
                        }
                        else
                        {
                            // When bases is still empty, each value starts a one-element
                            // combination. An attribute with no values adds nothing, so if it
                            // comes first the next attribute starts from empty.
                            bases.Add(new List<ItemAttributeElement>() { new ItemAttributeElement(attribute.Id, attribute.Values[i].Id) });
                        }
                    }
                }

                foreach (var variant in bases)
                {
                    string stockKey = ItemAttributeElement.GetKey(variant);
                    // The existence key is the item key, an underscore and the attribute key from
                    // ItemAttributeElement.GetKey.
                    string itemKey = item.KeyId + "_" + stockKey;
                    if (checkExistence)
                    {
                        insert = !existentItems.ContainsKey(itemKey);
                    }
                    if (insert)
                    {
                        InsertItem(item, stockKey, details, stock, existentItems);
                    }
                }
            }
            else
            {
                if (checkExistence)
                {
                    // Items without stock attributes are looked up by KeyId alone.
                    insert = !existentItems.ContainsKey(item.KeyId);
                }
                if (insert)
                {
                    InsertItem(item, null, details, stock, existentItems);
                }
            }
        }

        /// <summary>
        /// Builds one line for an item or variant through _detailManager, attaches its stock
        /// record, and adds the line to details and to detailsDictionary. Exceptions are caught and
        /// the item is skipped, so one failing item does not stop the loop in InsertStockableItems.
        /// </summary>
        private void InsertItem(ItemBE item, string stockKey, List<SalesDocumentDetail> details, Dictionary<string, ItemStock> stock, Dictionary<string, SalesDocumentDetail> detailsDictionary)
        {
            try
            {
                // This fallback stock record holds only the item key and attribute code. It is
                // kept when the warehouse dictionary has no entry for the key, so every generated
                // line gets a CurrentStock.
                ItemStock itemStock = new ItemStock()
                {
                    ItemKeyId = item.KeyId,
                    AttributeCode = stockKey
                };

                // stockKey is null for items without attributes; variant is whatever FromKey
                // returns for that.
                List<ItemAttributeElement> variant = ItemAttributeElement.FromKey(stockKey);

                // These flags tell SetItem to validate and update stock and to reset child lines.
                // Init is called before SetItem for every item, and the resulting CurrentDetail is
                // the line that gets added.
                ItemDetailAdditionFlags flags = ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;

                _detailManager.Init(false, false);
                _detailManager.SetItem(item, variant, flags);

                string key = itemStock.GetUniqueKey(false);

                if (stock.ContainsKey(key))
                {
                    itemStock = stock[key];
                }

                _detailManager.CurrentDetail.CurrentStock = itemStock;

                // Quantities are seeded only for Sales documents. Inventory flow takes the
                // available quantity when it is above zero: 12 available gives quantity 12, while
                // 0 or less leaves the quantity SetItem produced. Count flow forces 0. Other
                // document types keep the quantity SetItem produced.
                if (_document.TypeEntity.DocumentType == (int)EDocumentType.Sales)
                {
                    if (_document.TypeEntity.StockFlow == (int)StockFlow.inventory)
                    {
                        if (itemStock.AvailableQuantity > 0)
                        {
                            _detailManager.SetQuantity(itemStock.AvailableQuantity, false, true);
                        }
                    }
                    else if (_document.TypeEntity.StockFlow == (int)StockFlow.count)
                    {
                        _detailManager.SetQuantity(0, false, true);
                    }
                }

                SalesDocumentDetail detail = _detailManager.CurrentDetail;

                // Lines are marked Edit, not New, so the New-state checks in this class
                // (trailing-line removal and BuildDetailsDictionary) neither remove nor skip them.
                detail.State = DetailStateType.Edit;
                details.Add(detail);
                // Only the first line per key enters the dictionary, and it is filled even when
                // existence was not checked.
                if (!detailsDictionary.ContainsKey(detail.GetUniqueKey(false, true, false)))
                {
                    detailsDictionary.Add(detail.GetUniqueKey(false, true, false), detail);
                }
            }
            catch
            {
                return;
            }
        }



        // processGiftCards: the lines appended here issue no gift cards (the reference screen passes false).
        public void AppendDetailLines(ObservableCollection<SalesDocumentDetail> DetailsToAppend, bool applyEntityPrices, bool applyDetailDefaultTaxIdWithFallback = false, bool processGiftCards = false)
        {
            // Message format for stock validation failures: {0} is the item key and {1} the
            // quantity, formatted with the configured quantity mask.
            var invalidItemError = Language.Translate(30129) + ": {0} - " + Language.Translate(31595) + ": {1:" + GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityMask() + "}";
            var errorList = new List<string>();
            if (DetailsToAppend == null || DetailsToAppend.Count == 0)
            {
                return;
            }

            // The trailing New line is removed from the live document before anything else, so it
            // is gone even if an error occurs later.
            if (_document.Details.Count >= 1 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
            {
                _document.Details.RemoveAt(_document.Details.Count - 1);
            }

            var waitCancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(39309), true);

            Dictionary<string, SalesDocumentDetail> existentItems = new Dictionary<string, SalesDocumentDetail>(StringComparer.InvariantCultureIgnoreCase);
            List<SalesDocumentDetail> details;
            // Repeated items are detected only for count and inventory stock flows. In that case
            // details starts from the kept lines only, so existing New and service lines are not
            // carried into the rebuilt collection. Otherwise every current line is kept and no
            // duplicate handling happens.
            bool checkForDuplicates = MustCheckForDuplicates();
            if (checkForDuplicates)
            {
                details = new List<SalesDocumentDetail>();
                existentItems = BuildDetailsDictionary(details);
            }
            else
            {
                details = _document.Details.ToList();
            }

            try
            {
                // A single timestamp is taken, so every appended line gets the same
                // SystemEntryDate.
                DateTime date = DateTime.Now;
                var hasEcotax = false;
                foreach (SalesDocumentDetail currentDetail in DetailsToAppend)
                {
                    // Ecotax lines from the input are never appended; they only signal that ecotax
                    // child lines must be regenerated below.
                    if (currentDetail.Item.ItemType == (int)ItemType.EcoTax)
                    {
                        hasEcotax = true;
                        continue;
                    }
                    if (currentDetail.Item.ItemType == (int)ItemType.Service)
                    {
                        // Service lines lose price, costs, group, tax and discounts, and get no
                        // stock flow here. The StockControl check below can still set a stock flow
                        // when the item is stock-controlled.
                        currentDetail.StockFlow = StockFlow.none;
                        currentDetail.Price = new CommonStructures.Price();
                        currentDetail.LastCostPrice = 0;
                        currentDetail.AverageCostPrice = 0;
                        currentDetail.ItemGroup = new ItemGroupBE();
                        currentDetail.TaxValue = new TaxValue();
                        currentDetail.DiscountAmount = 0;
                        currentDetail.DiscountPercent = new CommonStructures.DiscountPercentage();
                    }

                    if (currentDetail.Item.StockControl)
                    {
                        currentDetail.StockFlow = (StockFlow)_document.TypeEntity.StockFlow;
                    }
                    // Stock behaviour, tax point date, warehouses and users come from the manager
                    // for every line, whatever the source line held.
                    currentDetail.StockBehavior = (StockBehaviour)_document.TypeEntity.StockBehaviour;
                    currentDetail.TaxPointDate = _defaultTaxPointDate;
                    currentDetail.OriginWarehouse = _defaultWarehouseId;
                    currentDetail.SystemEntryDate = date;
                    currentDetail.UserId = SalesmanId;
                    currentDetail.CloseUserId = CloseUserId;
                    currentDetail.DestinationWarehouse = _destinationWarehouseId;

                    SetAttributesPrices(currentDetail);

                    // When the line's tax mode differs from the document's, the unit price
                    // switches to the matching value from Price, and the three discount
                    // percentages are set again after Init. For example, on a tax-included
                    // document a net line with TaxIncludedPrice 12.30 gets UnitPrice 12.30.
                    if (_document.HasTaxIncludedPrices != currentDetail.IsTaxIncluded)
                    {
                        currentDetail.IsTaxIncluded = _document.HasTaxIncludedPrices;
                        if (_document.HasTaxIncludedPrices)
                        {
                            currentDetail.UnitPrice = currentDetail.Price.TaxIncludedPrice;
                        }
                        else
                        {
                            currentDetail.UnitPrice = currentDetail.Price.NetPrice;
                        }

                        _detailManager.Init(currentDetail, false, false);

                        _detailManager.SetDiscountPercentage1(currentDetail.DiscountPercent.Percentage1);
                        _detailManager.SetDiscountPercentage2(currentDetail.DiscountPercent.Percentage2);
                        _detailManager.SetDiscountPercentage3(currentDetail.DiscountPercent.Percentage3);

                        UpdateDetailSupplierInfo(currentDetail);
                    }

                    // A repeated key is resolved by _repeatedStockOption, or by the
                    // NotifyRepeatedItemStock handler when that option is AlwaysAsk. Lines handled
                    // here skip the tax-code setup and stock validation of the other branch. A
                    // result other than the three handled options drops the new line.
                    if (checkForDuplicates && existentItems.ContainsKey(currentDetail.GetUniqueKey(false, true, false)))
                    {
                        OptionRepeatItemStock result = _repeatedStockOption;
                        NotifyRepeatedItemStockEventArgs eventArgs = new NotifyRepeatedItemStockEventArgs { CurrentDetail = existentItems[currentDetail.GetUniqueKey(false, true, false)], NewDetail = currentDetail };
                        if (_repeatedStockOption == OptionRepeatItemStock.AlwaysAsk)
                        {
                            OnNotifyRepeatedItemStock(eventArgs);
                            result = eventArgs.SelectedOption;
                        }

                        // Replace: the old line and the document references pointing at it are
                        // removed. The new line gets a fresh Guid and takes over the dictionary
                        // slot, so later repeats match it.
                        if (result == OptionRepeatItemStock.ReplaceOldItem)
                        {
                            details.Remove(eventArgs.CurrentDetail);
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == eventArgs.CurrentDetail.Guid);
                            currentDetail.StockFlow = (StockFlow)(currentDetail.Item.StockControl ? _document.TypeEntity.StockFlow : (int)StockFlow.none);
                            currentDetail.Guid = Guid.NewGuid();
                            currentDetail.DocumentGuid = _document.Guid;

                            currentDetail.ItemKeyId = currentDetail.Item.KeyId;

                            _detailManager.Init(currentDetail, false, true);

                            if (currentDetail.StockFlow != StockFlow.none)
                            {
                                _detailManager.UpdateDetailStock(currentDetail);
                            }

                            details.Add(currentDetail);
                            existentItems[currentDetail.GetUniqueKey(false, true, false)] = currentDetail;
                        }
                        else if (result == OptionRepeatItemStock.AddQuantityToNewItem)
                        {
                            // Merge into the new line: the old line's references are re-pointed to
                            // the new Guid and re-added to the document, and the quantities are
                            // summed. For example, old 3 plus new 2 removes the old line and
                            // appends a new line of 5 at the end of the list.
                            details.Remove(eventArgs.CurrentDetail);
                            _document.DocumentReferences.RemoveAll(x => x.DestinationBodyGuid == eventArgs.CurrentDetail.Guid);
                            currentDetail.StockFlow = (StockFlow)(currentDetail.Item.StockControl ? _document.TypeEntity.StockFlow : (int)StockFlow.none);
                            currentDetail.Guid = Guid.NewGuid();
                            foreach (var reference in eventArgs.CurrentDetail.DetailReferences)
                            {
                                reference.DestinationBodyGuid = currentDetail.Guid;
                                currentDetail.DetailReferences.Add(reference);
                                _document.DocumentReferences.Add(reference);
                            }
                            currentDetail.DocumentGuid = _document.Guid;

                            currentDetail.ItemKeyId = currentDetail.Item.KeyId;
                            currentDetail.Quantity += eventArgs.CurrentDetail.Quantity;

                            _detailManager.Init(currentDetail, false, true);

                            if (currentDetail.StockFlow != StockFlow.none)
                            {
                                _detailManager.UpdateDetailStock(currentDetail);
                            }

                            details.Add(currentDetail);
                            existentItems[currentDetail.GetUniqueKey(false, true, false)] = currentDetail;

                        }
                        else if (result == OptionRepeatItemStock.AddQuantityToOldItem)
                        {
                            // Merge into the old line: it keeps its position and Guid, and its
                            // quantity grows by the new line's (3 plus 2 gives 5). The new line is
                            // not added.
                            eventArgs.CurrentDetail.Quantity += currentDetail.Quantity;
                            _detailManager.Init(eventArgs.CurrentDetail, false, true);
                            if (eventArgs.CurrentDetail.StockFlow != StockFlow.none)
                            {
                                _detailManager.UpdateDetailStock(eventArgs.CurrentDetail);
                            }
                        }
                    }
                    else
                    {
                        // For a new item, ResetGuids gives the line fresh identifiers. The line is
                        // then tied to this document and reinitialised in the detail manager
                        // before its tax code and stock are set.
                        currentDetail.StockFlow = (StockFlow)(currentDetail.Item.StockControl ? _document.TypeEntity.StockFlow : (int)StockFlow.none);
                        currentDetail.ResetGuids();
                        currentDetail.DocumentGuid = _document.Guid;

                        currentDetail.ItemKeyId = currentDetail.Item.KeyId;

                        _detailManager.Init(currentDetail, false, true);

                        // With the fallback flag, a positive DefaultTaxId is used, otherwise
                        // Item.Tax1 (DefaultTaxId 0 and Tax1 5 gives 5). Without the flag,
                        // Item.Tax1 is always used.
                        if (applyDetailDefaultTaxIdWithFallback)
                        {
                            _detailManager.SetTaxCodeId(currentDetail.DefaultTaxId > 0 ?
                                currentDetail.DefaultTaxId : currentDetail.Item.Tax1);
                        }
                        else
                        {
                            _detailManager.SetTaxCodeId(currentDetail.Item.Tax1);
                        }

                        if (currentDetail.StockFlow != StockFlow.none)
                        {
                            _detailManager.UpdateDetailStock(currentDetail);
                        }

                        // The key is registered before validation, so it stays in existentItems
                        // even if validation rejects the line. Add cannot collide here, because
                        // this branch is reached only when the key was absent.
                        if (checkForDuplicates)
                        {
                            existentItems.Add(currentDetail.GetUniqueKey(false, true, false), currentDetail);
                        }

                        // Lines that fail stock validation are left out and reported. The detail's
                        // own Error text is used when it is set; otherwise the generic message
                        // with the quantity is used.
                        if (_detailManager.ValidateDetailStock(currentDetail, false, false))
                        {
                            details.Add(currentDetail);
                        }
                        else if (string.IsNullOrEmpty(currentDetail.Error))
                        {
                            errorList.Add(string.Format(invalidItemError,
                                        currentDetail.ItemKeyId.ToUpper(),
                                        currentDetail.Quantity));
                        }
                        else
                        {
                            errorList.Add(string.Format(Language.Translate(30129) + ": {0} - " + currentDetail.Error,
                                        currentDetail.ItemKeyId.ToUpper()));
                        }
                    }
                }

                // Runs only when the input held an ecotax line and at least one line is left to
                // attach child lines to.
                if (details.Count > 0 & hasEcotax)
                {
                    SalesDocumentDetail current = null;
                    // Rebuilds the ecotax child lines of every appended line and inserts them
                    // right after their parent; lines already on the document keep theirs. For
                    // [A, B], where A gets two children, the list becomes [A, a1, a2, B]. Adding
                    // the child count to i makes the next pass land on B and not on a child.
                    for (var i = 0; i < details.Count; i++)
                    {
                        current = details[i];
                        if (!DetailsToAppend.Contains(current))
                            continue;
                        current.ChildDetails.Clear();
                        _detailManager.HandleEcotaxes(current, false);
                        for (var j = 0; j < current.ChildDetails.Count; j++)
                        {
                            current.ChildDetails[j].State = DetailStateType.Edit;
                            details.Insert(i + j + 1, current.ChildDetails[j]);
                        }
                        i += current.ChildDetails.Count;
                    }
                }

                // The whole collection is replaced once, after all lines are resolved. If an
                // exception occurs earlier, the collection object is not replaced, though lines
                // changed in place (such as an old line whose quantity was increased) keep those
                // changes.
                _document.Details = new ObservableCollection<SalesDocumentDetail>(details);

                RefreshAppendDetailLines(applyEntityPrices);
            }
            catch (Exception ex)
            {
                // An exception message is shown together with the validation errors instead of
                // propagating.
                errorList.Add(ex.Message);
            }
            finally
            {
                waitCancellationTokenSource.Cancel();
                waitCancellationTokenSource.Dispose();
            }

            // Raised on every run that gets past the empty-input guard, whether or not the append
            // succeeded.
            RaisePropertyChanged("CanChangeTaxCalculationType");

            if (errorList.Count > 0)
            {
                MessageDispatcher.ShowMessageList(Language.Translate(39310), Language.Translate(32275), errorList);
            }
        }

        /// <summary>
        /// Non-stock documents with applyEntityPrices and an entity go through
        /// UpdateDetailsForCustomer(true, false); every other case only recalculates.
        /// </summary>
        private void RefreshAppendDetailLines(bool applyEntityPrices)
        {
            if (DocType != EDocumentType.Stock && applyEntityPrices && HasEntity())
            {
                UpdateDetailsForCustomer(true, false);
            }
            else
            {
                Calculate();
            }
        }

        /// <summary>
        /// For a line with attributes, takes the line's values for the item's price attributes and
        /// stores the price lines that the item's attribute price table returns for them. Lines
        /// without attributes are left unchanged.
        /// </summary>
        private static void SetAttributesPrices(SalesDocumentDetail detail)
        {
            if (!detail.HasAttributes())
            {
                return;
            }

            var temporaryDocumentInfo = new ItemDocAttributeInfo() { Attributes = detail.AttributesInfo.Attributes };
            List<ItemAttributeElement> values = temporaryDocumentInfo.GetElements(detail.Item.AttributeInfo.GetPriceAttributes());
            detail.AttributesInfo.PriceLines = detail.Item.AttributeInfo.AttributePriceInfo.GetPriceLines(values);
        }

        /// <summary>
        /// True only when the entity exists and its KeyId is neither null, empty nor "0".
        /// </summary>
        private bool HasEntity()
        {
            return !string.IsNullOrEmpty(_document.Entity?.KeyId) && _document.Entity?.KeyId != "0";
        }

        /// <summary>
        /// Only count and inventory stock flows trigger duplicate detection in AppendDetailLines.
        /// </summary>
        private bool MustCheckForDuplicates()
        {
            return (_document.TypeEntity.StockFlow == (int)StockFlow.count
                || _document.TypeEntity.StockFlow == (int)StockFlow.inventory);
        }


        /// <summary>
        /// Appends one advancement line per document in advancements, using advancementItem, which
        /// must be an Advance-type item. An empty list or any other item does nothing. Usage is
        /// checked once through CheckAdvancementUsage before any line is added.
        /// </summary>
        public void AppendAdvancements(List<ItemTransactionDocument> advancements, ItemBE advancementItem)
        {
            if (advancements == null || advancements.Count == 0)
            {
                return;
            }

            if (advancementItem == null || advancementItem.ItemType != (int)ItemType.Advance)
            {
                return;
            }

            var response = _detailManager.CheckAdvancementUsage();
            if (response.Success)
            {
                // A trailing New line is removed first, and only when the usage check passed.
                if (_document.Details.Count >= 1 && _document.Details[_document.Details.Count - 1].State == DetailStateType.New)
                {
                    _document.Details.RemoveAt(_document.Details.Count - 1);
                }

                for (int i = 0; i < advancements.Count; i++)
                {
                    // Each advancement starts from Init with the total discount set to 0 before
                    // AppendAdvancement fills the line. Each successful line is committed
                    // immediately.
                    _detailManager.Init(false, false);

                    _detailManager.SetTotalDiscountPercentage(0);

                    var result = _detailManager.AppendAdvancement(advancementItem, advancements[i]);

                    if (result.Success)
                    {
                        _detailManager.Commit(false, true, true);
                    }
                    else
                    {
                        // A failure does not stop the loop, and its error names the advancement's
                        // DocumentIdentifier. Lines already committed stay on the document, but
                        // after any failure the method shows the errors and returns without
                        // calling Calculate.
                        response.Success = false;
                        response.ErrorList.Add(string.Format(Language.Translate(40968), advancements[i].DocumentIdentifier, result.GetErrorMessage()));
                    }

                }

                if (!response.Success)
                {
                    response.ShowErrorMessage(true, false);
                    return;
                }

                Calculate();
            }
            else
            {
                response.ShowErrorMessage(true, false);
            }


        }

        /// <summary>
        /// Reads the product lines of the NF-e file at path, maps each one to an ItemDetailImport,
        /// and returns the response of ImportDetails for that list.
        /// </summary>
        public FunctionResponse ImportNFCePurchaseFile(string path)
        {
            List<string> errorList = new List<string>();

            List<Detail> details = Brazil.NFCeBO.GetDetailsFrom(path);

            List<ItemDetailImport> toImport = new List<ItemDetailImport>();

            for (int i = 0; i < details.Count; i++)
            {
                Detail detail = details[i];

                try
                {

                    ItemDetailImport temporary = new ItemDetailImport();

                    // cProd is used as both the item key and the supplier item id. qTrib and
                    // vUnTrib go through StringUtils.StringToDecimal, and a conversion that throws
                    // leaves only this line out, with its message added to errorList.
                    temporary.KeyId = detail.Product.cProd;
                    temporary.SupplierItemId = detail.Product.cProd;
                    temporary.Quantity = StringUtils.StringToDecimal(detail.Product.qTrib);
                    temporary.Description = detail.Product.xProd;
                    temporary.NetPrice = StringUtils.StringToDecimal(detail.Product.vUnTrib);
                    // A barcode is set only when cEANTrib is not the SEM GTIN marker, which the
                    // NF-e layout uses for products without a GTIN, and has at least 8 characters.
                    // A null cEANTrib fails the length test, so no barcode is set.
                    if (detail.Product.cEANTrib != "SEM GTIN")
                    {
                        if (detail.Product.cEANTrib?.Length >= 8)
                        {
                            temporary.Barcode = detail.Product.cEANTrib;
                        }
                    }
                    toImport.Add(temporary);
                }
                catch (Exception e)
                {
                    errorList.Add(Language.Translate(37814, detail.Product.cProd) + e.Message);
                }
            }

            return ImportDetails(toImport, true, null, false);
        }
    }
}
