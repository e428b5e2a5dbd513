/*
 * Imports scale tickets, builds composite item components and applies advanced line discounts for
 * the sales line held in _detail, against _documentManager.CurrentDocument. Scale import turns
 * each ticket row with a known PLU into a committed line that is linked to the ticket by a
 * document reference. Composite handling collects component lines, either from a
 * RequestItemCompositeInfo handler or from the item's composite definition, and SetCompositeItems
 * attaches them to _detail while summing cost and, for fixed detail pricing, price. User input
 * arrives through events or dialogs, where a cancelled or missing answer gives a failure or -1.
 * Discount results are cached per Guid in _advancedDiscountSettingsDictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Scales;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
    {
        /// <summary>
        /// Returns the same number it writes to value: -1 when messages cannot be shown or the user
        /// does not pick the first option, otherwise a fresh reading from GetScaleWeight.
        /// </summary>
        private decimal FixUnstableWeight(ItemBE item, out decimal value)
        {
            var option1 = Language.Translate(24);
            value = -1m;
            if (!this.CanDisplayMessages)
                return value;
            var option2 = MessageDispatcher.ShowOptionsMessage(false, Language.Translate(38291), Language.Translate(38518), (string)null, new List<MessageOption>(2)
            {
                new MessageOption(option1),
                new MessageOption(Language.Translate(38432))
            }, null);
            // The reply is matched by its option text against option1, so the two options need
            // distinct labels; a null reply keeps -1.
            if (option2 != null && option2.Option == option1)
                value = this.GetScaleWeight(item);
            return value;
        }

        /// <summary>
        /// Raises QuantityRequest prefilled with the line's current quantity. An answer is accepted
        /// only if it is not cancelled and is above zero. With no handler, a cancel, or a value
        /// such as 0, the result is false and value is -1.
        /// </summary>
        private bool GetQuantityManually(ItemBE item, out decimal value)
        {
            if (this.QuantityRequest != null)
            {
                ItemQuantityEventArgs e = new ItemQuantityEventArgs()
                {
                    Value = this._detail.Quantity,
                    ItemKeyId = item.KeyId,
                    ItemDescription = item.Description
                };
                this.QuantityRequest((object)this, e);
                if (!e.Cancel && e.Value > 0M)
                {
                    value = e.Value;
                    return true;
                }
            }
            value = -1M;
            return false;
        }

        /// <summary>
        /// Turns a scale ticket into sales lines, one per ticket row whose PLU is above zero and
        /// matches a known item. Rows with PLU 0 or an unknown PLU are skipped. Returns false only
        /// when the ticket is already referenced by the document.
        /// </summary>
        public bool SetDataFromTicket(ScaleTicket ticket)
        {
            // A ticket is recognised by its Guid among the document's references, and those
            // references are added below, so the same ticket cannot be imported twice.
            if (this._documentManager.CurrentDocument.DocumentReferences.FirstOrDefault(x => x.OriginDocumentGuid == ticket.Guid) != null)
            {
                if (this.CanDisplayMessages)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(38609));
                return false;
            }
            ObservableCollection<SalesDocumentDetail> details = this._documentManager.CurrentDocument.Details;
            SalesDocumentDetail salesDocumentDetail = (SalesDocumentDetail)null;
            // A last line still in New state is taken out of the list and handed to Init for the
            // first imported row, so the ticket's first line takes its place. Lines in any other
            // state are kept and a fresh line is started.
            if (details.Count > 0)
            {
                salesDocumentDetail = details.Last<SalesDocumentDetail>();
                if (salesDocumentDetail.State == DetailStateType.New)
                    details.Remove(salesDocumentDetail);
                else
                    salesDocumentDetail = (SalesDocumentDetail)null;
            }
            foreach (ScaleTicketDetail std in ticket.Details)
            {
                if (std.Plu > 0)
                {
                    // The first item in the global list whose PLU matches is used.
                    ItemBE itemBe = GlobalVars.GlobalListItemBE.FirstOrDefault<ItemBE>((Func<ItemBE, bool>)(x => x.PLU == std.Plu));
                    if (itemBe != null)
                    {
                        if (salesDocumentDetail == null)
                            this.Init(false, false);
                        else
                        {
                            this.Init((SalesDocumentDetail)salesDocumentDetail, false, true);
                            // Cleared so that later rows start new lines through Init(false,
                            // false).
                            salesDocumentDetail = (SalesDocumentDetail)null;
                        }
                        this.SetItemID(itemBe.KeyId, true);
                        // The ticket weight becomes the line quantity.
                        this.SetQuantity(std.Weight, true, true, true, true, false);
                        // The ticket price is used as a tax-included price when the line has tax
                        // or the ticket price differs from the item's RetailPrice1. Otherwise the
                        // item's NetPrice1 is kept. Example: tax 0, RetailPrice1 2.50 and a ticket
                        // price of 2.50 take NetPrice1, while a ticket price of 3.00 calls
                        // SetTaxIncludedPrice(3.00).
                        if (this._detail.TaxValue.Tax != 0M || itemBe.RetailPrice1 != std.Price)
                            this.SetTaxIncludedPrice(std.Price);
                        else
                            this.SetNetPrice(itemBe.NetPrice1);
                        // The reference links the ticket row to this line. It is stored on the
                        // line and on the document, and the document copy is what the duplicate
                        // check reads.
                        DocumentReferenceBE entity = new DocumentReferenceBE()
                        {
                            RelationType = DocumentRelationType.ScaleTicket,
                            Quantity = std.Weight,
                            OriginDocumentGuid = ticket.Guid,
                            OriginBodyGuid = std.Guid,
                            DestinationDocumentGuid = this._documentManager.CurrentDocument.Guid,
                            DestinationBodyGuid = this._detail.Guid
                        };
                        this._detail.DetailReferences.Add(entity);
                        this._documentManager.CurrentDocument.DocumentReferences.Add(entity);
                        // Each line is committed before the next Init replaces _detail.
                        this.Commit(true, true, true);
                    }
                }
            }
            // Runs and returns true even when no row matched an item.
            this.Init(true, true);
            return true;
        }

        /// <summary>
        /// With no RequestItemCompositeInfo handler the result is success and no components are
        /// added. With a handler, the result succeeds only if the event is not cancelled, and the
        /// handler's DocumentDetails then become components.
        /// </summary>
        private FunctionResponse HandleCompositeItem(ItemBE item, bool updateStock)
        {
            FunctionResponse functionResponse = new FunctionResponse(true);
            if (this.RequestItemCompositeInfo != null)
            {
                functionResponse.Success = false;
                ItemCompositeInfoEventArgs e = new ItemCompositeInfoEventArgs()
                {
                    Item = item,
                    OriginalDetail = this._detail,
                    AttributeKeySuggestion = ItemAttributeElement.GetKey(this._detail.ItemAttributes)
                };
                this.RequestItemCompositeInfo((object)this, e);
                if (!e.Cancel)
                {
                    functionResponse.Success = true;
                    this.SetCompositeItems(item, updateStock, e.DocumentDetails);
                }
            }
            return functionResponse;
        }

        /// <summary>
        /// Attaches each component line to _detail.Components and derives the parent's unit costs
        /// from them. When the item uses FixedDetailPrice, it also derives the parent's price. A
        /// null or empty list returns at once and leaves components, costs and price untouched.
        /// </summary>
        private void SetCompositeItems(ItemBE item, bool updateStock, List<RalnoRa.Entities.SalesDocumentDetail> documentDetails)
        {
            if (documentDetails == null || documentDetails.Count <= 0)
                return;
            decimal num1 = 0M;
            decimal num2 = 0M;
            decimal num3 = 0M;
            foreach (SalesDocumentDetail documentDetail in documentDetails)
            {
                // Lines that carry AttributesInfo are priced from their attribute price lines in
                // CalculateTotalPrice.
                bool useAttributePrice = documentDetail.AttributesInfo != null;
                SalesDocumentDetailComponent detailComponent = this.FillSalesDocumentDetailComponent(documentDetail);
                if (detailComponent.Item.StockControl)
                {
                    // Stock-controlled components follow the document type's stock flow and are
                    // booked only when updateStock is set. Components without stock control get
                    // StockFlow.none.
                    detailComponent.StockFlow = (StockFlow)this._documentManager.CurrentDocument.TypeEntity.StockFlow;
                    if (updateStock)
                        this.UpdateDetailStock((DocumentDetail)detailComponent);
                }
                else
                    detailComponent.StockFlow = StockFlow.none;
                SalesDocumentDetail detail = this._detail;
                if (detail.Components == null)
                    detail.Components = new List<SalesDocumentDetailComponent>();
                this._detail.Components.Add(detailComponent);
                if (item.CompositePriceType == CompositePriceType.FixedDetailPrice)
                {
                    // A nonzero CompositeDetailsPriceType on the item overrides the price line
                    // chosen for the component.
                    int priceLine = (int)item.CompositeDetailsPriceType != 0 ? (int)item.CompositeDetailsPriceType : this.GetPriceLine(documentDetail);
                    RalnoRa.Entities.CommonStructures.PriceAndDiscounts priceAndDiscounts = this._priceTableManager.GetPriceAndDiscounts(priceLine, documentDetail.ItemKeyId);
                    num1 += this.CalculateTotalPrice(documentDetail, priceAndDiscounts, priceLine, useAttributePrice);
                }
                // Costs are summed weighted by component quantity.
                num2 += detailComponent.LastCostPrice * documentDetail.Quantity;
                num3 += detailComponent.AverageCostPrice * documentDetail.Quantity;
            }
            // Dividing by the parent quantity gives cost per parent unit. Example: 2 × 1.50 plus 1
            // × 3.00 with parent quantity 1 gives 6.00. A parent quantity of zero makes these
            // decimal divisions throw DivideByZeroException.
            this._detail.LastCostPrice = num2 / this._detail.Quantity;
            this._detail.AverageCostPrice = num3 / this._detail.Quantity;
            // The price is set only when the summed component price is positive, so composites
            // without fixed detail pricing keep their own price.
            if (!(num1 > 0M))
                return;
            this.SetPrice(num1);
        }

        /// <summary>
        /// Computes a component's price for its whole quantity, using the tax-included or net price
        /// depending on the parent line's IsTaxIncluded.
        /// </summary>
        private decimal CalculateTotalPrice(
          RalnoRa.Entities.SalesDocumentDetail detail,
          RalnoRa.Entities.CommonStructures.PriceAndDiscounts p,
          int priceLine,
          bool useAttributePrice)
        {
            bool isTaxIncluded = this._detail.IsTaxIncluded;
            if (useAttributePrice && priceLine >= 1 && priceLine <= 5)
                return this.GetAttributePrice(detail, priceLine, isTaxIncluded) * detail.Quantity;
            decimal num1 = !isTaxIncluded ? p.Prices.NetPrice : p.Prices.TaxIncludedPrice;
            decimal num2 = num1 * (p.Discounts.TotalPercentage / 100M);
            // The discounted unit price is rounded to the currency's decimals away from zero
            // before it is multiplied. Example: 9.99 with 12.5% gives 8.74125, which rounds to
            // 8.74, and quantity 2 gives 17.48.
            return System.Math.Round(num1 - num2, this._documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) * detail.Quantity;
        }

        private decimal GetAttributePrice(
          RalnoRa.Entities.SalesDocumentDetail detail,
          int priceLine,
          bool isTaxIncluded)
        {
            switch (priceLine)
            {
                case 2:
                    return isTaxIncluded ? detail.AttributesInfo.PriceLines.Line2.TaxIncludedPrice : detail.AttributesInfo.PriceLines.Line2.NetPrice;
                case 3:
                    return isTaxIncluded ? detail.AttributesInfo.PriceLines.Line3.TaxIncludedPrice : detail.AttributesInfo.PriceLines.Line3.NetPrice;
                case 4:
                    return isTaxIncluded ? detail.AttributesInfo.PriceLines.Line4.TaxIncludedPrice : detail.AttributesInfo.PriceLines.Line4.NetPrice;
                case 5:
                    return isTaxIncluded ? detail.AttributesInfo.PriceLines.Line5.TaxIncludedPrice : detail.AttributesInfo.PriceLines.Line5.NetPrice;
                default:
                    return isTaxIncluded ? detail.AttributesInfo.PriceLines.Line1.TaxIncludedPrice : detail.AttributesInfo.PriceLines.Line1.NetPrice;
            }
        }

        /// <summary>
        /// Builds component lines from the current item's composite definition without asking a
        /// handler, then books them with stock updates through SetCompositeItems.
        /// </summary>
        public void HandleCompositeItemForBulkOperation()
        {
            List<RalnoRa.Entities.SalesDocumentDetail> documentDetails = new List<RalnoRa.Entities.SalesDocumentDetail>();
            foreach (CompositeDetail compositeDetail in this.CurrentDetail.Item.CompositeDetails)
            {
                // Each definition is cloned, so the edits below do not touch the item's own
                // composite definitions.
                CompositeDetail component = (CompositeDetail)compositeDetail.Clone();
                // The key is checked after trimming, but DetailItemKey is set to the untrimmed
                // ComponentKeyId.
                if (component.DetailType == CompositeDetailType.Item && !string.IsNullOrEmpty(component.ComponentKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(component.ComponentKeyId.Trim()))
                    component.DetailItemKey = component.ComponentKeyId;
                // Proportional quantities are spread over CompositeNeededComponents. Example:
                // needed 4 and quantity 2 give 0.5 per parent unit. A value of 0 would make this
                // division throw.
                if (this.CurrentDetail.Item.CompositeNeededComponents != 1 && component.QuantityType == CompositeQuantityType.Proportional)
                    component.Quantity /= (decimal)this.CurrentDetail.Item.CompositeNeededComponents;
                // Components with attributes, with a batch type whose movement is not Entry, or
                // with serial numbers throw before SetCompositeItems runs. In that case none of
                // the components are added.
                if (component.HasAttributes())
                    throw new DetailValidationException(Language.Translate(47092, new string[] { component.DetailItemKey, component.Item.KeyId }));
                if (component.Item.BatchTypeId > 0 && component.Item.BatchType != null && component.Item.BatchType.MovementType != ItemMovementType.Entry)
                    throw new DetailValidationException(Language.Translate(47093, new string[] { component.DetailItemKey, component.Item.KeyId }));
                if (component.Item.SerialNumberTypeId > 0)
                    throw new DetailValidationException(Language.Translate(47094, new string[] { component.DetailItemKey, component.Item.KeyId }));
                // Each component line starts as a clone of the parent, is linked to it by
                // ParentGuid, and carries a zero price and empty batch and serial lists.
                RalnoRa.Entities.SalesDocumentDetail componentDetail = this.CurrentDetail.Clone(true, true, true);
                componentDetail.ParentGuid = this.CurrentDetail.Guid;
                componentDetail.State = DetailStateType.Edit;
                componentDetail.UnitPrice = 0M;
                componentDetail.Item = component.Item.Clone();
                // Example: a component quantity of 0.5 and a parent quantity of 3 give 1.5.
                componentDetail.Quantity = component.Quantity * componentDetail.Quantity;
                componentDetail.Batches = new List<ItemBatch>();
                componentDetail.ListItemSerialNumber = new List<ItemSerialNumber>();
                documentDetails.Add(componentDetail);
            }
            this.SetCompositeItems(this.CurrentDetail.Item, true, documentDetails);
        }

        /// <summary>
        /// Applies only to contract items. A null item or any other item type returns success.
        /// </summary>
        private FunctionResponse RequestItemIssue(RalnoRa.Entities.SalesDocumentDetail detail)
        {
            FunctionResponse functionResponse = new FunctionResponse(true);
            ItemBE itemBe = detail.Item;
            if (itemBe != null && itemBe.ItemType == (int)ItemType.Contract)
            {
                // Without the ConsignmentGoodsNew module, the response carries error 46604.
                if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ConsignmentGoodsNew))
                {
                    functionResponse.AppendError(Language.Translate(46604));
                }
                else
                {
                    // The issue dialog is raised only when the document's stock behaviour is not
                    // 1, its stock flow is not 0, and the item is stock-controlled.
                    bool canHandleDialog = SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ConsignmentGoodsNew) && this._documentManager.CurrentDocument.TypeEntity.StockBehaviour != 1 && this._documentManager.CurrentDocument.TypeEntity.StockFlow != 0 && detail.Item.StockControl;
                    if (canHandleDialog)
                    {
                        // The dialog is raised only while the line has no issues yet, or has just
                        // one issue that is still new.
                        canHandleDialog = detail.ItemIssues == null || detail.ItemIssues.Count == 0 || (detail.ItemIssues.Count == 1 && detail.ItemIssues[0].IsNew);
                    }
                    if (canHandleDialog)
                        functionResponse.Merge(this.HandleItemIssue(detail));
                }
            }
            return functionResponse;
        }

        /// <summary>
        /// Returns success when no RequestItemIssueInfo handler is attached, failure when the
        /// handler cancels, and success otherwise.
        /// </summary>
        private FunctionResponse HandleItemIssue(RalnoRa.Entities.SalesDocumentDetail detail)
        {
            FunctionResponse functionResponse = new FunctionResponse(true);
            if (this.RequestItemIssueInfo == null)
                return functionResponse;
            functionResponse.Success = false;
            RequestItemIssueInfoEventArgs e = new RequestItemIssueInfoEventArgs()
            {
                IsSales = this._documentManager.IsSale,
                OriginalDetail = detail,
                StockFlow = (StockFlow)this._documentManager.CurrentDocument.TypeEntity.StockFlow,
                ItemIssues = detail.ItemIssues
            };
            // For sales documents with stock behaviour 2, the flow passed to the handler is
            // reversed (outgoing to ingoing and the reverse). Other flows pass unchanged.
            if (this._documentManager.CurrentDocument.TypeEntity.StockBehaviour == 2 && this._documentManager.IsSale)
            {
                if (this._documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                    e.StockFlow = StockFlow.ingoing;
                else if (this._documentManager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.ingoing)
                    e.StockFlow = StockFlow.outgoing;
            }
            this.RequestItemIssueInfo((object)this, e);
            if (e.Cancel)
                return functionResponse;
            functionResponse.Success = true;
            return functionResponse;
        }

        /// <summary>
        /// Clones the base line as a one-unit line for the given item. Total, TotalAmount,
        /// TotalNetAmount and TotalIncome all take price, while taxes and the header discount are
        /// zero. Example: price 5 sets those four totals to 5.
        /// </summary>
        public RalnoRa.Entities.SalesDocumentDetail CreateItemDetailBasedOnItem(
          RalnoRa.Entities.SalesDocumentDetail baseDetail,
          ItemBE item,
          decimal price = 0.0M)
        {
            RalnoRa.Entities.SalesDocumentDetail documentDetail = baseDetail.Clone();
            documentDetail.Quantity = 1M;
            documentDetail.Description = item.Description;
            documentDetail.Item = item;
            // Null when no item group has the item's GroupId.
            documentDetail.ItemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault<ItemGroupBE>((Func<ItemGroupBE, bool>)(o => o.Id == item.GroupId));
            documentDetail.Total = price;
            documentDetail.TotalAmount = price;
            documentDetail.TotalNetAmount = price;
            documentDetail.TotalTaxes = 0M;
            documentDetail.TotalTaxAmount = 0M;
            documentDetail.TotalIncome = price;
            documentDetail.TaxValue = new RalnoRa.Entities.TaxValue()
            {
                Tax = 0M
            };
            documentDetail.HeaderDiscountAmount = 0M;
            return documentDetail;
        }

        /// <summary>
        /// Maps a line to a new component with its own Guid from each call. The line's quantity
        /// fills VolumeCount, Quantity and ComponentUnits, and the warehouses come from the
        /// manager's current _detail, not from the line. The costs come from the item's purchase
        /// net price and average cost, and batch and serial lists are assigned by reference.
        /// </summary>
        public SalesDocumentDetailComponent FillSalesDocumentDetailComponent(RalnoRa.Entities.SalesDocumentDetail detail)
        {
            return new SalesDocumentDetailComponent()
            {
              DocumentGuid = detail.DocumentGuid, 
              Guid = Guid.NewGuid(), 
              Item = detail.Item, 
              VolumeCount = detail.Quantity, 
              Quantity = detail.Quantity, 
              ComponentUnits = detail.Quantity, 
              AttributesInfo = detail.AttributesInfo, 
              Batches = detail.Batches,
              ListItemSerialNumber = detail.ListItemSerialNumber,
              OriginWarehouse = this._detail.OriginWarehouse, 
              DestinationWarehouse = this._detail.DestinationWarehouse, 
              LastCostPrice = detail.Item.PurchaseNetPrice, 
              AverageCostPrice = detail.Item.AverageCostPrice, 
              StockBehavior = (StockBehaviour)this._documentManager.CurrentDocument.TypeEntity.StockBehaviour
            };
        }

        /// <summary>
        /// Reverse mapping from a component to a line. It keeps the component's Guid and sets
        /// VolumeCount from Quantity. ComponentUnits, costs and DocumentGuid are not carried back,
        /// and a null component yields an empty new line.
        /// </summary>
        public RalnoRa.Entities.SalesDocumentDetail FillSalesDocumentDetail(
          SalesDocumentDetailComponent detailComponent)
        {
            RalnoRa.Entities.SalesDocumentDetail salesDocumentDetail = new RalnoRa.Entities.SalesDocumentDetail();
            if (detailComponent != null)
            {
                salesDocumentDetail.Guid = detailComponent.Guid;
                salesDocumentDetail.Item = detailComponent.Item;
                salesDocumentDetail.VolumeCount = detailComponent.Quantity;
                salesDocumentDetail.Quantity = detailComponent.Quantity;
                salesDocumentDetail.AttributesInfo = detailComponent.AttributesInfo;
                salesDocumentDetail.Batches = detailComponent.Batches;
                salesDocumentDetail.ListItemSerialNumber = detailComponent.ListItemSerialNumber;
                salesDocumentDetail.OriginWarehouse = detailComponent.OriginWarehouse;
                salesDocumentDetail.DestinationWarehouse = detailComponent.DestinationWarehouse;
                salesDocumentDetail.StockBehavior = detailComponent.StockBehavior;
            }
            return salesDocumentDetail;
        }

        private void AdvancedDiscountDetailSetup()
        {
            // Proceeds only when the document type applies discounts, the
            // AdvancedDiscounts_LoyaltyCard module is active, a discounts manager exists,
            // DocumentType is 0, CashierFlow is 1, and the invoice type is not "VCH".
            if (this._documentManager?.CurrentDocument?.TypeEntity == null || !this._documentManager.CurrentDocument.TypeEntity.DocumentsFlags.HasFlag((Enum)DocumentsFlags.ApplyDiscounts) || (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.AdvancedDiscounts_LoyaltyCard) || this._documentManager.DiscountsManager == null) || (this._documentManager.CurrentDocument.TypeEntity.DocumentType != 0 || this._documentManager.CurrentDocument.TypeEntity.CashierFlow != 1) || this._documentManager.CurrentDocument.InvoiceType == "VCH")
                return;
            DocumentHeaderBE salesHeader = new DocumentHeaderBE();
            salesHeader.FromItemTransaction(this._documentManager.CurrentDocument);
            DocumentBodyBE salesBody = new DocumentBodyBE();
            salesBody.FillFromSalesDocumentDetail(this._detail, this._documentManager.CurrentDocument);
            // Line discounts are computed for the current line alone, within its document header.
            List<AdvancedDiscountSettings> advancedDiscountSettingsList = this._documentManager.DiscountsManager.ApplyLineDiscounts(salesHeader, salesBody);
            if (advancedDiscountSettingsList == null)
                return;
            advancedDiscountSettingsList.ForEach((Action<AdvancedDiscountSettings>)(x =>
          {
              // A setting for an object already present replaces the earlier one, so at most one
              // setting is kept per affected object.
              if (this._advancedDiscountSettingsDictionary.ContainsKey(x.AffectedObjectId))
                  this._advancedDiscountSettingsDictionary[x.AffectedObjectId] = x;
              else
                  this._advancedDiscountSettingsDictionary.Add(x.AffectedObjectId, x);
          }));
        }

        public List<AdvancedDiscountSettings> GetAdvancedDiscountDetailsSettings()
        {
            List<AdvancedDiscountSettings> discountSettingsList = new List<AdvancedDiscountSettings>();
            // Returns settings in document line order, only for lines with an entry; settings
            // keyed to other objects are left out.
            discountSettingsList.AddRange(Enumerable.Select(Enumerable.Where(Enumerable.Cast<SalesDocumentDetail>(this._documentManager.CurrentDocument.Details), item => this._advancedDiscountSettingsDictionary.ContainsKey(item.Guid)), item => this._advancedDiscountSettingsDictionary[item.Guid]));
            return discountSettingsList;
        }

        public void ResetAdvancedDiscountDetailSettings(bool calculateSettings = false)
        {
            // The cache is always emptied first. It is refilled only when calculateSettings is
            // true and the module, manager, document type, cashier flow and invoice type
            // conditions hold.
            this._advancedDiscountSettingsDictionary = new Dictionary<Guid, AdvancedDiscountSettings>();
            if (!calculateSettings || !SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.AdvancedDiscounts_LoyaltyCard) || (this._documentManager.DiscountsManager == null || this._documentManager.CurrentDocument.TypeEntity.DocumentType != 0) || (this._documentManager.CurrentDocument.TypeEntity.CashierFlow != 1 || this._documentManager.CurrentDocument.InvoiceType == "VCH"))
                return;
            DocumentHeaderBE salesHeader = new DocumentHeaderBE();
            salesHeader.FromItemTransaction(this._documentManager.CurrentDocument);
            // Lines with a blank item key are skipped, and one header built above serves every
            // line.
            foreach (SalesDocumentDetail salesDetail in Enumerable.Where(this._documentManager.CurrentDocument.Details, x => !string.IsNullOrWhiteSpace(x.ItemKeyId)))
            {
                DocumentBodyBE salesBody = new DocumentBodyBE();
                salesBody.FillFromSalesDocumentDetail(salesDetail, this._documentManager.CurrentDocument);
                List<AdvancedDiscountSettings> advancedDiscountSettingsList = this._documentManager.DiscountsManager.ApplyLineDiscounts(salesHeader, salesBody);
                if (advancedDiscountSettingsList != null)
                {
                    advancedDiscountSettingsList.ForEach((Action<AdvancedDiscountSettings>)(x =>
                  {
                      if (this._advancedDiscountSettingsDictionary.ContainsKey(x.AffectedObjectId))
                          this._advancedDiscountSettingsDictionary[x.AffectedObjectId] = x;
                      else
                          this._advancedDiscountSettingsDictionary.Add(x.AffectedObjectId, x);
                  }));
                    // A line is flagged ItemOfferOrDiscount when its current discount equals the
                    // computed one: the percentage for DiscountPercentage changes and the amount
                    // for DiscountAmount changes. Example: a setting of 10% and a line
                    // TotalDiscountPercent of 10 flag the line. A null discount or any other
                    // change type flags nothing.
                    if (this._advancedDiscountSettingsDictionary.ContainsKey(salesDetail.Guid))
                    {
                      AdvancedDiscountSettings discountSettings1 = this._advancedDiscountSettingsDictionary[salesDetail.Guid];
                      AdvancedDiscountSettings.ChangeType changes = discountSettings1.Changes;
                      if (changes != AdvancedDiscountSettings.ChangeType.DiscountPercentage)
                      {
                        if (changes == AdvancedDiscountSettings.ChangeType.DiscountAmount)
                        {
                          decimal? discountAmount = salesDetail.DiscountAmount;
                          decimal amount = discountSettings1.Amount;
                          if ((discountAmount.GetValueOrDefault() == amount & discountAmount.HasValue))
                            salesDetail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                        }
                      }
                      else
                      {
                        decimal? discountPercent = salesDetail.TotalDiscountPercent;
                        decimal discountPercentage = discountSettings1.DiscountPercentage;
                        if ((discountPercent.GetValueOrDefault() == discountPercentage & discountPercent.HasValue))
                          salesDetail.SetStatus(ObjectStatus.ItemOfferOrDiscount);
                      }
                    }
                }
            }
        }

        public void Dispose()
        {
            base.Dispose();
            System.GC.SuppressFinalize((object)this);
            // Detaching the handlers stops later events from reaching listeners. Once
            // _documentManager is cleared, methods here that read it without a null check throw
            // NullReferenceException.
            this.ShowItemWarningMessage = null;
            this.ShowItemStockWarning = null;
            this.ShowAlternativeItemRequest = null;
            this.ItemTotalQuantityRequest = null;
            this.UpdateCurrentDetail = null;
            this.NewDetailInitialized = null;
            this.DetailMergeNotify = null;
            this.RequestExtraTableRecord = null;
            this.RequestAdvancementDocumentIdentifier = null;
            this._documentManager = null;
            this.RequestItemCompositeInfo = null;
            this.RequestItemIssueInfo = null;
        }
    }
}
