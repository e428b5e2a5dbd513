/*
 * Chooses the item for the line being edited and sets its price, discounts and quantity. SetItemID
 * turns typed text into an item in one of three ways: a key lookup, a parsed barcode, or an
 * auto-created default item. It then calls SetItem, and for barcodes it applies the barcode's
 * price, weight, value, attribute or issue data afterwards. ResetPrice and SetPrice ask
 * GetPriceLine for a price line based on the document kind and send the line to the sale, stock or
 * purchase pricing routine. ApplyCampaign applies discount campaigns and can split one line in two
 * at a quantity threshold. Advancement items are checked, then linked to their origin document by
 * a reference added to both the document and the line. Most members work on the shared _detail and
 * on _documentManager.CurrentDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper.Contrib.Extensions;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
    {
        #region Methods

        /// <summary>
        /// Nothing is evaluated unless the current document's type carries the ApplyDiscounts flag;
        /// in that case the method returns false. beforeCommiting only controls whether a line may
        /// be split; the other campaign branches run either way.
        /// </summary>
        internal bool ApplyCampaign(ItemBE item, SalesDocumentDetail currentDetail, bool beforeCommiting)
        {
            decimal afterQuantity;
            bool apply = false;
            if (_documentManager?.CurrentDocument?.TypeEntity != null && _documentManager.CurrentDocument.TypeEntity.DocumentsFlags.HasFlag(DocumentsFlags.ApplyDiscounts))
            {
                // Each pair of out values is read below as alternatives: a non-zero percentage
                // wins, and the total is used as a unit price only when the percentage is zero.
                // The after pair is used only when a matching sibling line already exists, and
                // afterQuantity above zero marks a quantity threshold.
                apply = SetDiscountCampaign(currentDetail, _documentManager.CurrentDocument.CreateDate, item, out decimal totalPercentage, out decimal total, out afterQuantity, true, out decimal afterTotalPercentage, out decimal afterTotal);
                if (apply)
                {
                    // the next calls will change the Detail when adding lines
                    currentDetail.DiscountSetByUser = false;
                    // Decides the final step: when true the line is flagged as an offer or
                    // discount, and when false its total discount is reset to zero.
                    bool hasCampaign = false;
                    bool existOtrherDetail = false;

                    if (afterQuantity > 0)
                    {
                        // Looks for another line of the same item, not removed and with no
                        // discount, that already holds exactly afterQuantity - 1 units. Example:
                        // with afterQuantity 3, a sibling line of 2 undiscounted units counts.
                        existOtrherDetail = _documentManager.CurrentDocument.Details.Any(x => x.Guid != currentDetail.Guid
                                                && x.ItemKeyId == currentDetail.ItemKeyId
                                                && x.State != DetailStateType.Removed && x.Quantity == (afterQuantity - 1)
                                                && x.DiscountPercent.TotalPercentage == 0);
                        // Split case. Example: Quantity 5 and afterQuantity 3 give newQty = (5 -
                        // 3) + 1 = 3, and this line keeps 3 - 1 = 2. A line of quantity 1, or one
                        // below the threshold, is never split.
                        if ((currentDetail.Quantity > 1 && currentDetail.Quantity >= afterQuantity && !existOtrherDetail) && beforeCommiting)
                        {
                            decimal newQty = (currentDetail.Quantity - afterQuantity) + 1;
                            // The quantity is reduced before cloning, so the clone's quantity is
                            // set explicitly next and this line's totals are recalculated with its
                            // smaller quantity at the UpdateDetailTotals call.
                            currentDetail.Quantity = afterQuantity - 1;
                            SalesDocumentDetail newDet = currentDetail.Clone(true, true, true);
                            newDet.Quantity = newQty;
                            newDet.State = DetailStateType.Edit;

                            UpdateDetailTotals(currentDetail, false, false);
                            // The reduced line is committed only if it is the one this manager is
                            // editing, so that Init can then load the new line without discarding
                            // the change.
                            if (currentDetail == _detail)
                            {
                                Commit(false, false, true);
                            }

                            Init(newDet, false, true);
                            // currentDetail now points at whatever Init made current, so the
                            // status flag and DiscountWasEvaluated set at the end go on that line,
                            // not on the reduced one.
                            currentDetail = _detail;

                            // The split-off part receives the plain campaign percentage or price,
                            // not the after values.
                            if (totalPercentage != 0)
                            {
                                SetTotalDiscountPercentage(newDet, totalPercentage, true, false);
                                hasCampaign = true;
                            }
                            else if (total != 0)
                            {
                                SetUnitPrice(newDet, total, true, true);
                                hasCampaign = true;
                            }

                            // If the current line is in the list, the new line is merged into a
                            // line that MustMergeDetail chooses, or inserted at that index, which
                            // places it before the current line. Otherwise it is appended with its
                            // Edit state unchanged.
                            int currentIndex = _documentManager.CurrentDocument.Details.IndexOf(currentDetail);
                            newDet.DocumentGuid = _documentManager.CurrentDocument.Guid;
                            if (currentIndex >= 0)
                            {
                                newDet.State = DetailStateType.New;
                                newDet.DiscountWasEvaluated = true;
                                if (MustMergeDetail(_documentManager.CurrentDocument.Details, newDet, out SalesDocumentDetail existingDetail))
                                {
                                    MergeDetails(newDet, existingDetail);
                                }
                                else
                                {
                                    _documentManager.CurrentDocument.Details.Insert(currentIndex, newDet);
                                }
                            }
                            else
                            {
                                _documentManager.CurrentDocument.Details.Add(newDet);
                            }

                            // Raised after the list has changed, whichever of the three paths was
                            // taken.
                            _documentManager.RefreshDetails(this, new EventArgs());
                        }
                        else if (existOtrherDetail)
                        {
                            if (afterTotalPercentage != 0)
                            {
                                SetTotalDiscountPercentage(currentDetail, afterTotalPercentage, true, false);
                                hasCampaign = true;
                            }
                            else if (afterTotal != 0)
                            {
                                SetUnitPrice(currentDetail, afterTotal, true, true);
                                hasCampaign = true;
                            }
                        }
                    }
                    else if (totalPercentage != 0)
                    {
                        SetTotalDiscountPercentage(currentDetail, totalPercentage, true, false);
                        hasCampaign = true;
                    }
                    else if (total != 0)
                    {
                        hasCampaign = true;
                        SetUnitPrice(currentDetail, total, true, true);
                    }

                    // If no non-zero value was found, the line's total discount is set to zero and
                    // the flag is cleared, which removes any earlier campaign discount from a line
                    // that no longer qualifies.
                    if (hasCampaign)
                    {
                        currentDetail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                        currentDetail.DiscountWasEvaluated = true;
                    }
                    else
                    {
                        currentDetail.DiscountWasEvaluated = false;
                        SetTotalDiscountPercentage(currentDetail, 0, true, false);
                        currentDetail.ResetStatus(RalnoRa.Utils.ObjectStatus.ItemOfferOrDiscount);
                    }
                }
            }
            // Returns what SetDiscountCampaign reported, even when hasCampaign stayed false and
            // the discount was cleared.
            return apply;
        }

        /// <summary>
        /// Uses the supplier data held by the document manager together with the line's own item
        /// and attributes.
        /// </summary>
        private int GetPriceLine(SalesDocumentDetail detail)
        {
            return GetPriceLine(detail.Item, _documentManager.ItemSupplierData, detail.ItemAttributes);
        }

        /// <summary>
        /// Sales always get a line of 1 or more. The customer's PriceLine is tried first, then the
        /// terminal default for the document type, then the item's active price table, then 1; each
        /// step runs only while the value is still 0 or less. Purchases get 0 for a fixed cost
        /// price and -2 otherwise, but only when a supplier record matches; with no match they get
        /// 0. Stock documents get -1, and any other document kind gets 0.
        /// </summary>
        internal int GetPriceLine(ItemBE item, List<ItemSupplier> itemSupplierData, List<ItemAttributeElement> itemAttributes)
        {
            int priceLine = 0;

            if (_documentManager.IsSale)
            {

                if (_documentManager.CurrentDocument.Entity != null)
                {
                    priceLine = _documentManager.CurrentDocument.Entity.PriceLine;
                }
                if (priceLine <= 0)
                {
                    DocDefaultsConfig dDConfig = IniFile.TerminalConfiguration.GetDocDefaultsConfig(_documentManager.CurrentDocument.Type);
                    if (dDConfig != null)
                    {
                        priceLine = dDConfig.PriceLine;
                    }
                }
                if (priceLine <= 0)
                {
                    // Only reached when neither the customer nor the terminal defaults gave a
                    // positive line.
                    priceLine = _priceTableManager.GetActivePriceTableId(item.KeyId);
                }
                if (priceLine <= 0)
                {
                    priceLine = 1;
                }
            }
            else if (_documentManager.IsPurchase)
            {
                // GetItemSupplier returns null when the list is null or empty, so a purchase with
                // no supplier data falls back to 0.
                ItemSupplier itemSupplier = GetItemSupplier(item, itemSupplierData, itemAttributes);

                if (itemSupplier != null)
                {
                    priceLine = item.FixedCostPrice ? 0 : -2;
                }
            }
            else if (_documentManager.IsStock)
            {
                priceLine = -1;
            }

            return priceLine;
        }

        /// <summary>
        /// The first match by SupplierItemId is case-insensitive and ignores attributes. Only if
        /// that finds nothing is a record with the same item key and the same attribute key used.
        /// Returns null outside purchases or when the list is null or empty.
        /// </summary>
        private ItemSupplier GetItemSupplier(ItemBE item, List<ItemSupplier> itemSupplierData, List<ItemAttributeElement> itemAttributes)
        {
            if (_documentManager.IsPurchase && itemSupplierData != null && itemSupplierData.Count > 0)
            {
                ItemSupplier supplierFound = null;

                supplierFound = itemSupplierData.Find(x => x.SupplierItemId.Equals(item.SupplierItemId, StringComparison.InvariantCultureIgnoreCase));
                if (supplierFound == null)
                {
                    supplierFound = itemSupplierData.Find(x => x.ItemId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase)
                        && x.AttributeKey == ItemAttributeElement.GetKey(itemAttributes));
                }

                return supplierFound;
            }

            return null;
        }

        /// <summary>
        /// Recomputes the price of any line from scratch. Prices include tax only when the line is
        /// tax-included, its default tax rate is non-zero and the document is not a stock document.
        /// Attribute prices are used only on sales lines that have attributes.
        /// </summary>
        public void ResetPrice(SalesDocumentDetail detail)
        {
            ItemSupplier itemSupplier = null;
            ItemBE item = detail.Item;
            bool taxIncludedPrice = detail.IsTaxIncluded && detail.DefaultTaxRate != 0 && !_documentManager.IsStock;
            bool useAttributePrice = _documentManager.IsSale && detail.HasAttributes();

            if (_documentManager.IsPurchase)
            {
                // The supplier key, its new flag and the warning are cleared first, so nothing
                // from a previous item survives when no supplier matches.
                detail.SupplierItemKeyId = null;
                detail.IsNewSupplierItemKeyId = false;
                detail.Warning = null;
                if (_documentManager.ItemSupplierData != null)
                {
                    // Candidates must match the item key case-insensitively and also the line's
                    // attribute key. Among them, the one whose SupplierItemId equals the item's is
                    // preferred.
                    List<ItemSupplier> itemSuppliersFounds = _documentManager.ItemSupplierData.FindAll(x => x.ItemId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase)
                              && x.AttributeKey == ItemAttributeElement.GetKey(detail.ItemAttributes));

                    itemSupplier = itemSuppliersFounds?.Find(x => x.SupplierItemId.Equals(item.SupplierItemId, StringComparison.InvariantCultureIgnoreCase));
                    if (itemSupplier == null)
                    {
                        // The fallback uses the same predicate over the full list, so it returns
                        // the first candidate from the search above, or null when there are none.
                        itemSupplier = _documentManager.ItemSupplierData.Find(x => x.ItemId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase)
                               && x.AttributeKey == ItemAttributeElement.GetKey(detail.ItemAttributes));
                    }

                    // When there are no candidates at all and the document has a real entity (not
                    // blank and not "0"), the line gets a translated warning instead of a supplier
                    // key.
                    if (itemSupplier != null)
                    {
                        detail.SupplierItemKeyId = itemSupplier.SupplierItemId;
                        detail.IsNewSupplierItemKeyId = false;
                    }
                    else if (itemSuppliersFounds != null && itemSuppliersFounds.Count == 0 && !String.IsNullOrWhiteSpace(_documentManager.CurrentDocument.EntityId)
                            && _documentManager.CurrentDocument.EntityId != "0")
                    {
                        //Não encontra o produto/fornecedor selecionado
                        detail.Warning = Language.Translate(40900);
                    }
                }
            }

            // itemSupplier stays null for sales and stock documents, and for purchases without
            // supplier data.
            SetPrice(detail, taxIncludedPrice, useAttributePrice, itemSupplier);
        }

        /// <summary>
        /// SetPrice and SetDiscountPercentage1..3 take only a value and no detail, so detail only
        /// supplies the inputs to the pricing routines. The return value is whatever the chosen
        /// routine's final SetPrice call returns.
        /// </summary>
        private bool SetPrice(SalesDocumentDetail detail, bool taxIncludedPrice, bool useAttributePrice, ItemSupplier itemSupplier = null)
        {
            int priceLineId = GetPriceLine(detail);
            if (priceLineId == -2 || priceLineId == 0) // Provider or parent line
            {
                return SetPriceForPurchaseAndSupplier(detail, taxIncludedPrice, itemSupplier, priceLineId);
            }
            else if (priceLineId == -1) // Stock Request
            {
                return SetPriceForStock(detail);
            }
            else
            {
                return SetPriceForSale(detail, taxIncludedPrice, useAttributePrice, priceLineId);
            }
        }

        private bool SetPriceForSale(SalesDocumentDetail detail, bool taxIncludedPrice, bool useAttributePrice, int priceLineId)
        {
            CommonStructures.Price retailPrice;

            if (useAttributePrice && priceLineId >= 1 && priceLineId <= 5)
            {
                retailPrice = detail.AttributesInfo.GetPrice(priceLineId);
                // The attribute path returns before the price table is read, so no table discounts
                // are applied.
                return SetPrice(retailPrice.GetPrice(taxIncludedPrice));
            }

            var result = _priceTableManager.GetPriceAndDiscounts(priceLineId, detail.ItemKeyId);

            // Discounts are copied only when their total is non-zero, so a table entry without
            // discounts leaves the line's existing percentages as they were.
            if (result.Discounts.TotalPercentage != 0)
            {
                SetDiscountPercentage1(result.Discounts.Percentage1);
                SetDiscountPercentage2(result.Discounts.Percentage2);
                SetDiscountPercentage3(result.Discounts.Percentage3);
            }

            retailPrice = result.Prices;
            return SetPrice(retailPrice.GetPrice(taxIncludedPrice));
        }

        /// <summary>
        /// The stock average cost is preferred; the item's PurchaseNetPrice is used when no stock
        /// information is present or the average cost is zero. The tax-included setting plays no
        /// part here.
        /// </summary>
        private bool SetPriceForStock(SalesDocumentDetail detail)
        {
            if (detail.CurrentStock != null)
            {
                if (detail.CurrentStock.AverageCostPrice != 0)
                {
                    return SetPrice(detail.CurrentStock.AverageCostPrice);
                }
                else
                {
                    return SetPrice(detail.Item.PurchaseNetPrice);
                }
            }
            else
            {
                return SetPrice(detail.Item.PurchaseNetPrice);
            }
        }

        /// <summary>
        /// The item's own purchase price is used when no supplier matched or when the price line is
        /// 0, which includes fixed-cost items whose supplier did match; in that case the supplier
        /// discounts are not applied. Otherwise the three supplier discounts are set and then its
        /// retail or net price, depending on whether prices include tax.
        /// </summary>
        private bool SetPriceForPurchaseAndSupplier(SalesDocumentDetail detail, bool taxIncludedPrice, ItemSupplier itemSupplier, int priceLine)
        {
            if (itemSupplier == null || priceLine == 0) //Parent line
            {
                if (taxIncludedPrice)
                {
                    return SetPrice(detail.Item.PurchasePrice);
                }
                else
                {
                    return SetPrice(detail.Item.PurchaseNetPrice);
                }
            }
            else
            {
                SetDiscountPercentage1(itemSupplier.Discount1);
                SetDiscountPercentage2(itemSupplier.Discount2);
                SetDiscountPercentage3(itemSupplier.Discount3);
                if (taxIncludedPrice)
                {
                    return SetPrice(itemSupplier.RetailPrice);
                }
                else
                {
                    return SetPrice(itemSupplier.NetPrice);
                }
            }
        }

        /// <summary>
        /// Collects at most one error, because every check after the switch requires error to still
        /// be null. Some item types are always refused. Eco tax items are allowed only on
        /// purchases, advances only outside bulk operations, and contracts and cash in/out only on
        /// sales. The error text is prefixed with the upper-cased item key where the code adds it.
        /// </summary>
        private FunctionResponse ValidItemType(ItemBE item, bool isBulkOperation)
        {
            FunctionResponse result = new FunctionResponse(true);
            ItemType itemType = (ItemType)item.ItemType;
            string error = null;
            switch (itemType)
            {
                case ItemType.Complement:
                case ItemType.Menu:
                case ItemType.Pizza:
                case ItemType.PizzaSubtitle:
                case ItemType.ComplementScreen:
                case ItemType.Fractionated:
                case (ItemType)ItemTypeEnum.Promotion:
                    error = item.KeyId.ToUpper() + Language.Translate(40901);
                    break;
                case ItemType.EcoTax:
                    if (!_documentManager.IsPurchase)
                    {
                        error = item.KeyId.ToUpper() + Language.Translate(40902);
                    }
                    break;
                case ItemType.Advance:
                    if (isBulkOperation)
                    {
                        error = item.KeyId.ToUpper() + Language.Translate(40903);
                    }
                    break;
                case ItemType.TaxFreeSurety:
                    error = Language.Translate(40906);
                    break;
                case ItemType.Contract:
                    if (!_documentManager.IsSale)
                    {
                        error = Language.Translate(40907);
                    }
                    break;
                case ItemType.CashIn:
                case ItemType.CashOut:
                    if (!_documentManager.IsSale)
                    {
                        error = Language.Translate(47066, new string[]{
                            Language.Translate(10169)
                        });
                    }
                    break;
            }
            // On documents whose InvoiceType is "CAS", every item type other than cash in/out is
            // refused, including types that passed the switch.
            if (error == null && itemType != ItemType.CashIn && itemType != ItemType.CashOut
                && _documentManager.CurrentDocument?.InvoiceType == "CAS")
            {
                error = Language.Translate(46969);
            }
            // Only composites with CompositeType None are checked. In bulk operations they need a
            // closed composition. Outside bulk operations, or in bulk when the composition is
            // closed, they are refused on any document that is not a sale.
            if (error == null && itemType == ItemType.Composite)
            {
                if (isBulkOperation && item.CompositeType == CompositeType.None && !item.HasClosedComposition())
                {
                    error = item.KeyId.ToUpper() + Language.Translate(40904);
                }
                else if (item.CompositeType == CompositeType.None && !_documentManager.IsSale)
                {
                    error = Language.Translate(40905);
                }
            }
            if (error != null)
            {
                result.AppendError(error);
            }
            return result;
        }

        /// <summary>
        /// Uses the default flags, as a non-scale entry.
        /// </summary>
        public bool SetItemID(string itemId)
        {
            return SetItemID(itemId, false);
        }

        private bool SetItemID(string itemId, bool fromScale)
        {
            // Validation, stock update and resetting child lines are always requested; fromScale
            // is added only for scale input.
            var flags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;
            if (fromScale)
            {
                flags |= ItemDetailAdditionFlags.fromScale;
            }
            return SetItemID(itemId, flags);
        }

        /// <summary>
        /// Resolution order: a key lookup without barcode search; if that fails, the text is parsed
        /// as a generated barcode and the barcode path's result is returned directly. If neither
        /// works, a default item is auto-created when the document manager allows it; otherwise the
        /// method returns false.
        /// </summary>
        public bool SetItemID(string itemId, ItemDetailAdditionFlags flags)
        {
            // The warning is cleared first so that one left by the previous item is not shown for
            // the new one.
            _detail.Warning = null;
            string attributesKey = null;
            ItemBE item = HandleItemKeyId(itemId, ref attributesKey, false);
            if (item == null)
            {
                ItemBarcodeBE barcode = BarcodeGenerator.ParseBarcode(itemId);
                if (barcode != null)
                {
                    return HandleItemBarcode(barcode, flags);
                }
            }

            if (item != null)
            {
                _detail.ResetStatus(ObjectStatus.NewItem);
                // The attribute key filled in by the lookup is decoded into attribute elements for
                // SetItem. Errors are shown only when CanDisplayMessages allows it, but Success is
                // returned either way.
                FunctionResponse result = SetItem(item, ItemAttributeElement.FromKey(attributesKey), flags);

                if (result.ErrorList.Count > 0)
                {
                    result.ShowErrorMessage(this.CanDisplayMessages);
                }

                return result.Success;
            }
            else if (_documentManager.AllowItemAutoCreation)
            {
                return HandleKeyIdForNewItem(itemId, flags);
            }

            return false;
        }

        /// <summary>
        /// If the line already holds an auto-created item, only its key is replaced (upper-cased)
        /// and true is returned without calling SetItem again. Otherwise a default item keyed with
        /// the text as typed is created, the line is marked NewItem, and SetItem's success is
        /// returned.
        /// </summary>
        private bool HandleKeyIdForNewItem(string itemId, ItemDetailAdditionFlags flags)
        {
            if (_detail.ObjectStatus.HasFlag(ObjectStatus.NewItem))
            {
                _detail.Item.KeyId = itemId?.ToUpper();
            }
            else
            {
                ItemBE itemDefAux = _documentManager.NewDefaultItem();
                itemDefAux.KeyId = itemId;
                _detail.SetStatus(ObjectStatus.NewItem);
                return SetItem(itemDefAux, null, flags).Success;
            }

            return true;
        }

        /// <summary>
        /// "=" produces a comment item built in memory without any lookup. Any other text goes to
        /// FindItem, and the attribute key it finds is discarded.
        /// </summary>
        public ItemBE HandleItemKeyId(string itemId, bool searchBarcode = true, ImportDetailsExtraArgs importDetailsExtraArgs = null)
        {
            ItemBE item;

            if (itemId == "=")
            {
                item = new ItemBE { ItemType = (byte)ItemType.comment, KeyId = "=" };
            }
            else
            {
                string attributesKey = null;
                item = FindItem(itemId, searchBarcode, true, ref attributesKey, importDetailsExtraArgs);
            }

            return item;
        }

        /// <summary>
        /// Same as the overload above, but the attribute key found by FindItem is returned to the
        /// caller, and the "=" comment item is created with stock control off.
        /// </summary>
        public ItemBE HandleItemKeyId(string itemId, ref string attributesKey, bool searchBarcode = true, ImportDetailsExtraArgs importDetailsExtraArgs = null)
        {
            ItemBE item;

            if (itemId == "=")
            {
                item = new ItemBE { ItemType = (byte)ItemType.comment, KeyId = "=", StockControl = false };
            }
            else
            {
                item = FindItem(itemId, searchBarcode, true, ref attributesKey, importDetailsExtraArgs);
            }

            return item;
        }

        /// <summary>
        /// A null group is ignored, and the method returns true in every case. PropertyChanged is
        /// raised by hand after the group is assigned.
        /// </summary>
        public bool SetItemGroup(ItemGroupBE itemGroup)
        {
            if (itemGroup != null)
            {
                _detail.ItemGroup = itemGroup;
                _detail.RaisePropertyChanged(nameof(_detail.ItemGroup));
            }
            return true;
        }

        /// <summary>
        /// Returns false for 0 or for an id not in the global employee list. An unchanged id
        /// returns true without any work. A real change stores the id and recalculates the line's
        /// commission.
        /// </summary>
        public bool SetUserId(int userId)
        {
            if (userId == 0)
            {
                return false;
            }
            else if (_detail.UserId != userId)
            {
                UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == userId);
                if (user == null)
                {
                    return false;
                }
                _detail.UserId = userId;
                UpdateDetailCommission(_detail);
            }

            return true;
        }
        /// <summary>
        /// Uses the same checks as SetUserId, but changing the closing user does not recalculate
        /// commission.
        /// </summary>
        public bool SetCloseUserId(int userId)
        {
            if (userId == 0)
            {
                return false;
            }
            else if (_detail.CloseUserId != userId)
            {
                UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == userId);
                if (user == null)
                {
                    return false;
                }

                _detail.CloseUserId = userId;
            }

            return true;
        }

        /// <summary>
        /// The three measure values always come from the item. The descriptions and formula are
        /// filled in only when the item has an ItemUnit; otherwise the formula stays empty and
        /// ApplyItemMeasures does not change the quantity.
        /// </summary>
        private ItemMeasures GetMeasureFromItem(ItemBE item)
        {
            ItemMeasures measures = new ItemMeasures
            {
                Measure1 = item.Measure1,
                Measure2 = item.Measure2,
                Measure3 = item.Measure3
            };

            if (item.ItemUnit != null)
            {
                measures.Measure1Description = item.ItemUnit.Measures.Measure1Description;
                measures.Measure2Description = item.ItemUnit.Measures.Measure2Description;
                measures.Measure3Description = item.ItemUnit.Measures.Measure3Description;
                measures.Formula = item.ItemUnit.Measures.Formula;
            }

            return measures;
        }

        /// <summary>
        /// When a formula exists, the new quantity is the formula's value times the current
        /// quantity, rounded away from zero to the document's quantity decimals. Example: a formula
        /// worth 3 and a quantity of 4 give 12; with 2 decimals, 1.125 becomes 1.13. A formula with
        /// no value, or a quantity of 0 or less, sets the quantity to 0. The measures are stored on
        /// the line whether or not there is a formula.
        /// </summary>
        private void ApplyItemMeasures()
        {
            ItemMeasures measures = GetMeasureFromItem(_detail.Item);
            if (!String.IsNullOrWhiteSpace(measures.Formula))
            {
                ExpressionEvaluator expEvaluator = new ExpressionEvaluator(measures.Formula)
                {
                    Parameters = {
                    ["Measure1"] = (double)measures.Measure1,
                    ["Measure2"] = (double)measures.Measure2,
                    ["Measure3"] = (double)measures.Measure3
                }
                };
                var result = expEvaluator.GetValue();
                decimal finalResult = result.HasValue && _detail.Quantity > 0 ? (decimal)result.Value * _detail.Quantity : 0;
                finalResult = Math.Round(finalResult, this._documentManager.DefaultQuantityDecimalPlaces(), MidpointRounding.AwayFromZero);
                SetQuantity(finalResult, true, true);
            }
            _detail.ItemMeasure = measures;
        }

        /// <summary>
        /// If nobody handles RequestAdvancementDocumentIdentifier, the method returns the
        /// successful usage check without appending anything.
        /// </summary>
        private FunctionResponse HandleAdvancementItem(ItemBE item)
        {
            FunctionResponse result = this.CheckAdvancementUsage();

            if (result.Success)
            {
                if (this.RequestAdvancementDocumentIdentifier != null)
                {
                    // Set to false before the event is raised, so a cancelled request or one with
                    // no document selected ends as a failure.
                    result.Success = false;
                    AdvancementDocumentIdentifierRequestEventArgs e = new AdvancementDocumentIdentifierRequestEventArgs()
                    {
                        EntityKeyId = this._documentManager.CurrentDocument.EntityId
                    };
                    this.RequestAdvancementDocumentIdentifier(this, e);
                    if (!e.Cancel && e.AdvancementDocument != null)
                    {
                        result = this.AppendAdvancement(item, e.AdvancementDocument);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns _detail into an advancement line for doc, but only when
        /// CheckAdvancementDocSettings passes; otherwise the line is left untouched and the failed
        /// check is returned.
        /// </summary>
        public FunctionResponse AppendAdvancement(ItemBE item, ItemTransactionDocument doc)
        {
            SalesDocumentProvider sdProvider = new SalesDocumentProvider(_currentDb);

            // The totals are read from the object passed in, before doc is replaced by the copy
            // reloaded by Guid from the database, which is then used for every other check and
            // field.
            decimal totalNetAmount = doc.TotalNetAmount;
            decimal totalAmount = doc.TotalAmount;

            doc = sdProvider.Get<SalesDocument>(doc.Guid);

            FunctionResponse check = this.CheckAdvancementDocSettings(doc);

            if (check.Success)
            {
                _detail.ItemKeyId = item.KeyId;
                _detail.Item = item.Clone();
                _detail.Description = string.Format(Language.Translate(40908), doc.DocumentIdentifier, doc.CreateDate.ToShortDateString());
                _detail.StockFlow = StockFlow.none;
                _detail.Price = new CommonStructures.Price();
                _detail.LastCostPrice = 0;
                _detail.AverageCostPrice = 0;
                _detail.ItemGroup = new ItemGroupBE();
                // CheckAdvancementDocSettings refuses more than one tax, so Taxes[0] is the only
                // tax; when there is none, the item's first tax code is used.
                if (doc.Taxes.Count == 0)
                {
                    SetTaxCodeId(item.Tax1);
                }
                else
                {
                    _detail.TaxValue = doc.Taxes[0];
                }
                _detail.MaxNetAmount = totalNetAmount;
                if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
                {
                    SetTaxIncludedPrice(totalAmount);
                }
                else
                {
                    SetNetPrice(totalNetAmount);
                }

                // The quantity is assigned directly, not through SetQuantity, so none of that
                // method's checks or recalculations run.
                _detail.Quantity = -1;

                // The same reference object is added to both the document and the line.
                // CheckAdvancementDocSettings looks for it on the document to refuse a second use
                // of the same origin.
                var dr = new DocumentReferenceBE
                {
                    RelationType = DocumentRelationType.Advancement,
                    OriginDocIdentifier = new DocumentIdentifier(doc.TypeEntity, doc.Series, doc.Number),
                    OriginDocumentGuid = doc.Guid,
                    DestinationBodyGuid = _detail.Guid,
                    DestinationDocumentGuid = _documentManager.CurrentDocument.Guid,
                    DestinationDocIdentifier = new DocumentIdentifier(_documentManager.CurrentDocument.TypeEntity, _documentManager.CurrentDocument.Series, _documentManager.CurrentDocument.Number),
                    Quantity = 1,
                };
                _documentManager.CurrentDocument.DocumentReferences.Add(dr);

                _detail.DetailReferences.Add(dr);
            }

            return check;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so at most one error is returned: the
        /// document must be a sale, of a fiscal sale type, not itself an advancement, and have an
        /// entity other than blank or "0".
        /// </summary>
        internal FunctionResponse CheckAdvancementUsage()
        {
            FunctionResponse response = new FunctionResponse(true);

            if (!_documentManager.IsSale)
            {
                response.ErrorList.Add(Language.Translate(40909));
                response.Success = false;
            }
            else if (!_documentManager.CurrentDocument.TypeEntity.IsFiscalSaleDocument())
            {
                response.ErrorList.Add(Language.Translate(40910));
                response.Success = false;
            }
            else if (_documentManager.CurrentDocument.TypeEntity.IsAdvancement)
            {
                response.ErrorList.Add(Language.Translate(40911));
                response.Success = false;
            }
            else if (String.IsNullOrWhiteSpace(_documentManager.CurrentDocument.EntityId)
                || _documentManager.CurrentDocument.EntityId == "0")
            {
                response.ErrorList.Add(Language.Translate(40912));
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// Unlike CheckAdvancementUsage, all three checks run, so errors add up: more than one tax,
        /// an origin already referenced by the current document, and an entity different from the
        /// current document's (compared case-insensitively).
        /// </summary>
        private FunctionResponse CheckAdvancementDocSettings(ItemTransactionDocument document)
        {
            FunctionResponse response = new FunctionResponse(true);

            if (document.Taxes.Count > 1)
            {
                response.ErrorList.Add(Language.Translate(40913));
                response.Success = false;
            }
            if (_documentManager.CurrentDocument.DocumentReferences != null && _documentManager.CurrentDocument.DocumentReferences.Count > 0 && _documentManager.CurrentDocument.DocumentReferences.FirstOrDefault(x => x.OriginDocumentGuid == document.Guid) != null)
            {
                response.ErrorList.Add(Language.Translate(40914));
                response.Success = false;
            }
            if (!document.EntityId.Equals(_documentManager.CurrentDocument.EntityId, StringComparison.InvariantCultureIgnoreCase))
            {
                response.ErrorList.Add(Language.Translate(40915));
                response.Success = false;
            }

            return response;
        }

        /// <summary>
        /// The previous item key is saved before SetItem replaces it, because HandleBarcodeType
        /// uses it to decide whether the barcode's quantity applies. If SetItem fails, false is
        /// returned before any barcode data is applied.
        /// </summary>
        private bool HandleItemBarcode(ItemBarcodeBE barcode, ItemDetailAdditionFlags flags)
        {
            string oldItemKeyId = _detail.ItemKeyId;
            string attributesKey = barcode.ItemAttributeCode;

            ItemBE item = FindItem(barcode.ItemKeyId, false, false, ref attributesKey);
            List<ItemAttributeElement> attrElements = ItemAttributeElement.FromKey(attributesKey);

            // Weight barcodes already carry the quantity, so the scale is not asked for one.
            if (barcode.BarcodeType == BarcodeType.Weigh)
            {
                flags |= ItemDetailAdditionFlags.NotUseScales;
            }

            _detail.ResetStatus(ObjectStatus.NewItem);
            if (!SetItem(item, attrElements, flags).Success)
            {
                return false;
            }

            // The barcode description is appended unless the line's description already starts
            // with it (compared case-insensitively), so scanning the same barcode again does not
            // repeat it.
            if (barcode.Description != null && !_detail.Description.StartsWith(barcode.Description, StringComparison.InvariantCultureIgnoreCase))
            {
                _detail.Description += " " + barcode.Description;
            }

            if (!barcode.UseItemPrice)
            {
                if (_documentManager.IsSale)
                {
                    SetTaxIncludedPrice(barcode.RetailPrice);
                }
            }

            bool result = HandleBarcodeType(barcode, item, oldItemKeyId);

            // Raised whether or not the type-specific step succeeded.
            OnUpdateCurrentDetail();

            return result;
        }

        /// <summary>
        /// Returns the result of the type-specific setter, or true when there is nothing to set. In
        /// the default case, the barcode quantity is applied only when it is not 1 and the item
        /// differs from the one the line held before.
        /// </summary>
        private bool HandleBarcodeType(ItemBarcodeBE barcode, ItemBE item, string itemKeyId)
        {
            bool result = true;
            switch (barcode.BarcodeType)
            {
                case BarcodeType.Price:
                    result = this.SetPrice(barcode.RetailPrice);
                    break;
                // Example: a barcode weight of 0.5 on a line of quantity 3 sets 1.5; on a new line
                // with quantity 0 it sets 0.5.
                case BarcodeType.Weigh:
                    if (this._detail.Quantity > 0)
                        result = this.SetQuantity(barcode.Quantity * this._detail.Quantity, true, false, false, true, true);
                    else
                        result = this.SetQuantity(barcode.Quantity, true, false, false, true, true); //if this._detail.Quantity is zero, means the barcode is for the first time of use and the quantity is not yet set
                    break;
                case BarcodeType.Value:
                    result = this.SetTotalAmount(item, barcode.RetailPrice);
                    break;
                case BarcodeType.Attribute:
                    result = this.SetItemAttributes(barcode.Attributes, false);
                    break;
                case BarcodeType.ItemIssue:
                    // If the issue is set and the document is a sale, the first issue's retail
                    // price is used when it is positive, and the barcode's retail price otherwise.
                    result = this.SetItemIssue(barcode.IssueId);
                    if (result && this._documentManager.IsSale)
                    {
                        this.SetTaxIncludedPrice(this._detail.ItemIssues[0].RetailPrice > 0 ? this._detail.ItemIssues[0].RetailPrice : barcode.RetailPrice);
                    }
                    break;
                // Example: a barcode quantity of 6 on a line already holding 2 of a different item
                // sets 12.
                default:
                    if (barcode.Quantity != 1)
                    {
                        if (itemKeyId == null || !itemKeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (this._detail.Quantity > 0)
                                result = this.SetQuantity(barcode.Quantity * this._detail.Quantity, true, false, false, true, false);
                            else
                                result = this.SetQuantity(barcode.Quantity, true, false, false, true, false); //if this._detail.Quantity is zero, means the barcode is for the first time of use and the quantity is not yet set
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Nothing happens when the event has no subscribers.
        /// </summary>
        public void OnUpdateCurrentDetail()
        {
            this.UpdateCurrentDetail?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Works out a quantity from a total amount. The price line comes only from the customer,
        /// or is 1 for sales; other documents use 0 and so divide by PurchasePrice. Lines above 5
        /// use RetailPrice1. Example: a total of 9 with RetailPrice2 = 3 gives a quantity of 3.
        /// </summary>
        private bool SetTotalAmount(ItemBE item, decimal total)
        {
            int priceLineId = 0;
            if (_documentManager.IsSale)
            {
                if (_documentManager.CurrentDocument.Entity != null)
                {
                    priceLineId = _documentManager.CurrentDocument.Entity.PriceLine;
                }
                if (priceLineId == 0)
                {
                    priceLineId = 1;
                }
            }
            decimal quantity = 1;

            try
            {
                switch (priceLineId)
                {
                    case 0:
                        quantity = total / item.PurchasePrice;
                        break;
                    case 1:
                        quantity = total / item.RetailPrice1;
                        break;
                    case 2:
                        quantity = total / item.RetailPrice2;
                        break;
                    case 3:
                        quantity = total / item.RetailPrice3;
                        break;
                    case 4:
                        quantity = total / item.RetailPrice4;
                        break;
                    case 5:
                        quantity = total / item.RetailPrice5;
                        break;
                    default:
                        quantity = total / item.RetailPrice1;
                        break;
                }
            }
            catch (DivideByZeroException)
            {
                // Decimal division by a zero price throws, so the total becomes the unit price and
                // the quantity stays at 1.
                SetPrice(total);
            }

            return SetQuantity(quantity, true, false, false, true, true);
        }

        /// <summary>
        /// Empty or whitespace-only text is refused. The text is trimmed, and it is written to the
        /// line only when SetProperty reports a change under the name
        /// "CurrentDetail.Item.Description"; otherwise false is returned.
        /// </summary>
        public bool SetItemDescription(string itemDescription)
        {
            if (string.IsNullOrEmpty(itemDescription) || string.IsNullOrEmpty(itemDescription.Trim()))
            {
                return false;
            }

            itemDescription = itemDescription.Trim();

            string oldDescription = _detail.Description;

            if (SetProperty(ref oldDescription, itemDescription, nameof(CurrentDetail) + "." + nameof(_detail.Item) + "." + nameof(_detail.Description)))
            {
                _detail.Description = oldDescription;
                return true;
            }

            return false;
        }

        /// <summary>
        /// validateStock and force are passed through, with the fixed values true, false and true
        /// between them.
        /// </summary>
        public bool SetQuantity(decimal quantity, bool validateStock = true, bool force = true)
        {
            return this.SetQuantity(quantity, validateStock, true, false, true, force);
        }

        /// <summary>
        /// The quantity of a line brought in from another document (the document reference
        /// screen): as the overload above, with the discount recalculation and the components'
        /// quantities as asked. Setting a quantity here retrieves no batches and offers no
        /// selectable components, so retrieveBatchesLike, generateBatchesWarningMessage and
        /// ignoreSelectableComponents have nothing to act on.
        /// </summary>
        public bool SetQuantity(decimal quantity, bool calcDiscount, bool retrieveBatchesLike, bool propagateComponentChanges, bool generateBatchesWarningMessage, bool ignoreSelectableComponents)
        {
            // calcDiscount and propagateComponentChanges fill the last two positions of the
            // eight-argument overload, after the fixed values true, true, false, true, true.
            return this.SetQuantity(quantity, true, true, false, true, true, calcDiscount, propagateComponentChanges);
        }

        #endregion
    }
}
