/*
 * Computes the money figures of one sales or purchase document line and moves that line into its
 * document. The price setters turn a gross or net unit price into both prices using the line's
 * main plus secondary tax rate, then recalculate through UpdateDetailTotals. That method derives
 * line totals, the header-discount share, tax amounts and a rounding difference, then refreshes
 * commission, cost prices and cost-change status. Most public members work on the shared _detail
 * field, while the internal calculators take the line as an argument so they can also run on
 * cloned child lines. Init and ResetIfNew fill _detail from document defaults; Commit places it in
 * the document, recalculates the header and starts a fresh line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Price = RalnoRa.Entities.CommonStructures.Price;

namespace RalnoRa.Business
{
    public partial class SalesDocumentDetailManager : DocumentDetailManager, IDisposable
    {
        /// <summary>
        /// The price is read as gross or net by the document's price mode.
        /// </summary>
        private FunctionResponse SetUnitPrice(SalesDocumentDetail detail, decimal unitPrice, bool forceUpdate, bool validate)
        {
            // Uses the current document's HasTaxIncludedPrices flag, so the price is read in the
            // document's own price mode.
            return SetUnitPrice(detail, unitPrice, forceUpdate, validate, _documentManager.CurrentDocument.HasTaxIncludedPrices);
        }

        /// <summary>
        ///     Recebe o preco a definir e verifica se é para atualizar as linhas do detalhe
        ///     e para validar se o preço é >= 0
        /// </summary>
        private FunctionResponse SetUnitPrice(SalesDocumentDetail detail, decimal unitPrice, bool forceUpdate,
            bool validate, bool priceIsTaxIncluded)
        {
            // The response starts as a success; only the negative-price check below turns it into
            // a failure with a translated message.
            var response = new FunctionResponse(true);

            // When validate is false a negative price is stored like any other value.
            if (validate)
                if (unitPrice < 0)
                {
                    response.Success = false;
                    response.ErrorList.Add(Localization.Language.Translate(38613));
                    return response;
                }

            // Gross mode keeps the given price as the tax-included price and derives the net one
            // by dividing by one plus the combined rate, rounded to the currency's item decimals:
            // 123 with 23% becomes 123 / 1.23 = 100. Net mode only sets UnitPrice.
            if (priceIsTaxIncluded)
            {
                // The price is read, changed and assigned back to detail.Price, so the line ends
                // up holding both new values.
                var productPrice = detail.Price;
                var taxAmount = detail.TaxValue.Tax + _detail.TaxValue.SecondaryTax;

                productPrice.TaxIncludedPrice = unitPrice;
                productPrice.NetPrice = Math.Round(unitPrice / (1M + taxAmount / 100),
                    _documentManager.CurrentDocument.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero);

                detail.Price = productPrice;
            }
            else
            {
                detail.UnitPrice = unitPrice;
            }

            // Totals are recalculated only when forceUpdate is set, so a caller changing several
            // fields can recalculate once at the end.
            if (forceUpdate)
                UpdateDetailTotals(detail, true);

            return response;
        }

        /// <summary>
        ///     Define o armazem de origem e verifica se é para atualizar as linhas do detalhe
        /// </summary>
        public bool SetOriginWarehouseId(int warehouseId, bool validate = true)
        {
            // SetProperty gets a local copy of the current warehouse. When the id is unchanged
            // nothing happens and true is returned.
            var currentWarehouseId = _detail.OriginWarehouse;
            if (SetProperty(ref currentWarehouseId, warehouseId))
            {
                _detail.OriginWarehouse = warehouseId;
                // Stock data is refreshed for the new warehouse before validation, so
                // ValidateDetailStock checks the stock of the warehouse just chosen.
                UpdateDetailStock(_detail);

                if (validate)
                {
                    var ret = ValidateDetailStock(_detail, true);
                    if (ret)
                    {
                        RaisePropertyChanged(nameof(_detail.OriginWarehouse));
                        OnUpdateCurrentDetail();
                        return true;
                    }

                    // On a failed stock check the new warehouse stays on the line, but no change
                    // notification is raised and false is returned.
                    return false;
                }

                // With validate false the change is kept without the property notification or
                // OnUpdateCurrentDetail.
                return true;
            }

            return true;
        }

        /// <summary>
        ///     Define a taxpoint date
        /// </summary>
        public bool SetTaxPointDate(DateTime taxPointDate)
        {
            // Plain overload that changes the date without adjusting the line's quantity from
            // stock.
            return SetTaxPointDate(taxPointDate, false);
        }

        public bool SetTaxPointDate(DateTime taxPointDate, bool recalculateQuantity)
        {
            var currentTaxPointDate = _detail.TaxPointDate;
            // SetProperty receives currentTaxPointDate by reference and may overwrite it, so the
            // old date is kept apart for the stock query below.
            var previousTaxPointDate = currentTaxPointDate;
            if (SetProperty(ref currentTaxPointDate, taxPointDate))
            {
                _detail.TaxPointDate = taxPointDate;
                //devolu??o de stock
                if (recalculateQuantity)
                {
                    // Reads the item's stock in the origin warehouse over the span between the
                    // earlier and the later of the old and new dates, whichever way the date
                    // moved, and adds its available quantity to the line's quantity.
                    var currentStock = _stockProvider.Get(_detail.ItemKeyId, _detail.OriginWarehouse,
                        previousTaxPointDate.MinDate(taxPointDate), previousTaxPointDate.MaxDate(taxPointDate));

                    _detail.Quantity += currentStock.AvailableQuantity;
                }

                RaisePropertyChanged("TaxPointdate");
                UpdateDetailStock(_detail);
            }

            // Returns true on every path, whether or not the date changed.
            return true;
        }

        public void SetExtraField(object value, EntityExtraField field)
        {
            // A null field is ignored; otherwise the value is stored under the field's name,
            // replacing any value already there.
            if (field != null) _detail.CustomValues[field.FieldName] = value;
        }

        private bool UpdateTotalDiscountPercentage(SalesDocumentDetail detail, decimal discountPercentage)
        {
            // The new total is compared with the current one under the path
            // CurrentDetail.DiscountPercent.TotalPercentage. On a change the line gets a new
            // DiscountPercentage built with only TotalPercentage set; the return value tells the
            // caller whether anything changed.
            var totalDiscountPercentage = detail.DiscountPercent.TotalPercentage;
            if (SetProperty(ref totalDiscountPercentage, discountPercentage,
                nameof(CurrentDetail) + "." + nameof(_detail.DiscountPercent) + "." +
                nameof(_detail.DiscountPercent.TotalPercentage)))
            {
                var discountPercent = new DiscountPercentage {TotalPercentage = totalDiscountPercentage};
                detail.DiscountPercent = discountPercent;

                return true;
            }

            return false;
        }

        private bool UpdateDiscountAmount(SalesDocumentDetail detail, decimal discountAmount)
        {
            var totalDiscountAmount = detail.DiscountAmount;

            // Same pattern for the line's discount amount: it is assigned only when it differs,
            // and the result says whether it did.
            if (SetProperty(ref totalDiscountAmount, discountAmount, nameof(CurrentDetail) + ".DiscountAmount"))
            {
                detail.DiscountAmount = totalDiscountAmount;
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Define o pre?o com IVA e calcula o pre?o s/IVA
        /// </summary>
        internal bool SetTaxIncludedPrice(decimal price)
        {
            // Builds a fresh Price and derives the net price from the gross one the same way as
            // SetUnitPrice, rounded to the currency's item decimals.
            var productPrice = new Price();
            var taxAmount = _detail.TaxValue.Tax + _detail.TaxValue.SecondaryTax;

            productPrice.TaxIncludedPrice = price;
            productPrice.NetPrice = Math.Round(price / (1M + taxAmount / 100),
                _documentManager.CurrentDocument.Currency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            _detail.Price = productPrice;

            // On purchase documents the net price also becomes the line's last cost price.
            if (_documentManager.IsPurchase) _detail.LastCostPrice = productPrice.NetPrice;

            // Advanced discount setup runs first. A positive line discount is then reapplied
            // through SetTotalDiscountPercentage; otherwise UpdateTotals recalculates directly.
            AdvancedDiscountDetailSetup();

            if (_detail.DiscountPercent.TotalPercentage > 0)
                SetTotalDiscountPercentage(_detail, _detail.DiscountPercent.TotalPercentage, true, false);
            else
                UpdateTotals();

            return true;
        }

        /// <summary>
        ///     Define o preco sem IVA e calcula o pre?o com IVA
        /// </summary>
        internal bool SetNetPrice(decimal price)
        {
            // Without a TaxValue nothing is changed and false is returned.
            if (_detail.TaxValue != null)
            {
                var taxAmount = _detail.TaxValue.Tax + _detail.TaxValue.SecondaryTax;
                // Tax on the net price at the combined rate, rounded to item decimals and added to
                // give the gross price: net 100 at 23% gives 23, so 123 tax included.
                var secTaxAmount = Math.Round(price * (taxAmount / 100), _documentManager.CurrentDocument.Currency.DecimalItemPlaces,
                    MidpointRounding.AwayFromZero);

                var tempPrice = new Price {NetPrice = price, TaxIncludedPrice = price + secTaxAmount};
                _detail.Price = tempPrice;

                if (_documentManager.IsPurchase)
                    _detail.LastCostPrice = price;

                AdvancedDiscountDetailSetup();

                if (_detail.DiscountPercent.TotalPercentage > 0)
                    SetTotalDiscountPercentage(_detail, _detail.DiscountPercent.TotalPercentage, true, false);
                else
                    UpdateTotals();
            }
            else
            {
                return false;
            }

            return true;
        }

        public void UpdateTotals()
        {
            // Recalculates the current line and raises change notifications for the totals that
            // change.
            UpdateDetailTotals(_detail, true);
        }

        public void UpdateTotals(bool NotifyChanges)
        {
            UpdateDetailTotals(_detail, NotifyChanges);
        }

        /// <summary>
        /// Derives every total of a line from its price, quantity, line discount, the document's
        /// header discount and its tax rates. Lines without a TaxValue or without an item key are
        /// left untouched. The last three steps refresh commission and cost data from the new
        /// totals.
        /// </summary>
        internal void UpdateDetailTotals(SalesDocumentDetail detail, bool NotifyChanges,
            bool ignoreHeaderDiscount = false)
        {
            if (detail.TaxValue == null)
                return;

            if (string.IsNullOrWhiteSpace(detail.ItemKeyId))
                return;

            var taxPercentage = detail.TaxValue.Tax + detail.TaxValue.SecondaryTax;
            decimal totalAmount, totalNetAmount, totalTaxAmount, roundValue;
            roundValue = 0;
            decimal total, totalIncome, tempHeaderDiscount;
            decimal headerDiscountPerc = 0;
            decimal taxIncidenceAmount = 0;
            decimal tempDiscountAmount;
            // Header discount applies only to item types that allow discounts and never to
            // returns. ignoreHeaderDiscount keeps it at 0, which the recursive calls for child
            // lines use.
            if (!((ItemType) detail.Item.ItemType).CanApplyDiscount() || detail.IsReturn)
                headerDiscountPerc = 0;
            else if (!ignoreHeaderDiscount)
                headerDiscountPerc = _documentManager.CurrentDocument.HeaderDiscountPercentage.TotalPercentage;

            // Comment lines are forced to a zero price, so all their totals come out zero.
            if (detail.Item.ItemType == (int) ItemType.comment)
                detail.Price = new Price {NetPrice = 0, TaxIncludedPrice = 0};

            if (_documentManager.CurrentDocument.HasTaxIncludedPrices)
            {
                // Gross quantity times price before discounts. The line discount is that figure's
                // TotalDiscountPercent share, so total is what remains: 2 × 61.50 = 123 with 10%
                // gives a discount of 12.30 and a total of 110.70.
                var totalWithDiscount = detail.Price.TaxIncludedPrice * detail.Quantity;
                var amountBasedOnLineDiscounts = totalWithDiscount - (detail.Price.TaxIncludedPrice * detail.Quantity) *
                                                 (detail.TotalDiscountPercent / 100); // valor total da venda com o desconto de linha
                tempDiscountAmount = (detail.Price.TaxIncludedPrice * detail.Quantity) -
                                     amountBasedOnLineDiscounts;

                total = Math.Round(totalWithDiscount - tempDiscountAmount,
                    _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                // Applies the header discount to the line total: 110.70 with 5% gives 105.165,
                // rounded away from zero to 105.17 with two decimals.
                totalAmount = Math.Round(total - total * (headerDiscountPerc / 100),
                    _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                // On sales of items taxed over profit, the line amount is split in two. The part
                // up to cost (last cost times quantity, capped at the line amount) is taxed at the
                // line's own rate. The remaining margin is taxed at the configured used-goods
                // rate.
                if (detail.Item.TaxOverProfit && _documentManager.IsSale == true)
                {
                    // Example: cost 40 and quantity 2 give 80 against a line amount of 105.17,
                    // leaving 25.17 as the margin part.
                    var valProfit = detail.LastCostPrice * detail.Quantity;
                    if (valProfit > totalAmount)
                        valProfit = totalAmount;

                    var valProfit_TaxMonetarySigla = totalAmount - valProfit;

                    var taxedDetails = new List<SalesDocumentDetail>();
                    var taxes = new List<TaxValue>();

                    var taxG = detail.TaxValue.Clone();
                    // Splits the gross cost part back into incidence and tax: 80 / 1.23 ≈ 65.04
                    // incidence and the rest is tax, so TaxTotalAmount equals the cost part again.
                    taxG.TaxIncidenceAmount = valProfit / (1M + taxG.Tax / 100);
                    taxG.TaxAmount = valProfit - taxG.TaxIncidenceAmount;
                    taxG.TaxTotalAmount = taxG.TaxIncidenceAmount + taxG.TaxAmount;
                    totalNetAmount = Math.Round(taxG.TaxIncidenceAmount, _documentManager.CurrentDocument.Currency.DecimalPlaces,
                        MidpointRounding.AwayFromZero);
                    totalIncome = taxG.TaxIncidenceAmount;
                    // The rounding difference is the rounded incidence minus the unrounded one.
                    roundValue = Math.Round(taxG.TaxTotalAmount / (1M + taxG.Tax / 100), _documentManager.CurrentDocument.Currency.DecimalPlaces,
                                     MidpointRounding.AwayFromZero) -
                                 taxG.TaxIncidenceAmount;

                    // The cost part becomes a child clone linked through ParentGuid. It has no
                    // stock movement, no discounts and no tax-over-profit flag, and carries only
                    // its part as total and as unit price per quantity.
                    var detailG = detail.Clone(true, true, true);
                    detailG.LastCostPrice = 0;
                    detailG.ParentGuid = detail.Guid;
                    detailG.Item.TaxOverProfit = false;
                    detailG.StockFlow = StockFlow.none;
                    detailG.TaxValue = taxG;
                    detailG.DiscountAmount = 0;
                    detailG.DiscountPercent = new DiscountPercentage();
                    detailG.HeaderDiscountAmount = 0;
                    detailG.Total = valProfit;
                    // Unit price is the part divided by Quantity, or 0 when Quantity is 0.
                    detailG.Price = detail.Quantity != 0
                        ? new Price {NetPrice = valProfit / detail.Quantity, TaxIncludedPrice = valProfit / detail.Quantity}
                        : new Price {NetPrice = 0, TaxIncludedPrice = 0};
                    // Recalculated without notifications and without header discount. Because the
                    // clone's item flag is false, this call takes the ordinary gross branch
                    // instead of splitting again.
                    UpdateDetailTotals(detailG, false, true);

                    taxes.Add(taxG);
                    taxedDetails.Add(detailG);


                    // The margin part is only created when a used-goods tax is configured and the
                    // margin is positive; its figures are added onto those of the cost part.
                    var taxNG = GetTaxValue(GlobalVars.GlobalXConfigBE.OtherConfigurations.TaxUsedGoods);
                    if (taxNG != null && valProfit_TaxMonetarySigla > 0)
                    {
                        taxNG = taxNG.Clone();
                        taxNG.TaxIncidenceAmount = valProfit_TaxMonetarySigla / (1M + taxNG.Tax / 100);
                        taxNG.TaxAmount = valProfit_TaxMonetarySigla - taxNG.TaxIncidenceAmount;
                        taxNG.TaxTotalAmount = taxNG.TaxIncidenceAmount + taxNG.TaxAmount;

                        totalNetAmount += Math.Round(taxNG.TaxIncidenceAmount,
                            _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        totalIncome += taxNG.TaxIncidenceAmount;
                        roundValue += Math.Round(taxNG.TaxTotalAmount / (1M + taxNG.Tax / 100), _documentManager.CurrentDocument.Currency.DecimalPlaces,
                                          MidpointRounding.AwayFromZero) -
                                      taxNG.TaxIncidenceAmount;

                        var detailNG = detail.Clone(true, true, true);
                        detailNG.LastCostPrice = 0;
                        detailNG.ParentGuid = detail.Guid;
                        detailNG.Item.TaxOverProfit = false;
                        detailNG.StockFlow = StockFlow.none;
                        detailNG.TaxValue = taxNG;
                        detailNG.DiscountAmount = 0;
                        detailNG.DiscountPercent = new DiscountPercentage();
                        detailNG.HeaderDiscountAmount = 0;
                        detailNG.Total = valProfit_TaxMonetarySigla;
                        detailNG.Price = new Price {NetPrice = valProfit_TaxMonetarySigla / detail.Quantity,
                            TaxIncludedPrice = valProfit_TaxMonetarySigla / detail.Quantity};
                        UpdateDetailTotals(detailNG, false, true);

                        taxes.Add(taxNG);
                        taxedDetails.Add(detailNG);
                    }


                    // The parent's TaxValues and ChildDetails are replaced, not appended, so each
                    // recalculation rebuilds the split from scratch.
                    detail.TaxValues.Clear();
                    detail.TaxValues.AddRange(taxes);

                    if (detail.TaxValues.Count > taxes.Count)
                        detail.TaxValues.RemoveAt(0);

                    detail.ChildDetails.Clear();
                    detail.ChildDetails.AddRange(taxedDetails);
                }
                else
                {
                    // Ordinary gross case: totalIncome is the unrounded net of the total before
                    // header discount. totalNetAmount is the rounded net after it. roundValue is
                    // rounded minus unrounded net: 105.17 / 1.23 ≈ 85.504 rounds to 85.50, leaving
                    // about -0.004.
                    totalIncome = total / (1M + taxPercentage / 100);
                    totalNetAmount = Math.Round(totalAmount / (1M + taxPercentage / 100),
                        _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    roundValue = Math.Round(totalAmount / (1M + taxPercentage / 100),
                                     _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) -
                                 totalAmount / (1M + taxPercentage / 100);
                    taxIncidenceAmount = totalIncome;
                }

                // Header discount expressed in gross terms: total before minus total after it.
                tempHeaderDiscount = total - totalAmount;
            }
            else
            {
                // Net mode: CalculateTotalNetAmount supplies the line discount and the income
                // after line discount; its own header-discounted result is discarded, so
                // headerDiscountPerc, which is 0 for returns and non-discountable types, is
                // applied here instead.
                CalculateTotalNetAmount(detail.Price.NetPrice, out tempDiscountAmount, out totalIncome,
                    out _, detail.Quantity, detail.TotalDiscountPercent);
                totalNetAmount = Math.Round(totalIncome - totalIncome * (headerDiscountPerc / 100),
                    _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                // Gross totals come from multiplying the net figures by one plus the combined
                // rate, before and after header discount.
                total = Math.Round(totalIncome * (1M + taxPercentage / 100),
                    _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);

                tempHeaderDiscount = totalIncome - totalNetAmount;
                totalAmount = Math.Round(totalNetAmount * (1M + taxPercentage / 100),
                    _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                taxIncidenceAmount = totalIncome;
            }

            // TotalTaxes is the tax before header discount and TotalTaxAmount the tax after it.
            var tempTotalTaxes = total - totalIncome;
            totalTaxAmount = totalAmount - totalNetAmount;

            // Main and secondary tax amounts come from the incidence. In the tax-over-profit
            // branch the incidence stays 0 here, and the split taxes sit in TaxValues instead.
            detail.TaxValue.TaxIncidenceAmount = taxIncidenceAmount;
            detail.TaxValue.TaxAmount = taxIncidenceAmount * (detail.TaxValue.Tax / 100);
            detail.TaxValue.SecondaryTaxAmount = taxIncidenceAmount * (detail.TaxValue.SecondaryTax / 100);
            detail.TaxValue.TaxTotalAmount = total;

            // Without notifications the fields are written directly. Otherwise each one goes
            // through SetProperty under a CurrentDetail path and is assigned only when its value
            // changed.
            if (!NotifyChanges)
            {
                detail.TotalAmount = totalAmount;
                detail.TotalNetAmount = totalNetAmount;
                detail.TotalTaxAmount = totalTaxAmount;
                detail.Total = total;
                detail.TotalIncome = totalIncome;
                detail.TotalTaxes = tempTotalTaxes;
                detail.DiscountAmount = tempDiscountAmount;
                detail.HeaderDiscountAmount = tempHeaderDiscount;
            }
            else
            {
                var currentTotalAmount = detail.TotalAmount;
                if (SetProperty(ref currentTotalAmount, totalAmount, nameof(CurrentDetail) + ".TotalAmount"))
                    detail.TotalAmount = totalAmount;

                var currentTotalNetAmount = detail.TotalNetAmount;
                if (SetProperty(ref currentTotalNetAmount, totalNetAmount, nameof(CurrentDetail) + ".TotalNetAmount"))
                    detail.TotalNetAmount = totalNetAmount;

                var currentTotalTaxAmount = detail.TotalTaxAmount;
                if (SetProperty(ref currentTotalTaxAmount, totalTaxAmount, nameof(CurrentDetail) + ".TotalTaxAmount"))
                    detail.TotalTaxAmount = totalTaxAmount;

                var currentTotal = detail.Total;
                if (SetProperty(ref currentTotal, total, nameof(CurrentDetail) + ".Total"))
                    detail.Total = total;

                var currentTotalIncome = detail.TotalIncome;
                if (SetProperty(ref currentTotalIncome, totalIncome, nameof(CurrentDetail) + ".TotalIncome"))
                    detail.TotalIncome = totalIncome;

                var currentTotalTaxes = detail.TotalTaxes;
                if (SetProperty(ref currentTotalTaxes, tempTotalTaxes, nameof(CurrentDetail) + ".TotalTaxes"))
                    detail.TotalTaxes = tempTotalTaxes;

                var currentDiscountAmount = detail.DiscountAmount;
                if (SetProperty(ref currentDiscountAmount, tempDiscountAmount, nameof(CurrentDetail) + ".DiscountAmount"))
                    detail.DiscountAmount = tempDiscountAmount;

                var currentHeaderDiscountAmount = detail.HeaderDiscountAmount;
                if (SetProperty(ref currentHeaderDiscountAmount, tempHeaderDiscount,
                    nameof(CurrentDetail) + ".HeaderDiscountAmount"))
                    detail.HeaderDiscountAmount = tempHeaderDiscount;
            }

            // Dependent values are refreshed after the totals in this order: commission, last
            // cost, last and average cost, then status, which compares against the freshly set
            // prices.
            detail.RoundValue = roundValue;
            UpdateDetailCommission(detail);
            SetLastCostPrice(detail);
            SetLastAndAverageCostPrice(detail);
            SetDetailStatus(detail);
        }

        private void SetDetailStatus(SalesDocumentDetail detail)
        {
            // Only purchase lines track this status. The flag is set when the line's net price
            // differs from the item's purchase net price rounded to the global currency decimals,
            // and cleared when they match.
            if (!_documentManager.IsPurchase) return;

            if (detail.NetPrice(true) !=
                Math.Round(detail.Item.PurchaseNetPrice, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero))
                detail.SetStatus(ObjectStatus.CostPriceChanged);
            else
                if (detail.ObjectStatus.HasFlag(ObjectStatus.CostPriceChanged))
                detail.ResetStatus(ObjectStatus.CostPriceChanged);
        }

        /// <summary>
        /// Net amounts with line and document header discounts, each stage rounded to currency
        /// decimals. For example, price 10, quantity 3 and 10% give 30 - 3 = 27, so the discount is
        /// 3 and income is 27. A 5% header discount then gives a net of 25.65.
        /// </summary>
        private void CalculateTotalNetAmount(decimal price, out decimal tempDiscountAmount, out decimal tempTotalIncome,
            out decimal totalNetAmount, decimal quantity, decimal totalDiscountPercent)
        {
            var amountBasedOnLineDiscounts = Math.Round(price * quantity - (price * quantity) *
                                                        (totalDiscountPercent / 100), _documentManager.CurrentDocument.Currency.DecimalPlaces,
                                                        MidpointRounding.AwayFromZero);

            tempDiscountAmount = Math.Round(price * quantity, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero) -
                                 amountBasedOnLineDiscounts;

            var headerDiscountPerc = _documentManager.CurrentDocument.HeaderDiscountPercentage.TotalPercentage;

            tempTotalIncome = Math.Round(price * quantity, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
            tempTotalIncome = tempTotalIncome - tempDiscountAmount;
            
            totalNetAmount = Math.Round(tempTotalIncome, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
            totalNetAmount = totalNetAmount - totalNetAmount * (headerDiscountPerc / 100);
            totalNetAmount = Math.Round(totalNetAmount, _documentManager.CurrentDocument.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Stock documents use their own rules. Otherwise the costs come from the stock movement of
        /// lines with StockBehavior 0 and known stock, or from the item's composition when the line
        /// moves no stock.
        /// </summary>
        public void SetLastAndAverageCostPrice(SalesDocumentDetail detail)
        {
            if (_documentManager.IsStock)
            {
                CalculatePcuPcmForStockDocs(detail);
            }
            else if (detail.StockFlow != StockFlow.none && detail.StockBehavior == 0 && detail.CurrentStock != null)
            {
                // Incoming stock gives a weighted average: 10 units at 5 plus 5 incoming at 8
                // gives (50 + 40) / 15 = 6. When stock plus quantity is not positive the average
                // becomes 0.
                if (detail.StockFlow == StockFlow.ingoing)
                    if (detail.CurrentStock.AvailableQuantity + detail.Quantity > 0)
                    {
                        // Sales value the incoming units at the line's last cost. Purchases value
                        // them at the line's net total and derive the last cost as net total per
                        // unit when the quantity is not zero.
                        if (_documentManager.IsSale)
                        {
                            detail.AverageCostPrice =
                                  (detail.CurrentStock.AverageCostPrice * detail.CurrentStock.AvailableQuantity +
                                   detail.LastCostPrice * detail.Quantity) /
                                  (detail.CurrentStock.AvailableQuantity + detail.Quantity);
                        }
                        else
                        {
                            if (detail.Quantity != 0)
                                detail.LastCostPrice = detail.TotalNetAmount / detail.Quantity;
                            detail.AverageCostPrice =
                                  (detail.CurrentStock.AverageCostPrice * detail.CurrentStock.AvailableQuantity +
                                   detail.TotalNetAmount) /
                                  (detail.CurrentStock.AvailableQuantity + detail.Quantity);
                        }
                    }
                    else
                        detail.AverageCostPrice = 0;
                else if (detail.StockFlow == StockFlow.outgoing || detail.StockFlow == StockFlow.transfer)
                    detail.AverageCostPrice = detail.CurrentStock.AverageCostPrice;
            }
            else if (detail.StockFlow == StockFlow.none && detail.StockBehavior == 0 &&
                     GlobalVars.GlobalXConfigBE.OtherConfigurations.CalculateItemAveragePriceByComposition &&
                     !string.IsNullOrWhiteSpace(detail.ItemKeyId) &&
                     GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(detail.ItemKeyId))
            {
                // Average cost of a composed item is the sum of each component's quantity times
                // its average cost in the origin warehouse; components without stock data add
                // nothing.
                var averageCostPrice = 0M;
                var stockProvider = new ItemStockProvider(_currentDb);

                foreach (var currentItemComposition in GlobalVars.GlobalDictionaryItemCompositions[detail.ItemKeyId])
                {
                    var currentStock = stockProvider.Get(currentItemComposition.CompositionKeyId, detail.OriginWarehouse);
                    if (currentStock != null)
                        averageCostPrice += currentItemComposition.Quantity * currentStock.AverageCostPrice;
                }

                detail.AverageCostPrice = averageCostPrice;
            }


            // IMEI ou similares devem refletir o custo na sua compra
            if (detail.Item.ItemType == (int)ItemTypeEnum.SerialNumber && detail.Quantity > 0)
            {
                // Serial-number items with a positive quantity override everything above: both
                // costs become the line's net total per unit.
                detail.LastCostPrice = detail.TotalNetAmount / detail.Quantity;
                detail.AverageCostPrice = detail.LastCostPrice;
            }
        }
        
        /// <summary>
        /// Cost rules for stock documents. Transfers copy both costs from stock. Incoming lines
        /// keep the stock's last cost unless it is zero, falling back to the item's purchase price
        /// when positive and otherwise to the line's net price. Incoming lines then average in the
        /// line's net total. Every other case uses that same fallback for last cost and the line's
        /// net price as average.
        /// </summary>
        private static void CalculatePcuPcmForStockDocs(SalesDocumentDetail detail)
        {
            if (detail.StockFlow == StockFlow.transfer && detail.CurrentStock != null)
            {
                detail.LastCostPrice = detail.CurrentStock.LastCostPrice;
                detail.AverageCostPrice = detail.CurrentStock.AverageCostPrice;
            }
            else if (detail.StockFlow == StockFlow.ingoing && detail.CurrentStock != null)
            {
                if (detail.CurrentStock.LastCostPrice == 0)
                {
                    if (detail.Item.PurchaseNetPrice > 0)
                        detail.LastCostPrice = detail.Item.PurchaseNetPrice;
                    else
                        detail.LastCostPrice = detail.Price.NetPrice;
                }
                else
                {
                    detail.LastCostPrice = detail.CurrentStock.LastCostPrice;
                }

                if (detail.CurrentStock.AvailableQuantity + detail.Quantity > 0)
                    detail.AverageCostPrice =
                        (detail.CurrentStock.AverageCostPrice * detail.CurrentStock.AvailableQuantity + detail.TotalNetAmount) /
                        (detail.CurrentStock.AvailableQuantity + detail.Quantity);
                else
                    detail.AverageCostPrice = 0;
            }
            else
            {
                if (detail.Item.PurchaseNetPrice > 0)
                    detail.LastCostPrice = detail.Item.PurchaseNetPrice;
                else
                    detail.LastCostPrice = detail.Price.NetPrice;

                detail.AverageCostPrice = detail.Price.NetPrice;
            }
        }

        /// <summary>
        /// Commission comes from the first positive value among item, item group and document
        /// entity. Failing those it comes from the line's employee, or from the document's salesman
        /// when the line's employee isn't found. An employee commission of 0 is still applied; with
        /// no employee found the line keeps its commission.
        /// </summary>
        internal void UpdateDetailCommission(SalesDocumentDetail detail)
        {
            if (detail.Item.Commission > 0)
            {
                detail.Commission = detail.Item.Commission;
                return;
            }

            if (detail.ItemGroup != null && detail.ItemGroup.Commission > 0)
            {
                detail.Commission = detail.ItemGroup.Commission;
                return;
            }

            if (_documentManager.CurrentDocument.Entity != null && _documentManager.CurrentDocument.Entity.Commission > 0)
            {
                detail.Commission = _documentManager.CurrentDocument.Entity.Commission;
                return;
            }

            //a prioridade deve ser do vendedor da linha, pq pode ser diferente
            //do documento
            var currentUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == detail.UserId);
            if (currentUser == null)
                currentUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _documentManager.CurrentDocument.SalesManId);
            if (currentUser != null) detail.Commission = currentUser.Commission;
        }

        #region "Public Events"

        /// <summary>
        /// A fresh empty line is added to the document by default; the overload that takes an
        /// existing line does not add it by default.
        /// </summary>
        public void Init(bool AddToHeader = true, bool notify = true)
        {
            Init(new SalesDocumentDetail(), AddToHeader, notify);
        }

        public void Init(SalesDocumentDetail detail, bool AddToHeader = false, bool notify = true)
        {
            Init(detail, AddToHeader, notify, true);
        }

        private void Init(SalesDocumentDetail detail, bool AddToHeader, bool notify, bool resetIdNew)
        {
            // The discount-amount flag is cleared every time a line becomes current.
            _discountAmountSet = false;

            if (detail == null)
                detail = new SalesDocumentDetail();

            _detail = detail;

            // Only new lines get defaults, and only when resetIdNew is set. Stock flow follows the
            // document type unless the item has no stock control, which gives none.
            if (_detail.State == DetailStateType.New & resetIdNew)
            {
                _detail.Quantity = 1;
                _detail.OriginWarehouse = _documentManager.DefaultWarehouseId;
                _detail.DestinationWarehouse = _documentManager.DestinationWarehouseId;
                if (_detail.Item == null)
                    _detail.StockFlow = (StockFlow) _documentManager.CurrentDocument.TypeEntity.StockFlow;
                else
                    _detail.StockFlow = detail.Item.StockControl
                        ? (StockFlow) _documentManager.CurrentDocument.TypeEntity.StockFlow
                        : StockFlow.none;
                _detail.TaxPointDate = _documentManager.DefaultTaxPointDate;
                _detail.UserId = _documentManager.SalesmanId; 
                _detail.CloseUserId = _documentManager.CloseUserId;
                _detail.IsTaxIncluded = _documentManager.CurrentDocument.HasTaxIncludedPrices;
                _detail.TotalDiscountPercent = _documentManager.CustomerLineDiscount;
                _detail.DocumentGuid = _documentManager.CurrentDocument.Guid;
            }

            // Adding to the header happens whatever the line's state is.
            if (AddToHeader)
            {
                _detail.DocumentGuid = _documentManager.CurrentDocument.Guid;
                _documentManager.CurrentDocument.Details.Add(_detail);
            }

            // Listeners learn whether the initialized line is new.
            if (notify && NewDetailInitialized != null)
                NewDetailInitialized.Invoke(this,new DetailUpdatedEventArgs(_detail, _detail.State == DetailStateType.New));
        }

        public void ResetIfNew()
        {
            // Only new lines are reset; lines already committed are left as they are.
            if (_detail.State == DetailStateType.New)
            {
                _detail.Item = new ItemBE();
                _detail.ItemKeyId = string.Empty;
                _detail.Description = string.Empty;
                _detail.Quantity = 1;
                _detail.OriginWarehouse = _documentManager.DefaultWarehouseId;
                _detail.DestinationWarehouse = _documentManager.DestinationWarehouseId;
                _detail.StockFlow = (StockFlow) _documentManager.CurrentDocument.TypeEntity.StockFlow;
                _detail.TaxValue = new TaxValue();
                _detail.TaxPointDate = _documentManager.DefaultTaxPointDate;
                _detail.Price = new Price();
                _detail.IsTaxIncluded = _documentManager.CurrentDocument.HasTaxIncludedPrices;
                _detail.DocumentGuid = _documentManager.CurrentDocument.Guid;
                _detail.TotalDiscountPercent = _documentManager.CustomerLineDiscount;
                _detail.Batches = new List<ItemBatch>();
                _detail.ListItemSerialNumber = new List<ItemSerialNumber>();
                _detail.Components = new List<SalesDocumentDetailComponent>();
                _detail.AverageCostPrice = 0;
                _detail.LastCostPrice = 0;
                _detail.StockData = new List<ItemStock>();
                _detail.CurrentStock = new ItemStock();
                _detail.Total = 0;
                _detail.TotalAmount = 0;
                _detail.TotalNetAmount = 0;
                _detail.TotalPrintAmount = 0;
                _detail.TotalTaxes = 0;
                _detail.TotalTaxes = 0;
                _detail.DiscountSetByUser = false;
                _detail.DiscountWasEvaluated = false;

                // With ItemKeyId now empty, UpdateDetailTotals returns at its item-key check, so
                // the zeroed totals set above are kept.
                UpdateDetailTotals(_detail, false);

                if (_detail.State == DetailStateType.New)
                    OnUpdateCurrentDetail();

                if (NewDetailInitialized != null && _detail.State == DetailStateType.New)
                    NewDetailInitialized.Invoke(this, new DetailUpdatedEventArgs(_detail, true));
            }
        }

        /// <summary>
        /// Places the current line in the document, recalculates the header and, for a new line,
        /// starts the next one. Returns false when any step throws.
        /// </summary>
        public bool Commit(bool calculateHeader = true, bool addToHeader = true, bool addAssociatedItems = true)
        {
            try
            {
                var prevDetailState = _detail.State;
                if (_detail.State != DetailStateType.Edit)
                {
                    // New lines are added to the document only when addToHeader is set; lines in
                    // other states already belong to it.
                    if (_detail.State == DetailStateType.New & addToHeader)
                    {
                        _detail.DocumentGuid = _documentManager.CurrentDocument.Guid;
                        // A child line is inserted after the line whose Guid matches its
                        // ParentGuid. When none matches, insertTo stays -1 and the line is not
                        // placed in the document.
                        if (_detail.ParentGuid != Guid.Empty)
                        {
                            var insertTo = -1;
                            for (var i = 0; i < _documentManager.CurrentDocument.Details.Count; i++)
                                if (_documentManager.CurrentDocument.Details[i].Guid == _detail.ParentGuid)
                                    insertTo = insertTo <= 0 ? i : 1;

                            if (insertTo >= 0)
                                _documentManager.CurrentDocument.Details.Insert(insertTo + 1, _detail);
                        }
                        else
                        {
                            _documentManager.CurrentDocument.Details.Add(_detail);
                        }
                    }

                    // Marking the line as Edit makes a second Commit skip this block, so ecotaxes
                    // and associated items are handled once per line.
                    _detail.State = DetailStateType.Edit;
                    var currentDetail = _detail;

                    HandleEcotaxes(currentDetail,true);
                    if (addAssociatedItems)
                        HandleAssociatedItems(currentDetail);
                }

                _detail.SystemEntryDate = DateTime.Now;
                // The header is recalculated after the line is in the document, so document totals
                // include it.
                if (calculateHeader) _documentManager.Calculate();

                if (_documentManager.IsSale)
                {
                    _documentManager.DisplayManager.ShowNewDetailMessage(_documentManager.CurrentDocument, _detail);
                }

                _documentManager.OnPropertyChanged(nameof(_documentManager.CanChangeTaxCalculationType));

                // A committed new line is replaced by a fresh line that is not added to the
                // document, ready for the next entry.
                if (prevDetailState == DetailStateType.New)
                    Init(false);

                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged, the current line is replaced by a fresh one and false
                // is returned.
                Log.Write(e);
                Init(false);
                return false;
            }
        }

        public bool ValidateDetail(bool notify = true)
        {
            // Validates the current line, passing on whether to notify.
            return ValidateDetail(_detail, notify);
        }

        #endregion
    }
}
