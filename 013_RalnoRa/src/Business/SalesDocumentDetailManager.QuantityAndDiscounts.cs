/*
 * Edits one sales line held in _detail: its quantity, volume count, item attributes, batches,
 * serial numbers, measures, price, tax and discounts. Most setters first pass the new value
 * through SetProperty to detect a change, then write it to the line and recompute totals through
 * UpdateTotals, UpdateDetailTotals or the price setters. A quantity change spreads outward: the
 * discount is recalculated, reference quantities are capped, eco-tax child lines, components and
 * issues are resynced, stock is validated and campaigns may be reapplied. Discount state is shared
 * through the _discountAmountSet flag, which SetDiscountAmount sets, SetTotalDiscountPercentage
 * clears and SetQuantity reads to decide whether to keep the amount or the percentage. The three
 * partial discount percentages are combined and always applied through SetTotalDiscountPercentage,
 * which checks the range and the employee's maximum discount.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

namespace RalnoRa.Business
{
    public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
    {
        /// <summary>
        /// Defines the Quantity field on the detail; without calcDiscount the line's discount is
        /// not recalculated for the new quantity, without propagateComponentChanges its
        /// components keep their quantities.
        /// </summary>
        public bool SetQuantity(decimal quantity, bool validateStock, bool checkWeightCalcMode, bool fromScale,
            bool checkReferences = true, bool force = false, bool calcDiscount = true, bool propagateComponentChanges = true)
        {
            // oldV goes by ref into SetProperty and, after a true result, is the value written to
            // _detail.Quantity; oldTotalV keeps the quantity from before the call so it can be
            // restored when the weight calculation request is not handled.
            decimal oldV = _detail.Quantity; //Saves oldValue on case of failure
            decimal oldTotalV = _detail.Quantity; //Saves oldValue on case of failure

            // A negative quantity is accepted only when AllowNegativeQuantity allows it for this
            // line, and zero only on count or inventory document types; otherwise the method
            // returns false before anything on the line changes.
            if (quantity < 0)
            {
                if (!AllowNegativeQuantity(_detail))
                    return false;
            }
            else if (quantity == 0)
            {
                if (_documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.count &&
                    _documentManager.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.inventory)
                    return false;
            }

            //Check if decreasing quantity on a document that is ToConvert
            if (checkReferences && _detail.DetailReferences != null && _detail.DetailReferences.Count > 0)
            {
                // Rectifying fiscal documents are checked against their ReferenceOrigin relations,
                // all other documents against their Conversion relations.
                DocumentRelationType relType = DocumentRelationType.Conversion;

                if (_documentManager.CurrentDocument.TypeEntity.IsRectifyingFiscalDocument())
                    relType = DocumentRelationType.ReferenceOrigin;

                // Only references that point at this line and have the chosen relation type are
                // counted; for example, two matching references of 3 and 2 give a limit of 5.
                var totalReferenceQtt = _detail.DetailReferences
                    .Sum(x => x.DestinationBodyGuid == _detail.Guid && x.RelationType == relType ? x.Quantity : 0);

                // Only the ReferenceOrigin case is blocked here: with a limit of 5, a requested 6
                // shows a warning when messages may be shown and returns false. A zero total means
                // no limit applies.
                if (quantity > totalReferenceQtt && totalReferenceQtt > 0 && relType == DocumentRelationType.ReferenceOrigin)
                {
                    if (CanDisplayMessages)
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, 
                            Language.Translate(36291), Language.Translate(36292));

                    return false;
                }
            }

            // force runs the whole recalculation even when SetProperty reports no change in
            // quantity.
            if (SetProperty(ref oldV, quantity, "CurrentDetail.Quantity") || force)
            {
                // The per-unit discount is taken before the quantity is overwritten, so it
                // reflects the old quantity: a discount amount of 10 on quantity 4 gives 2.5 per
                // unit. A zero quantity leaves it at 0 and avoids a division by zero.
                decimal oldDiscountAmount = 0;
                if (_detail.Quantity != 0)
                    oldDiscountAmount = _detail.DiscountAmount / _detail.Quantity;

                _detail.Quantity = oldV;

                // For normal items whose quantity is not counted directly, a subscriber to
                // ItemTotalQuantityRequest works out the total quantity and volume count; with no
                // subscriber, the quantity stays as requested.
                if (checkWeightCalcMode)
                {
                    if (_detail.Item.ItemType == (int)ItemType.Normal && _detail.Item.QuantityCalcMode != QuantityCalcMode.Quantity)
                    {
                        if (ItemTotalQuantityRequest != null)
                        {
                            var totalQuantityARgs = new ItemTotalQuantityEventArgs(_detail,
                                ItemTotalQuantityEventArgs.ChangedFields.QuantityField);

                            ItemTotalQuantityRequest.Invoke(this, totalQuantityARgs);

                            // A handled request replaces the quantity with the computed total. An
                            // unhandled one restores the previous quantity and fails the whole
                            // call.
                            if (totalQuantityARgs.Handled)
                            {
                                _detail.Quantity = totalQuantityARgs.TotalQuantity;
                                _detail.VolumeCount = totalQuantityARgs.VolumeCount;
                                OnUpdateCurrentDetail();
                            }
                            else
                            {
                                // Process is not handled - reset detail quantity
                                _detail.Quantity = oldTotalV;
                                return false;
                            }
                        }
                    }
                }

                // When the amount was set directly, it grows with the quantity: 2.5 per unit at a
                // new quantity of 6 becomes 15. Otherwise the total percentage is reapplied to the
                // new totals. A line with no discount only needs its totals refreshed.
                if (calcDiscount && _detail.DiscountPercent.TotalPercentage > 0)
                {
                    if (_discountAmountSet)
                        SetDiscountAmount(oldDiscountAmount * _detail.Quantity);
                    else
                        SetTotalDiscountPercentage(_detail, _detail.DiscountPercent.TotalPercentage, true, false);
                }
                else
                {
                    UpdateTotals();
                }

                AdvancedDiscountDetailSetup();

                // Each matching Conversion or ReferenceOrigin reference takes the requested
                // quantity, capped at its OriginalQuantity. For example, with an original of 5, a
                // request of 7 stores 5 and a request of 3 stores 3. The quantity argument is used
                // here, not a total computed by the weight request.
                if (!(_detail.DetailReferences == null) && _detail.DetailReferences.Count > 0)
                {
                    foreach (var reference in _detail.DetailReferences)
                    {
                        if ((reference.RelationType == DocumentRelationType.Conversion ||
                            reference.RelationType == DocumentRelationType.ReferenceOrigin))
                        {
                            if (reference.DestinationBodyGuid == _detail.Guid)
                            {
                                if (quantity <= reference.OriginalQuantity)
                                    reference.Quantity = quantity;
                                else
                                    reference.Quantity = reference.OriginalQuantity;
                            }
                        }
                    }
                }

                // Keeps eco-tax child lines, components and item issues in step with the quantity
                // just written.
                UpdateDetailQuantities(propagateComponentChanges);

                // Stock is validated after the new quantity and totals are on the line, so a false
                // result here returns with those changes still in place.
                if (validateStock &&
                    !ValidateDetailStock(_detail, true))
                {
                    return false;
                }

                // Campaigns are reapplied only on sales documents whose type does not force
                // cashier closure. They are skipped for scale readings and for lines whose
                // discount the user set, so a manual discount is kept.
                if (_documentManager.IsSale && _documentManager.CurrentDocument.TypeEntity.CashierFlow != (int)DocumentTypeCashierFlow.ForceClosure)
                {
                    if (!fromScale && !_detail.DiscountSetByUser)
                        ApplyCampaign(_detail.Item, _detail, true);
                }

                return true;
            }

            // An unchanged quantity without force counts as success.
            return true;
        }

        /// <summary>
        /// Eco-tax child lines charged per unit take the parent quantity and are re-totalled. When
        /// propagation is on, components take the parent quantity times their ComponentUnits: for
        /// example, 3 × 2 gives 6. A single item issue follows the line quantity, while several
        /// issues are replaced by an empty list.
        /// </summary>
        private void UpdateDetailQuantities(bool propagateComponentChanges)
        {
            if (_detail.ChildDetails != null
                && _detail.ChildDetails.Count > 0)
            {
                foreach (var child in _detail.ChildDetails)
                {
                    //eco tax calculated by unit
                    if (child.Item.ItemType == (int)ItemType.EcoTax &&
                        child.EcoTaxCalculationType == EcoTaxCalculationType.CalculateByUnit)
                    {
                        child.Quantity = _detail.Quantity;
                        UpdateDetailTotals(child, false, false);
                    }
                }

                // RefreshDetails is raised whenever the line has child lines, even if none of them
                // is per-unit eco tax.
                _documentManager.RefreshDetails?.Invoke(this, new EventArgs());
            }

            if (propagateComponentChanges && _detail.HasComponents)
            {
                foreach (var component in _detail.Components)
                    component.Quantity = _detail.Quantity * component.ComponentUnits;
            }

            // Only the single-issue case can be updated in place; with more than one issue the
            // list is reset rather than split.
            if (_detail.ItemIssues != null && _detail.ItemIssues.Count == 1)
                _detail.ItemIssues[0].Quantity = _detail.Quantity;
            else if (_detail.ItemIssues != null && _detail.ItemIssues.Count > 1)
                _detail.ItemIssues = new List<ItemIssue>();
        }

        /// <summary>
        /// The key is parsed into attribute id and value id pairs. A key that parses to nothing
        /// returns false, and every pair must name an attribute of the item and one of that
        /// attribute's values before the element list is applied.
        /// </summary>
        public bool SetItemAttributes(string attributesKey)
        {
            var lineElements = ItemAttributeElement.FromKey(attributesKey);
            if (lineElements == null || lineElements.Count == 0)
                return false;

            //Verifies if all elements are valid
            var success = true;
            var itemAttributeInfo = _detail.Item.AttributeInfo;

            foreach (var element in lineElements)
            {
                //Checks if key exists
                success &= itemAttributeInfo.Attributes.FirstOrDefault(x => x.Id == element.ItemAttributeId &&
                                                        x.Values.Any(v => v.Id == element.ItemAttributeValueId)) != null;
            }

            if (success)
                return SetItemAttributes(lineElements);

            return false;
        }

        /// <summary>
        /// Converts attribute selections into elements, ordered as the item's own attributes. Every
        /// item attribute must be in the supplied list with a SelectedValueId found among its
        /// values. The first one missing stops the loop and returns false without touching the
        /// line.
        /// </summary>
        public bool SetItemAttributes(List<ItemAttribute> attributes)
        {
            var success = true;
            var itemAttributeInfo = _detail.Item.AttributeInfo;
            var newAttributesList = new List<ItemAttributeElement>();

            foreach (var itemAttribute in itemAttributeInfo.Attributes)
            {
                var newAttribute = attributes.FirstOrDefault(x => x.Id == itemAttribute.Id);
                if (newAttribute == null)
                {
                    success = false;
                    break;
                }

                var value = newAttribute.Values.FirstOrDefault(x => x.Id == newAttribute.SelectedValueId);
                if (value == null)
                {
                    success = false;
                    break;
                }

                newAttributesList.Add(new ItemAttributeElement(newAttribute.Id, value.Id));
            }

            if (success)
                return SetItemAttributes(newAttributesList);

            return success;
        }

        /// <summary>
        /// The new attribute info, with price lines worked out from the item's price attributes, is
        /// put on the line before stock validation so that validation sees the new variant. If
        /// validation fails and forceSetAttributes is false, the previous attribute info is
        /// restored and false is returned.
        /// </summary>
        public bool SetItemAttributes(List<ItemAttributeElement> attributes, bool forceSetAttributes = false, bool isBulkOperation = false)
        {
            //Saves old values
            var oldAttributes = _detail.AttributesInfo;

            var newAttributes = new ItemDocAttributeInfo();
            var itemAttributeInfo = _detail.Item.AttributeInfo;

            newAttributes.Attributes = attributes;
            var elements = newAttributes.GetElements(itemAttributeInfo.GetPriceAttributes());

            newAttributes.PriceLines = itemAttributeInfo.AttributePriceInfo.GetPriceLines(elements);

            _detail.AttributesInfo = newAttributes;

            // The non-short-circuit | makes ValidateDetailStock run even when forceSetAttributes
            // already decides the outcome.
            if (ValidateDetailStock(_detail, !isBulkOperation, true) | forceSetAttributes)
            {
                var fieldsAssigned = false;

                //Reset batches and serial numbers to assert validations automaticaly
                if (_detail.Batches != null &&
                    _detail.Batches.Count != 0)
                {
                    // Batches and serial numbers are cleared when the attributes change. Only when
                    // something was cleared are they collected again: batches first, then serial
                    // numbers, and serial numbers only if batch handling succeeded.
                    _detail.Batches = new List<ItemBatch>();
                    fieldsAssigned = true;
                }

                if (_detail.ListItemSerialNumber != null &&
                    _detail.ListItemSerialNumber.Count != 0)
                {
                    _detail.ListItemSerialNumber = new List<ItemSerialNumber>();
                    fieldsAssigned = true;
                }

                if (fieldsAssigned)
                {
                    if (HandleBatches(_detail).Success)
                        HandleSerialNumbers(_detail);
                }

                // The price is reset because the price lines just built depend on the new
                // attribute combination.
                ResetPrice(_detail);

                // Bulk operations skip the per-line refresh.
                if (!isBulkOperation)
                    OnUpdateCurrentDetail();

                return true;
            }

            _detail.AttributesInfo = oldAttributes; //Values has to be restored

            return false;
        }

        /// <summary>
        /// Builds the issue request from the document's sale flag and stock flow, and for stock
        /// behaviour 2 on sales keeps the flow only when it is ingoing or outgoing. A found issue
        /// takes the line quantity and becomes the only issue; if none is found, the issues are
        /// left unchanged. It returns true in both cases.
        /// </summary>
        private bool SetItemIssue(string issueId)
        {
            var requestItemIssueInfoEventArgs = new RequestItemIssueInfoEventArgs()
            {
                IsSales = _documentManager.IsSale,
                OriginalDetail = _detail,
                StockFlow = (StockFlow)_documentManager.CurrentDocument.TypeEntity.StockFlow
            };

            if (_documentManager.CurrentDocument.TypeEntity.StockBehaviour == 2 &&
                _documentManager.IsSale)
            {
                if(_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing)
                    requestItemIssueInfoEventArgs.StockFlow = StockFlow.ingoing;
                else if (_documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                    requestItemIssueInfoEventArgs.StockFlow = StockFlow.outgoing;
            }

            var itemIssueViewModel = new ItemIssueViewModel(
                requestItemIssueInfoEventArgs,
                false, 0, _currentDb);

            var issue = itemIssueViewModel.Get(_detail.ItemKeyId, issueId, _detail.OriginWarehouse);
            if (issue != null)
            {
                issue.Quantity = _detail.Quantity;
                _detail.ItemIssues = new List<ItemIssue> { issue };
            }

            return true;
        }

        public FunctionResponse<ItemBatch> SetItemBatch(string value, decimal quantity = 0,
            DateTime ? expirationDate = null, DateTime? productionDate = null)
        {
            // A blank value returns this response as created, without touching the line's batches.
            var functionResponse = new FunctionResponse<ItemBatch>();
            if (string.IsNullOrWhiteSpace(value))
                return functionResponse;

            var created = true;
            var itemBatchProvider = new ItemBatchProvider(_currentDb);
            var attributeCode = ItemAttributeElement.GetKey(_detail.AttributesInfo?.Attributes);
            // Looks the batch up by its key, item and attribute code, so the same batch key under
            // another attribute combination is a different batch.
            var batch = itemBatchProvider.Get(value, _detail.ItemKeyId, attributeCode, 0);

            // Makes sure the list exists before it is searched or added to.
            _detail.Batches = _detail.Batches ?? new List<ItemBatch>();

            if (batch == null)
            {
                // An unknown batch is built as a new record for this item and attribute
                // combination in the line's origin warehouse.
                batch = new ItemBatch
                {
                    KeyId = value,
                    ItemKeyId = _detail.ItemKeyId,
                    AttributeCode = attributeCode,
                    BatchTypeId = _detail.Item.BatchTypeId,
                    BatchType = _detail.Item.BatchType,
                    IsNew = true,
                    SystemEntryDate = DateTime.Now,
                    WarehouseId = _detail.OriginWarehouse
                };
            }
            else
            {
                //Check if batch already exists
                var currentBatch =
                    _detail.Batches.FirstOrDefault(x => x.KeyId.Equals(batch.KeyId, StringComparison.InvariantCultureIgnoreCase));

                if (currentBatch != null)
                {
                    batch = currentBatch;
                    created = false;
                }

                batch.WarehouseId = _detail.OriginWarehouse;
            }

            // A zero quantity means the batch covers the whole line quantity.
            if (quantity == 0)
                batch.Quantity = _detail.Quantity;
            else
                batch.Quantity = quantity;

            // The dates change only when a value is supplied, so an existing batch keeps its
            // stored dates otherwise.
            if(expirationDate != null)
                batch.ExpirationDate = expirationDate;

            if(productionDate != null)
                batch.ProductionDate = productionDate;   

            if (created)
                _detail.Batches.Add(batch);

            functionResponse.ResponseData = batch;
            functionResponse.Success = true;

            return functionResponse;
        }

        public void SetItemSerialNumber(string value)
        {
            // A blank value is ignored.
            if (string.IsNullOrWhiteSpace(value))
                return;

            var provider = new ItemSerialNumberProvider(_currentDb);
            var attributeCode = ItemAttributeElement.GetKey(_detail.AttributesInfo?.Attributes);
            // Looks the serial number up by value, item and attribute code. If it is not found, a
            // new one is built with the value as its first identifier; either way it is assigned
            // to the line's origin warehouse and appended.
            var serial = provider.Get(value, 1, _detail.ItemKeyId, attributeCode, Guid.Empty, 0);

            if (serial == null)
            {
                serial = new ItemSerialNumber
                {
                    Identifier1 = value,
                    ItemKeyId = _detail.ItemKeyId,
                    SerialNumberType = _detail.Item.SerialNumberType,
                    AttributeCode = attributeCode,
                    WarehouseId = _detail.OriginWarehouse
                };
            }
            else
            {
                serial.WarehouseId = _detail.OriginWarehouse;
            }

            _detail.ListItemSerialNumber.Add(serial);
        }

        /// <summary>
        /// If default measure is still unset autofill the description
        /// </summary>
        public void SetMeasures(decimal measure1, decimal measure2, decimal measure3, decimal quantity)
        {
            // Nothing happens without a current line. The measure descriptions are copied from the
            // item's unit whenever the item and unit exist, so they overwrite any earlier ones.
            // The quantity argument goes to VolumeCount, not Quantity.
            if (_detail != null)
            {
                _detail.ItemMeasure = _detail.ItemMeasure ?? new ItemMeasures();

                if (_detail.Item != null && _detail.Item.ItemUnit != null)
                {
                    _detail.ItemMeasure.Measure1Description = _detail.Item.ItemUnit.Measures.Measure1Description;
                    _detail.ItemMeasure.Measure2Description = _detail.Item.ItemUnit.Measures.Measure2Description;
                    _detail.ItemMeasure.Measure3Description = _detail.Item.ItemUnit.Measures.Measure3Description;
                }
                _detail.ItemMeasure.Measure1 = measure1;
                _detail.ItemMeasure.Measure2 = measure2;
                _detail.ItemMeasure.Measure3 = measure3;
                
                _detail.VolumeCount = quantity;
            }
        }

        public bool SetVolumeCount(decimal value, bool checkWeightCalcMode = true)
        {
            // oldVolumeCount is the value to restore if the weight calculation fails or is not
            // handled.
            decimal oldVolumeCount = _detail.VolumeCount; //Saves oldValue on case of failure
            decimal oldV = _detail.VolumeCount; //Saves oldValue on case of failure

            // An unchanged volume count returns true without any recalculation.
            if (SetProperty(ref oldV, value))
            {
                _detail.VolumeCount = value;

                if (checkWeightCalcMode)
                {
                    if (_detail.Item.ItemType == (int)ItemType.Normal && _detail.Item.QuantityCalcMode != QuantityCalcMode.Quantity)
                    {
                        // For weight or measure-based items, a subscriber to
                        // ItemTotalQuantityRequest turns the volume count into a total quantity
                        // and a volume count; with no subscriber, the new volume count simply
                        // stands.
                        if (ItemTotalQuantityRequest != null)
                        {
                            var totalQuantityARgs = new ItemTotalQuantityEventArgs(_detail,
                                ItemTotalQuantityEventArgs.ChangedFields.VolumeCountField);

                            ItemTotalQuantityRequest.Invoke(this, totalQuantityARgs);

                            if (totalQuantityARgs.Handled)
                            {
                                // Passing checkWeightCalcMode false stops SetQuantity from raising
                                // the same request again, while stock is still validated. If the
                                // quantity is rejected, the volume count is rolled back and false
                                // is returned.
                                if (!SetQuantity(totalQuantityARgs.TotalQuantity, true, false, false))
                                {
                                    _detail.VolumeCount = oldVolumeCount;

                                    return false;
                                }

                                _detail.VolumeCount = totalQuantityARgs.VolumeCount;
                            }
                            else
                            {
                                // Process is not handled - reset volume count
                                _detail.VolumeCount = oldVolumeCount;
                                return false;
                            }
                        }
                    }
                }

                OnUpdateCurrentDetail();

                if (_detail.ChildDetails != null && _detail.ChildDetails.Count > 0)
                {
                    // Eco-tax child lines charged by volume take the volume count as their
                    // quantity; for example, a volume count of 4 gives each such child a quantity
                    // of 4.
                    foreach (var child in _detail.ChildDetails)
                    {
                        //eco tax calculated by volumes
                        if (child.Item.ItemType == (int)ItemType.EcoTax &&
                            child.EcoTaxCalculationType == EcoTaxCalculationType.CalculateByVolumes)
                        {
                            child.Quantity = _detail.VolumeCount;
                            UpdateDetailTotals(child, false, false);
                        }
                    }
                    _documentManager.RefreshDetails?.Invoke(this, new EventArgs());
                }
            }

            return true;
        }

        public bool SetPrice(decimal price)
        {
            // Negative prices are rejected.
            if (price < 0)
                return false;

            decimal netPrice = price;
            // Tax-included prices are turned into net prices for the margin check: 123 with 23%
            // total tax gives 123 / 1.23 = 100, rounded to the currency's item decimal places,
            // half away from zero.
            if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
            {
                var taxPercentage = _detail.TaxValue.Tax + _detail.TaxValue.SecondaryTax;
                netPrice = Math.Round(price / (1 + taxPercentage / 100), _documentManager.CurrentDocument.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            }

            decimal discountedNetAmount = 0;
            // Gives both the line net amount and the amount after the line discount, for the
            // current quantity and total discount.
            CalculateTotalNetAmount(netPrice, out _, out decimal lineNetAmount, out discountedNetAmount,
                _detail.Quantity, _detail.TotalDiscountPercent);
            // Returns and items that cannot take a discount get no header discount.
            if (!((ItemType) _detail.Item.ItemType).CanApplyDiscount() || _detail.IsReturn)
                discountedNetAmount = lineNetAmount;

            //Validate if item has no margin for this price
            if (!ItemTransactionValidator.ValidateItemPrice(_detail.Item.BlockSalesBelowCostPrice,
                _detail.Item.PurchaseNetPrice, _detail.Quantity, discountedNetAmount, _detail.DiscountPercent.TotalPercentage,
                _documentManager.IsSale,
                ValidateSalesBelowCostPrice))
            {
                return false;
            }

            //Validate if new price does not exceed ItemAdvancementValue
            if (!ValidadeAdvancementValue(_detail, price).Success)
                return false;

            // Stores the price through whichever setter matches how the document holds prices.
            return _documentManager.CurrentDocument.HasTaxIncludedPrices
                ? SetTaxIncludedPrice(price)
                : SetNetPrice(price);
        }

        public bool SetTaxId(int taxId)
        {
            // Service items accept only tax id 0 and get an empty tax value; other items need a
            // non-zero id that maps to a tax group, whose tax code is then applied.
            if (_detail.Item.ItemType == (int)ItemType.Service)
            {
                if (taxId != 0)
                    return false;

                return SetTaxValue(new TaxValue());
            }

            if (taxId == 0)
                return false;

            //Should always return a taxGroupId
            var taxGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == taxId);
            if (taxGroup == null)
                return false;

            return SetTaxCodeId(taxGroup.TaxCodeId);
        }

        public TaxValue GetTaxValue(int taxCodeId)
        {
            try
            {
                // The document's tax region is used when set; otherwise the region from the global
                // configuration is used.
                XConfigTaxesBE primaryTax;
                XConfigTaxesBE secondaryTax;
                var taxProvider = new TaxCodeProvider(_currentDb);
                if (_documentManager.CurrentDocument.TaxRegion != null)
                {
                    primaryTax = taxProvider.GetPrimaryTax(taxCodeId, _documentManager.CurrentDocument.TaxRegion.Id);
                    secondaryTax = taxProvider.GetSecondaryTax(taxCodeId, _documentManager.CurrentDocument.TaxRegion.Id);
                }
                else
                {
                    primaryTax = taxProvider.GetPrimaryTax(taxCodeId, GlobalVars.GlobalXConfigBE.RegionId);
                    secondaryTax = taxProvider.GetSecondaryTax(taxCodeId, GlobalVars.GlobalXConfigBE.RegionId);
                }

                TaxValue taxValue = null;
                // A missing primary tax gives null even when a secondary tax exists. A secondary
                // tax is added only on top of a primary one.
                if (primaryTax != null)
                {
                    taxValue = new TaxValue()
                    {
                        Id = primaryTax.Id,
                        Tax = primaryTax.Tax,
                        TaxCode = primaryTax.TaxCode,
                        TaxType = primaryTax.TaxType,
                        Description = primaryTax.Description,
                        DocumentDescription = primaryTax.DocumentDescription,
                        ExemptionKeyId = primaryTax.ExemptionKeyId,
                        TaxAmount = 0,
                        TaxIncidenceAmount = 0,
                        TaxTotalAmount = 0
                    };

                    if (secondaryTax != null)
                    {
                        taxValue.SecondaryId = secondaryTax.Id;
                        taxValue.SecondaryTax = secondaryTax.Tax;
                    }
                }

                return taxValue;
            }
            catch (Exception ex)
            {
                // Lookup errors are logged and turned into a null result, which the tax setters
                // treat as failure.
                Log.Write(ex);
            }

            return null;
        }

        public bool SetTaxCodeId(int taxCodeId)
        {
            var taxValue = GetTaxValue(taxCodeId);

            // A tax code with no primary tax leaves the line unchanged and returns false.
            return taxValue != null && SetTaxValue(taxValue);
        }

        public bool SetTaxValue(TaxValue taxValue)
        {
            var oldTaxValue = _detail.TaxValue;
            // When the tax really changes, the line is repriced from its current UnitPrice so that
            // its totals use the new rate. Setting the same tax value returns false.
            if (SetProperty(ref oldTaxValue, taxValue, "CurrentDetail.TaxValue"))
            {
                _detail.TaxValue = oldTaxValue;

                if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
                    SetTaxIncludedPrice(_detail.UnitPrice);
                else
                    SetNetPrice(_detail.UnitPrice);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets user discount amount on document detail, used when user sets a discount on an amount level
        /// on the document grid, for example
        /// </summary>
        /// <param name="discountAmount">discount amount set by user</param>
        public bool SetUserDiscountAmount(decimal discountAmount)
        {
            // The user flag is set only when the amount was accepted: a non-zero amount marks the
            // discount as user-set, and a zero amount clears the flag. A rejected amount leaves
            // the flag as it was.
            var operationResult = SetDiscountAmount(discountAmount);

            //execute only if discount was  successfully set
            if (operationResult)
            {
                if (discountAmount == 0)
                {
                    _detail.DiscountSetByUser = false;
                    return operationResult;
                }

                _detail.DiscountSetByUser = true;
            }

            return operationResult;
        }

        public bool SetDiscountAmount(decimal discountAmount)
        {
            //Get the total discount amount
            decimal headerDiscount = _documentManager.CurrentDocument.HeaderDiscountPercentage.TotalPercentage;

            decimal itemTotalValue;
            // The line total uses the gross or net unit price, depending on how the document holds
            // prices, rounded to the currency's decimal places.
            if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
                itemTotalValue = Math.Round(_detail.Price.TaxIncludedPrice * _detail.Quantity,
                    _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
            else
                itemTotalValue = Math.Round(_detail.Price.NetPrice * _detail.Quantity,
                    _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

            // For example, a net price of 10 at quantity 3 gives 30, and a 10% header discount
            // leaves 27; an amount of 28 is then rejected.
            var itemAmountWoHeader = Math.Round(itemTotalValue - (itemTotalValue * (headerDiscount / 100)),
                _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

            if (discountAmount > itemAmountWoHeader)
                return false;

            // An amount equal to the current one changes nothing and still returns true.
            if (_detail.DiscountAmount != discountAmount)
            {
                var oldTotal = _detail.TotalAmount;

                //Sets flag to validate in quantity does not overwritte discount Percent
                _discountAmountSet = true;

                // With a zero line total, only the flag is set and the amount itself is not
                // stored.
                if (oldTotal == 0)
                {
                    return true;
                }

                // Turns the amount into a percentage of the amount after the header discount: an
                // amount of 5.4 on 27 gives (27 − 5.4) × 100 / 27 = 80, so the line discount
                // percentage is 20.
                var discountPercentageToApply = (decimal)(((itemAmountWoHeader - discountAmount) * 100) / itemAmountWoHeader);
                var itemTotalDiscountPercentage = 100 - discountPercentageToApply;

                UpdateTotalDiscountPercentage(_detail, itemTotalDiscountPercentage);
                _detail.DiscountAmount = discountAmount;
                UpdateTotals();
            }

            return true;
        }

        public FunctionResponse SetTotalDiscountPercentage(decimal discountPercentage)
        {
            // Applies the total percentage to the current line, always updating and validating.
            return SetTotalDiscountPercentage(_detail, discountPercentage, true, true);
        }

        public FunctionResponse SetTotalDiscountPercentage(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate, bool validate)
        {
            var response = new FunctionResponse(true);

            if (validate)
            {
                // Validation rejects percentages outside 0–100. On sales it also rejects any
                // percentage above the line employee's MaxDiscount; a negative MaxDiscount means
                // no limit, and a line with no known employee is not limited.
                if (discountPercentage < 0 || discountPercentage > 100)
                {
                    response.Success = false;
                    response.ErrorList.Add(Language.Translate(38489));
                    return response;
                }

                var user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == detail.UserId);
                if (user != null && _documentManager.IsSale && discountPercentage > user.MaxDiscount && user.MaxDiscount >= 0)
                {
                    response.Success = false;
                    response.ErrorList.Add(Language.Translate(38488));
                    return response;
                }
            }
            
            // forceUpdate recalculates even when UpdateTotalDiscountPercentage reports no change.
            if (UpdateTotalDiscountPercentage(detail, discountPercentage) || forceUpdate)
            {
                // Clearing the flag makes later quantity changes reapply this percentage instead
                // of keeping a fixed amount.
                _discountAmountSet = false;

                // The amount is the rounded total minus the rounded discounted total: for 33.33 at
                // 15%, 33.33 − 4.9995 = 28.3305, which rounds to 28.33, giving an amount of 5.00.
                var discountedTotal = Math.Round(
                   detail.GetTotalPrice() - (detail.GetTotalPrice() * (discountPercentage / 100)),
                   _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                var discountAmount = Math.Round(detail.GetTotalPrice(), _documentManager.CurrentDocument.Currency.DecimalPlaces,
                    MidpointRounding.AwayFromZero) - discountedTotal;

                // Line totals are recomputed only when the discount amount actually changed.
                if (UpdateDiscountAmount(detail, discountAmount))
                {
                    UpdateDetailTotals(detail, true);
                }
            }

            return response;
        }

        public FunctionResponse SetUserDiscountPercentage(int discountIndex, decimal discountPercentage)
        {
            FunctionResponse response;

            var oldDiscountPercentage = 0.00M;

            // Index 1, 2 or 3 sets that partial percentage; any other index sets the total
            // percentage.
            switch (discountIndex)
            {
                case 1:
                    oldDiscountPercentage = _detail.DiscountPercent.Percentage1;
                    response = SetDiscountPercentage1(discountPercentage);
                    break;
                case 2:
                    oldDiscountPercentage = _detail.DiscountPercent.Percentage2;
                    response = SetDiscountPercentage2(discountPercentage);
                    break;
                case 3:
                    oldDiscountPercentage = _detail.DiscountPercent.Percentage3;
                    response = SetDiscountPercentage3(discountPercentage);
                    break;
                default:
                    oldDiscountPercentage = _detail.DiscountPercent.TotalPercentage;
                    response = SetTotalDiscountPercentage(discountPercentage);
                    break;
            }

            // The user flag and the offer or discount status change only when the new value was
            // accepted and differs from the previous one. A zero value marks the discount as no
            // longer user-set.
            if (response.Success && oldDiscountPercentage != discountPercentage)
            {
                if (discountPercentage == 0)
                    _detail.DiscountSetByUser = false;
                else
                    _detail.DiscountSetByUser = true;

                _detail.ResetStatus(ObjectStatus.ItemOfferOrDiscount);
            }

            return response;
        }

        public FunctionResponse SetDiscountPercentage1(decimal discountPercentage)
        {
            return SetDiscountPercentage1(_detail, discountPercentage);
        }

        /// <summary>
        /// The new first percentage is combined with the other two, and the combined total goes
        /// through SetTotalDiscountPercentage. The partial percentages are stored only if that
        /// succeeds, so a rejected value leaves the previous ones in place. Unlike the second and
        /// third setters, this one can skip validation.
        /// </summary>
        public FunctionResponse SetDiscountPercentage1(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate = true, bool validate = true)
        {
            var response = new FunctionResponse(true);

            var oldDiscount = detail.DiscountPercent.Percentage1;
            if (SetProperty(ref oldDiscount, discountPercentage, "CurrentDetail.DiscountPercent.Percentage1") || forceUpdate)
            {
                var disc = new DiscountPercentage
                {
                    Percentage1 = oldDiscount,
                    Percentage2 = detail.DiscountPercent.Percentage2,
                    Percentage3 = detail.DiscountPercent.Percentage3
                };

                response = SetTotalDiscountPercentage(detail, disc.TotalPercentage, true, validate);
                if (response.Success)
                    detail.DiscountPercent = disc;
            }

            return response;
        }

        public FunctionResponse SetDiscountPercentage2(decimal discountPercentage)
        {
            return SetDiscountPercentage2(_detail, discountPercentage);
        }

        /// <summary>
        /// Same flow as the first percentage, except that validation always runs.
        /// </summary>
        public FunctionResponse SetDiscountPercentage2(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate = true)
        {
            var response = new FunctionResponse(true);

            var oldDiscount = detail.DiscountPercent.Percentage2;
            if (SetProperty(ref oldDiscount, discountPercentage, "CurrentDetail.DiscountPercent.Percentage2") || forceUpdate)
            {
                var disc = new DiscountPercentage
                {
                    Percentage1 = detail.DiscountPercent.Percentage1,
                    Percentage2 = oldDiscount,
                    Percentage3 = detail.DiscountPercent.Percentage3
                };

                response = SetTotalDiscountPercentage(detail, disc.TotalPercentage, true, true);
                if (response.Success)
                    detail.DiscountPercent = disc;
            }

            return response;
        }

        public FunctionResponse SetDiscountPercentage3(decimal discountPercentage)
        {
            return SetDiscountPercentage3(_detail, discountPercentage);
        }

        /// <summary>
        /// Same flow as the first percentage for the third slot, with validation always on.
        /// </summary>
        public FunctionResponse SetDiscountPercentage3(SalesDocumentDetail detail, decimal discountPercentage, bool forceUpdate = true)
        {
            var response = new FunctionResponse(true);

            var oldDiscount = detail.DiscountPercent.Percentage3;
            if (SetProperty(ref oldDiscount, discountPercentage, "CurrentDetail.DiscountPercent.Percentage3") || forceUpdate)
            {
                var disc = new DiscountPercentage
                {
                    Percentage1 = detail.DiscountPercent.Percentage1,
                    Percentage2 = detail.DiscountPercent.Percentage2,
                    Percentage3 = oldDiscount
                };

                response = SetTotalDiscountPercentage(detail, disc.TotalPercentage, true, true);
                if (response.Success)
                    detail.DiscountPercent = disc;
            }

            return response;
        }

        /// <summary>
        /// Define the UnitPrice of the detail and calculates it
        /// </summary>
        public FunctionResponse SetUnitPrice(decimal unitPrice, bool forceUpdate = true, bool validate = true)
        {
            // Whether the unit price is read as tax-included comes from the current document.
            return SetUnitPrice(_detail, unitPrice, forceUpdate, validate, _documentManager.CurrentDocument.HasTaxIncludedPrices);
        }
    }
}
