/*
 * Assigns an item to one sales document line (_detail) that belongs to a SalesDocumentManager,
 * then fills in the line's tax, price, stock, supplier, discount, group, cost, attribute and
 * child-line data. The bool SetItem overloads turn their arguments into ItemDetailAdditionFlags
 * and call SetItem(item, attributes, flags). They show collected errors through ShowErrorMessage,
 * while the FunctionResponse overloads leave that to the caller. Wherever the user must be asked
 * something (warnings, alternative items, attributes, extra table records), the code raises an
 * event or delegate and lets the caller's handler decide. Bulk operations turn those prompts into
 * error entries instead. The steps share _detail and _documentManager and run in a fixed order:
 * tax is set before price, and price before discounts, scale quantity and cost price.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Business
{
    public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
    {
        private bool _discountAmountSet;
        /// <summary>
        /// Owning document manager; it supplies the document type flags, current document,
        /// salesman, supplier data and the Details list that HandleChildDetails edits.
        /// </summary>
        private SalesDocumentManager _documentManager;
        /// <summary>
        /// The line being edited; SetItem changes it in place, and CurrentDetail exposes this same
        /// field.
        /// </summary>
        private SalesDocumentDetail _detail;
        /// <summary>
        /// Used only to look up alternative items in CheckAndShowAlternativeItems.
        /// </summary>
        private readonly ItemStockProvider _stockProvider;
        /// <summary>
        /// Passed to TaxCodeProvider when HandleNormalItemTax resolves primary taxes.
        /// </summary>
        private readonly DbUniversal _currentDb;
        private readonly PriceTableManager _priceTableManager;

        public event EventHandler UpdateCurrentDetail;
        public event EventHandler<DetailUpdatedEventArgs> NewDetailInitialized;
        public event EventHandler<DetailUpdatedEventArgs> DetailMergeNotify;
        /// <summary>
        /// Raised from SetItem for items with an ExtraTableType; the handler must set Handled, or
        /// the line is marked Error and SetItem stops.
        /// </summary>
        public event EventHandler<ExtraTableRecordRequestEventArgs> RequestExtraTableRecord;
        public event EventHandler<AdvancementDocumentIdentifierRequestEventArgs> RequestAdvancementDocumentIdentifier;
        /// <summary>
        /// Raised by HandleAttributes with Cancel preset to true; a handler must clear Cancel and
        /// fill Details for the attribute selection to be accepted.
        /// </summary>
        public event EventHandler<ItemAttributesRequestEventArgs> RequestItemAttributes;
        public event EventHandler<ItemCompositeInfoEventArgs> RequestItemCompositeInfo;
        public event EventHandler<ItemQuantityEventArgs> QuantityRequest;
        public event EventHandler<RequestItemIssueInfoEventArgs> RequestItemIssueInfo;

        public SalesDocumentDetail CurrentDetail
        {
            get
            {
                return _detail;
            }
        }

        /// <summary>
        /// Invoked with a null check, so when no delegate is set, an item's warning message is
        /// silently skipped outside bulk operations.
        /// </summary>
        public EventHandler<ItemWarningMessageEventArgs> ShowItemWarningMessage { get; set; }

        public EventHandler<ItemStockWarningMessageEventArgs> ShowItemStockWarning { get; set; }

        /// <summary>
        /// Shows alternative item request if any exist
        /// </summary>
        public EventHandler<AlternativeItemRequest> ShowAlternativeItemRequest { get; set; }

        /// <summary>
        /// Request item total quantity on all document
        /// </summary>
        public EventHandler<ItemTotalQuantityEventArgs> ItemTotalQuantityRequest { get; set; }

        /// <summary>
        /// When true, SetItem keeps the detail's current UnitPrice instead of looking up a price
        /// for the new item.
        /// </summary>
        public bool DoNotChangePrice { get; set; }

        /// <summary>
        /// When true, SetItem keeps the detail's DefaultTaxId, unless the new item's Tax1 is -1.
        /// </summary>
        public bool DoNotChangeTaxRate { get; set; }

        /// <summary>
        /// Convenience entry point with the usual interactive flags; a null item or a null KeyId
        /// returns false before the detail is touched.
        /// </summary>
        public bool SetItem(ItemBE item)
        {
            if (item == null || item.KeyId == null)
            {
                return false;
            }

            // No force flag is set, so assigning the item the line already holds does nothing
            // unless the line is in Error status.
            var flags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.resetChildDetails;
            var response = SetItem(item, null, flags);
            if (response.ErrorList.Count > 0)
            {
                // Errors are shown only as far as CanDisplayMessages allows; the caller just gets
                // the bool.
                response.ShowErrorMessage(CanDisplayMessages);
            }

            return response.Success;
        }

        [Obsolete("Use FunctionResponse SetItem(ItemBE item, List<ItemAttributeElement> attributes, ItemAdditionFlags flags)")]
        public bool SetItem(ItemBE item, bool validate, bool updateStock, bool force = false, bool fromScale = false, bool resetChildDetails = true, string attributesKey = null, bool validateStock = true)
        {
            // The attribute key string is parsed into elements, and each bool maps to one flag;
            // this overload cannot request a bulk operation.
            var attList = ItemAttributeElement.FromKey(attributesKey);
            var flags = ItemDetailAdditionFlags.None;
            if (validate) flags |= ItemDetailAdditionFlags.validate;
            if (updateStock) flags |= ItemDetailAdditionFlags.updateStock;
            if (force) flags |= ItemDetailAdditionFlags.force;
            if (fromScale) flags |= ItemDetailAdditionFlags.fromScale;
            if (resetChildDetails) flags |= ItemDetailAdditionFlags.resetChildDetails;
            if (validateStock) flags |= ItemDetailAdditionFlags.validateStock;
            var response = SetItem(item, attList, flags);
            if (response.ErrorList.Count > 0)
            {
                response.ShowErrorMessage(CanDisplayMessages);
            }

            return response.Success;
        }

        [Obsolete("Use FunctionResponse SetItem(ItemBE item, List<ItemAttributeElement> attributes, ItemAdditionFlags flags)")]
        public bool SetItem(ItemBE item, bool validate, bool updateStock, bool force = false, bool fromScale = false, bool resetChildDetails = true, List<ItemAttributeElement> attributes = null, bool validateStock = true, bool isBulkOperation = false)
        {
            // Same mapping as the key-based overload, plus isBulkOperation, with the attribute
            // list passed through as given.
            var flags = ItemDetailAdditionFlags.None;
            if (validate) flags |= ItemDetailAdditionFlags.validate;
            if (updateStock) flags |= ItemDetailAdditionFlags.updateStock;
            if (force) flags |= ItemDetailAdditionFlags.force;
            if (fromScale) flags |= ItemDetailAdditionFlags.fromScale;
            if (resetChildDetails) flags |= ItemDetailAdditionFlags.resetChildDetails;
            if (validateStock) flags |= ItemDetailAdditionFlags.validateStock;
            if (isBulkOperation) flags |= ItemDetailAdditionFlags.isBulkOperation;
            var response = SetItem(item, attributes, flags);
            if (response.ErrorList.Count > 0)
            {
                response.ShowErrorMessage(CanDisplayMessages);
            }

            return response.Success;
        }

        /// <summary>
        /// Forwards with no attributes and shows nothing, so the caller must inspect the returned
        /// response.
        /// </summary>
        public FunctionResponse SetItem(ItemBE item, ItemDetailAdditionFlags flags)
        {
            return SetItem(item, null, flags);
        }

        /// <summary>
        /// Main path; it returns a response that callers check, but a tax validation failure is
        /// thrown as DocumentValidationException instead of being returned.
        /// </summary>
        public FunctionResponse SetItem(ItemBE item, List<ItemAttributeElement> attributes, ItemDetailAdditionFlags flags)
        {
            var response = new FunctionResponse { Success = true };

            var isBulkOperation = flags.CheckFlag(ItemDetailAdditionFlags.isBulkOperation);
            var noValidateItemType = flags.CheckFlag(ItemDetailAdditionFlags.noValidateItemType);
            var isAttributeItem = flags.CheckFlag(ItemDetailAdditionFlags.IsAttributeItem);

            var originalKeyId = _detail.Item.KeyId;
            // The body runs when force is set, when SetProperty reports true for the key, or when
            // the line carries Error status; SetProperty gets a local copy of the key, so
            // _detail.Item is not replaced by that call.
            if (flags.CheckFlag(ItemDetailAdditionFlags.force) || SetProperty(ref originalKeyId, item.KeyId, "CurrentDetail.Item.KeyId") || (_detail.ObjectStatus & ObjectStatus.Error) == ObjectStatus.Error)
            {
                // Kept so the failure paths below (advance item, tax validation, stock validation)
                // can put the previous item back on the line.
                var originalItem = _detail.Item;

                if (!response.Merge(CheckSecondHandItemUsage(item)).Success)
                {
                    return response;
                }

                if (!response.Merge(ValidateItem(item, flags, isBulkOperation, noValidateItemType)).Success)
                {
                    return response;
                }

                // The item may be swapped for one the user picked, and every later step uses the
                // returned item.
                item = CheckAndShowAlternativeItems(item);


                // The detail receives the clone, while item itself is still used for the type,
                // tax, warning and attribute steps below.
                var itemClone = item.Clone();

                // A price of zero means "look the price up". A line with no ItemKeyId yet keeps
                // its current UnitPrice, so a new line carrying UnitPrice 5 stays at 5, while a
                // line at 0 gets a looked-up price.
                var initPrice = DoNotChangePrice ? _detail.UnitPrice : decimal.Zero;
                if (string.IsNullOrEmpty(_detail.ItemKeyId))
                {
                    initPrice = _detail.UnitPrice;
                    _detail.ItemKeyId = _detail.Item.KeyId;
                }

                _detail.Item = itemClone;
                _detail.AttributesInfo = null;
                _detail.ItemKeyId = _detail.Item.KeyId;

                // The previous supplier reference is saved and cleared, so the new item's supplier
                // lookup starts empty and can be restored at the end of the normal-item branch.
                var initSupplier = _detail.SupplierItemKeyId;
                var initSupplierChecked = _detail.IsNewSupplierItemKeyId;
                _detail.SupplierItemKeyId = null;
                _detail.IsNewSupplierItemKeyId = true;

                // Example: with DoNotChangeTaxRate set, Tax1 = 3 yields the detail's DefaultTaxId,
                // but Tax1 = -1 yields -1, which later skips tax handling.
                int currentTaxId = DoNotChangeTaxRate && item.Tax1 != -1 ? _detail.DefaultTaxId : item.Tax1;

                switch ((ItemType)item.ItemType)
                {
                    // Comment lines carry no stock flow, price, cost, tax, group or discount;
                    // every value is reset to empty.
                    case ItemType.comment:
                        _detail.StockFlow = StockFlow.none;
                        _detail.Price = new Price();
                        _detail.LastCostPrice = 0;
                        _detail.AverageCostPrice = 0;
                        _detail.ItemGroup = new ItemGroupBE();
                        _detail.TaxValue = new TaxValue();
                        _detail.DiscountAmount = 0;
                        _detail.DiscountPercent = new DiscountPercentage();
                        break;

                    case ItemType.Advance:
                        // In this instance we dont need to set the document detail for sales, 
                        // since we are intercepting the method and opening a different window on sales
                        if (!response.Merge(HandleAdvancementItem(item)).Success)
                        {
                            _detail.Item = originalItem;
                            RaisePropertyChanged("CurrentDetail.Item.Description");
                        }

                        return response;

                    default:
                        // Check if it is an Eco Tax as it should have zero IVA Percentage
                        if (item.IsInformativeEcoTax() || item.IsUndeductableEcoTax())
                        {
                            // Eco tax items only get a fixed or reset price and their group; they
                            // skip tax code, stock, supplier, discount, warning and cost handling.
                            if (initPrice != decimal.Zero || DoNotChangePrice)
                            {
                                SetPrice(initPrice);
                            }
                            else
                            {
                                ResetPrice(_detail);
                            }

                            var ecoTaxGroup = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == item.GroupId);
                            _detail.ItemGroup = ecoTaxGroup ?? new ItemGroupBE();
                        }
                        else
                        {
                            var ignoreValidations = false;
                            // A tax id of -1 bypasses the tax step. Otherwise SetTaxCodeId's
                            // result decides whether the line is accepted.
                            if (currentTaxId == -1)
                            {
                                ignoreValidations = true;
                            }
                            else
                            {
                                currentTaxId = HandleNormalItemTax(item, currentTaxId, isBulkOperation, isAttributeItem);
                                ignoreValidations = SetTaxCodeId(currentTaxId);
                            }

                            // Outside stock documents, a rejected tax restores the previous item
                            // and throws, leaving the response unreturned.
                            if (!ignoreValidations && !_documentManager.IsStock)
                            {
                                _detail.Item = originalItem;
                                RaisePropertyChanged("CurrentDetail.Item.Description");
                                throw new DocumentValidationException(Language.Translate(36288));
                            }

                            // Stock behaviour always comes from the document type, but a stock
                            // flow is only set for stock-controlled items, and stock is updated
                            // only with the updateStock flag.
                            _detail.StockBehavior = (StockBehaviour)_documentManager.CurrentDocument.TypeEntity.StockBehaviour;
                            if (_detail.Item.StockControl)
                            {
                                _detail.StockFlow = (StockFlow)_documentManager.CurrentDocument.TypeEntity.StockFlow;
                                if (flags.CheckFlag(ItemDetailAdditionFlags.updateStock))
                                {
                                    UpdateDetailStock(_detail);
                                }
                            }
                            else
                            {
                                _detail.StockFlow = StockFlow.none;
                            }

                            // The supplier match takes the line's ItemAttributes into account; a
                            // match replaces the reference cleared above and marks it as not new.
                            var itemSupplier = GetItemSupplier(_detail.Item, _documentManager.ItemSupplierData, _detail.ItemAttributes);
                            if (itemSupplier != null)
                            {
                                _detail.SupplierItemKeyId = itemSupplier.SupplierItemId;
                                _detail.IsNewSupplierItemKeyId = false;
                            }

                            // With UpdateSupplierReference off, a missing match puts back the
                            // reference the line had before the item changed.
                            if (!UpdateSupplierReference && string.IsNullOrWhiteSpace(_detail.SupplierItemKeyId))
                            {
                                _detail.SupplierItemKeyId = initSupplier;
                                _detail.IsNewSupplierItemKeyId = initSupplierChecked;
                            }

                            // The lookup prices tax-included only when the line has a non-zero
                            // default tax rate and IsTaxIncluded is set.
                            if (initPrice != decimal.Zero || DoNotChangePrice)
                            {
                                response.Success = SetPrice(initPrice);
                            }
                            else
                            {
                                response.Success = SetPrice(_detail, _detail.DefaultTaxRate != 0 && _detail.IsTaxIncluded, _detail.AttributesInfo != null, itemSupplier);
                            }

                            // Runs after pricing, so a scale weight changes only the quantity, not
                            // the unit price.
                            SetQuantityFromScale(flags);

                            AdvancedDiscountDetailSetup();

                            // Item types that cannot take discounts get 0%. Otherwise the line
                            // discount settings apply only on sales whose CashierFlow is not 2,
                            // when not from a scale, and when the user has not already set a
                            // discount.
                            if (!((ItemType)item.ItemType).CanApplyDiscount())
                            {
                                SetTotalDiscountPercentage(0);
                            }
                            else
                            {
                                if (_documentManager.IsSale && _documentManager.CurrentDocument.TypeEntity.CashierFlow != 2 && !flags.CheckFlag(ItemDetailAdditionFlags.fromScale) && !_detail.DiscountSetByUser)
                                    SetAdvancedDiscountLineSetting(_detail);
                            }

                            // SingleOrDefault throws if more than one group shares the id; no
                            // match gives an empty group.
                            var itemGroup = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == item.GroupId);
                            _detail.ItemGroup = itemGroup ?? new ItemGroupBE();

                            // A whitespace-only message is ignored. In bulk mode, the message is
                            // added to ErrorList without setting Success here.
                            if (!string.IsNullOrEmpty(item.WarningMessage) && item.WarningMessage.Trim().Length > 0)
                            {
                                if (isBulkOperation)
                                {
                                    response.ErrorList.Add(item.WarningMessage);
                                }
                                else
                                {
                                    ShowItemWarningMessage?.Invoke(this, new ItemWarningMessageEventArgs(item));
                                }
                            }

                            ApplyItemMeasures();

                            // Cost is computed last, once ItemKeyId and attributes info are final
                            // for this branch.
                            SetLastCostPrice(_detail);
                        }


                        break;
                }

                // Attributes are handled after the type switch and get the tax id that
                // HandleNormalItemTax may have replaced; a failure returns before the salesman and
                // validation steps.
                if (!response.Merge(HandleAttributes(item, itemClone, attributes, isBulkOperation, currentTaxId)).Success)
                {
                    return response;
                }

                _detail.UserId = _documentManager.SalesmanId;
                _detail.CloseUserId = _documentManager.CloseUserId;
                RaisePropertyChanged("CurrentDetail.Item.Description");

                if (flags.CheckFlag(ItemDetailAdditionFlags.validate))
                {
                    // Stock documents only accept stock-controlled items.
                    if (_documentManager.DocType == EDocumentType.Stock && !_detail.Item.StockControl)
                    {
                        response.ErrorList.Add(Language.Translate(36290, _detail.ItemKeyId));
                    }
                    else if (flags.CheckFlag(ItemDetailAdditionFlags.validateStock) && ValidateDetailStock(_detail, !isBulkOperation, false))
                    {
                        if (_detail.ItemKeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            OnUpdateCurrentDetail();
                        }
                    }
                    else if (flags.CheckFlag(ItemDetailAdditionFlags.validateStock))
                    {
                        response.AppendError(string.Format(Language.Translate(39891), item.KeyId, item.Description));
                        _detail.Item = originalItem;
                        SetPrice(decimal.Zero);
                        RaisePropertyChanged("CurrentDetail.Item.Description");
                        _detail.SetStatus(ObjectStatus.Error);
                        return response;
                    }


                    // Outside bulk mode, the record is requested only when a handler is attached;
                    // with no handler, the item is accepted without one.
                    if (!string.IsNullOrEmpty(item.ExtraTableType))
                    {
                        if (isBulkOperation)
                        {
                            response.AppendError(item.KeyId.ToUpper() + Language.Translate(40898));
                        }
                        else if (RequestExtraTableRecord != null)
                        {
                            var e = new ExtraTableRecordRequestEventArgs(item);
                            RequestExtraTableRecord.Invoke(this, e);

                            if (!e.Handled)
                            {
                                response.AppendError(Language.Translate(38517));
                                _detail.SetStatus(ObjectStatus.Error);
                                return response;
                            }
                        }
                    }

                    // Component, serial, batch and issue lists are recreated only on the validate
                    // path, before composite handling fills them.
                    _detail.Components = new List<SalesDocumentDetailComponent>();
                    _detail.ListItemSerialNumber = new List<ItemSerialNumber>();
                    _detail.Batches = new List<ItemBatch>();
                    _detail.ItemIssues = new List<ItemIssue>();

                    // Dependent-price composite items on sales need the CompositeItemInvoicable
                    // module; contract items on sales need the warranty contract module.
                    if (item.ItemType == (int)ItemType.Composite && item.CompositeType == CompositeTypes.Dependent_Price_And_Available && _documentManager.IsSale)
                    {
                        if (SolroMex.IsModuleActive(License.LicenseModules.CompositeItemInvoicable))
                        {
                            response.Merge(HandleCompositeItem(item, flags.CheckFlag(ItemDetailAdditionFlags.updateStock)));
                        }
                        else
                        {
                            response.AppendError(Language.Translate(40899));
                        }
                    }
                    else if (item.ItemType == (int)ItemType.Contract && _documentManager.IsSale && !SolroMex.IsModuleActive(License.LicenseModules.ItemInformationsWarrantyContract))
                    {
                        response.AppendError(Language.Translate(40038));
                    }

                    // Any failure collected in the validate block marks the line Error and skips
                    // child-detail handling.
                    if (!response.Success)
                    {
                        _detail.SetStatus(ObjectStatus.Error);
                        return response;
                    }
                }

                // Runs with or without validation, but only when the body above ran.
                HandleChildDetails(flags);

                _detail.RaisePropertyChanged("Item");
            }

            if (response.Success)
            {
                // Clears the Error status set by an earlier failed attempt, which also stops the
                // gate above from re-running the body on the next identical call.
                _detail.ResetStatus(ObjectStatus.Error);
            }

            return response;
        }

        /// <summary>
        /// Offers a choice between the item's tax and its alternative tax. This happens only when
        /// SolroMex.IsPT and IsSubscription hold, the document is a sale, the call is not bulk, the
        /// item is not an attribute item, and AlternativeTaxId is positive. Otherwise taxCodeId is
        /// returned unchanged.
        /// </summary>
        private int HandleNormalItemTax(ItemBE item, int taxCodeId, bool isBulkOperation, bool isAttributeItem)
        {
            if (SolroMex.IsPT && SolroMex.IsSubscription && _documentManager.IsSale && !isBulkOperation && !isAttributeItem)
            {
                if (item.AlternativeTaxId > 0)
                {
                    var taxDb = new TaxCodeProvider(_currentDb);
                    XConfigTaxesBE taxCode = null;
                    XConfigTaxesBE taxAlternativeCode = null;
                    XConfigTaxGroupBE taxGroup = null;
                    // Both taxes are resolved in the document's tax region when it has one, else
                    // in the global default region.
                    if (_documentManager.CurrentDocument.TaxRegion != null)
                    {
                        // Document Tax Region is set. We should use it to find the matching Tax
                        taxCode = taxDb.GetPrimaryTax(taxCodeId, _documentManager.CurrentDocument.TaxRegion.Id);

                        // Terminal is not configured to NOT show Alternative Tax
                        if (!IniFile.TerminalConfiguration.TerminalMisc.NoAskForAlternativeTax)
                        {
                            // The alternative tax group is looked up only when the terminal allows
                            // asking, so with NoAskForAlternativeTax set, taxAlternativeCode stays
                            // null and no choice is made.
                            taxGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == item.AlternativeTaxId);
                            if (taxGroup != null)
                            {
                                taxAlternativeCode = taxDb.GetPrimaryTax(taxGroup.TaxCodeId, _documentManager.CurrentDocument.TaxRegion.Id);
                            }
                        }
                    }
                    else
                    {
                        // Document Tax Region is not set. We should use the default one
                        taxCode = taxDb.GetPrimaryTax(taxCodeId, GlobalVars.GlobalXConfigBE.RegionId);

                        // Terminal is not configured to NOT show Alternative Tax
                        if (!IniFile.TerminalConfiguration.TerminalMisc.NoAskForAlternativeTax)
                        {
                            taxGroup = GlobalVars.GlobalListTaxesGroups.FirstOrDefault(x => x.TaxId == item.AlternativeTaxId);
                            if (taxGroup != null)
                            {
                                taxAlternativeCode = taxDb.GetPrimaryTax(taxGroup.TaxCodeId, GlobalVars.GlobalXConfigBE.RegionId);
                            }
                        }
                    }

                    // Only ask for Alternative Tax if both Tax Codes don't match
                    if (taxCode != null && taxAlternativeCode != null && taxCode.Id != taxAlternativeCode.Id)
                    {
                        // Restaurantes e Bares devem escolher a taxa consoante zona mesa
                        if (SolroMex.XDProgram == License.XDProg.Restaurant || SolroMex.XDProgram == License.XDProg.Bar)
                        {
                            // Restaurant and bar programs choose without a prompt: the alternative
                            // tax applies only when the table's zone exists and has
                            // UseAlternativeTax set.
                            var zone = BoardZoneBO.GetInstance().GetZoneEntity(_documentManager.CurrentDocument.Table);
                            if (zone != null && zone.UseAlternativeTax)
                            {
                                taxCodeId = taxGroup.TaxCodeId;
                            }
                        }
                        else
                        {
                            // Tag 1 keeps the current tax and tag 2 picks the alternative; the
                            // first option is the default.
                            var options = new List<MessageOption>
                            {
                                new MessageOption(null, taxCode.Description, null)
                                {
                                    Tag = 1
                                },
                                new MessageOption(null, taxAlternativeCode.Description, null)
                                {
                                    Tag = 2
                                }
                            };
                            var result = MessageDispatcher.ShowOptionsMessage(true, "Indicar imposto", item.KeyId + " - " + item.Description, "Este artigo tem duas taxas de IVA configuradas.\nIndique a que pretende utilizar.", options, options[0]);
                            // A null result keeps the original tax id.
                            if (result != null && (int)result.Tag == 2)
                            {
                                taxCodeId = taxGroup.TaxCodeId;
                            }
                        }
                    }
                }
            }
            return taxCodeId;
        }

        /// <summary>
        /// Applies attributes to the line. When none are given, it asks the caller through
        /// RequestItemAttributes, but only if the item has attributes, the Attributes module is
        /// active, and the AttributesHolder column is not editable in the document.
        /// </summary>
        private FunctionResponse HandleAttributes(ItemBE item, ItemBE itemClone, List<ItemAttributeElement> attributes, bool isBulkOperation, int taxCodeId)
        {
            var response = new FunctionResponse(true);
            if (item.AttributeInfo.HasAttributes && SolroMex.IsModuleActive(License.LicenseModules.Attributes))
            {
                var taxIncluded = _detail.IsTaxIncluded;
                // Prices shown in the attribute request exclude tax for zero-rate lines and stock
                // documents.
                if (_detail.DefaultTaxRate == 0 || _documentManager.IsStock)
                {
                    taxIncluded = false;
                }

                if (attributes == null || attributes.Count == 0)
                {
                    if (!_documentManager.IsColumnEditable("AttributesHolder"))
                    {
                        if (RequestItemAttributes != null)
                        {
                            var args = new ItemAttributesRequestEventArgs
                            {
                                Cancel = true,
                                Item = itemClone,
                                TaxIncluded = taxIncluded,
                                PriceLine = GetPriceLine(_detail),
                                DetailManager = _documentManager.GetNewDetailManager(false),
                                Manager = _documentManager,
                                ItemSupplierData = _documentManager.ItemSupplierData
                            };

                            // Bulk operations cannot prompt, so an item that needs attributes
                            // becomes an error.
                            if (isBulkOperation)
                            {
                                response.AppendError(item.KeyId.ToUpper() + Language.Translate(40896));
                                return response;
                            }

                            RequestItemAttributes.Invoke(this, args);
                            // A cancelled request or an empty selection fails without adding an
                            // error message.
                            if (args.Cancel || args.Details == null || args.Details.Count == 0)
                            {
                                response.Success = false;
                                return response;
                            }

                            // The chosen attribute details are applied with the tax id resolved
                            // earlier, and the method returns without the check below.
                            HandleItemAttributes(args.Details, taxCodeId);
                            response.Success = true;

                            return response;
                        }
                    }
                }

                // In bulk mode, the attribute list must have exactly one entry per item attribute.
                if (attributes != null && item.AttributeInfo.Attributes.Count != attributes.Count && isBulkOperation)
                {
                    response.AppendError(item.KeyId.ToUpper() + Language.Translate(40897));
                    return response;
                }
            }

            // This check reads the cloned item on the line and runs whatever the module state is,
            // whenever attributes were passed.
            if (_detail.Item.AttributeInfo.HasAttributes && attributes != null && !SetItemAttributes(attributes, false, isBulkOperation))
            {
                response.AppendError(Language.Translate(40789));
                return response;
            }

            return response;
        }

        /// <summary>
        /// Runs only with the validate flag. Each check returns at the first failure, in this
        /// order: item type, availability for the document type, discontinued status.
        /// </summary>
        private FunctionResponse ValidateItem(ItemBE item, ItemDetailAdditionFlags flags, bool isBulkOperation, bool noValidateItemType)
        {
            var response = new FunctionResponse(true);
            if (flags.CheckFlag(ItemDetailAdditionFlags.validate))
            {
                if (!noValidateItemType && !response.Merge(ValidItemType(item, isBulkOperation)).Success)
                    return response;

                if (!flags.CheckFlag(ItemDetailAdditionFlags.SkipUnavailabilityCheck) && item.IsUnavailableTo(_documentManager.DocType))
                {
                    response.AppendError(Language.Translate(40610));
                    return response;
                }

                // A discontinued item is rejected in bulk mode and, when the prevention flag is
                // set, for non-admin users; otherwise the user confirms with No as the default.
                // When messages cannot be shown, it is accepted.
                if (item.Discontinued && !flags.CheckFlag(ItemDetailAdditionFlags.AllowDiscountinued))
                {
                    if (isBulkOperation)
                    {
                        response.AppendError(item.KeyId.ToUpper() + Language.Translate(40895));
                        return response;
                    }

                    if (FlagSettingsManager.HasFlag(AdvancedFlags.PreventDiscontinuedItemsUsage) && !SystemSettings.CurrentUser.IsAdmin)
                    {
                        response.AppendError(Language.Translate(40315, item.Description));
                        return response;
                    }

                    if (CanDisplayMessages)
                    {
                        if (MessageDispatcher.Show(Language.Translate(37543, item.KeyId), Language.Translate(37544), MessageButton.YesNo,
                            MessageImage.Question, MessageResult.No) == MessageResult.No)
                        {
                            response.Success = false;
                            return response;
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// In Edit state, removes this line's children from the document and recalculates. This
        /// relies on child rows sitting directly after their parent. Example: with Details [A, A1,
        /// A2, B] and A at index 0, idx starts at 1, A1 and then A2 are removed at index 1, and B
        /// stops the loop.
        /// </summary>
        private void HandleChildDetails(ItemDetailAdditionFlags flags)
        {
            if (flags.CheckFlag(ItemDetailAdditionFlags.resetChildDetails) && _detail.State == DetailStateType.Edit)
            {
                var idx = _documentManager.CurrentDocument.Details.IndexOf(_detail) + 1;
                while (idx < _documentManager.CurrentDocument.Details.Count && _documentManager.CurrentDocument.Details[idx].ParentGuid == _detail.Guid)
                {
                    _documentManager.CurrentDocument.Details.RemoveAt(idx);
                }
                _detail.ChildDetails.Clear();
                _documentManager.Calculate();
                // The line moves from Edit to Changed, so a later call with resetChildDetails
                // takes the second branch instead.
                _detail.State = DetailStateType.Changed;
            }
            else if (flags.CheckFlag(ItemDetailAdditionFlags.resetChildDetails) && !_detail.Item.TaxOverProfit && _detail.ChildDetails.Count > 0)
            {
                // Sometimes the child details are created even if the item doesn't tax overprofit
                // in that case we should empty the child details
                _detail.ChildDetails.Clear();
            }
        }

        /// <summary>
        /// Offers alternatives only when AlwaysShowAlternativeProducts is set and the document type
        /// is Sales. The handler must set Handled and a SelectedItem, or the original item is kept.
        /// </summary>
        private ItemBE CheckAndShowAlternativeItems(ItemBE item)
        {
            if (item == null || !FlagSettingsManager.HasFlag(AdvancedFlags.AlwaysShowAlternativeProducts))
            {
                // Just return current item if we should not check alternatives
                return item;
            }

            if (_documentManager.CurrentDocument.TypeEntity.DocumentType != (int)EDocumentType.Sales)
            {
                // Just return current item if document is not sales
                return item;
            }

            var alternativeItems = _stockProvider.GetAlternativeItems(item.KeyId);
            if (alternativeItems?.Count > 0 && ShowAlternativeItemRequest != null)
            {
                var request = new AlternativeItemRequest(Language.Translate(47223, item.KeyId.ToString(), item.Description), alternativeItems);
                ShowAlternativeItemRequest.Invoke(this, request);
                if (request.Handled && request.SelectedItem != null)
                {
                    return request.SelectedItem;
                }
            }

            return item;
        }

        /// <summary>
        /// Sets the line's cost price; composite items leave LastCostPrice as it was.
        /// </summary>
        public void SetLastCostPrice(SalesDocumentDetail detail)
        {
            // First Handle composite items
            if (detail.Item.ItemType == (int)ItemType.Composite)
            {
                return;
            }

            // Composition-based cost is used when the item has no purchase price, or when the
            // configuration asks for it. The null key is mapped to an empty string because
            // Dictionary.ContainsKey throws on null.
            if (detail.Item.PurchaseNetPrice == 0 || GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition)
            {
                if (GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(detail.ItemKeyId ?? string.Empty))
                {
                    var price = 0.0m;
                    // Components missing from the item dictionary are skipped. Example: X at 2 ×
                    // quantity 3 plus Y at 1.5 × quantity 2 gives 6 + 3 = 9.
                    foreach (var comp in GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId].Where(c => GlobalVars.GlobalDictionaryItems.ContainsKey(c.CompositionKeyId)))
                    {
                        var currentItem = GlobalVars.GlobalDictionaryItems[comp.CompositionKeyId];
                        price += currentItem.PurchaseNetPrice * comp.Quantity;
                    }

                    detail.LastCostPrice = price;
                    return;
                }
            }

            // Attributed lines take the net price at index 0 for their attribute combination; all
            // other lines take the item's purchase net price.
            if (detail.AttributesInfo != null && detail.HasAttributes())
            {
                detail.LastCostPrice = detail.Item.AttributeInfo.AttributePriceInfo.GetPrice(0, detail.ItemAttributes).NetPrice;
            }
            else
            {
                detail.LastCostPrice = detail.Item.PurchaseNetPrice;
            }
        }

        /// <summary>
        /// Lets other code raise RequestItemAttributes with this manager as sender.
        /// </summary>
        internal void OnRequestItemAttributes(ItemAttributesRequestEventArgs e)
        {
            RequestItemAttributes?.Invoke(this, e);
        }

        /// <summary>
        /// Reads the scale only for QuantityFromBalance items on sales, and not when the line came
        /// from a scale, in bulk mode, or with NotUseScales set.
        /// </summary>
        private void SetQuantityFromScale(ItemDetailAdditionFlags flags)
        {
            if (_detail.Item.QuantityFromBalance && _documentManager.IsSale && !flags.CheckFlag(ItemDetailAdditionFlags.fromScale) && !flags.CheckFlag(ItemDetailAdditionFlags.isBulkOperation) && !flags.CheckFlag(ItemDetailAdditionFlags.NotUseScales))
            {
                decimal scaleWeight = GetScaleWeight(_detail.Item);
                // A negative weight leaves the quantity unchanged, while zero is accepted.
                // Example: 0.350 sets quantity 0.350, and -1 changes nothing.
                if (scaleWeight >= 0)
                    _detail.Quantity = scaleWeight;
            }
        }
    }
}
