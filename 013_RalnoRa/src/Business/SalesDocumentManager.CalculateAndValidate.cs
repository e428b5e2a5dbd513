/*
 * Computes a sales document's totals and its per-tax summary, and validates the document before it
 * is saved. Calculate walks every detail once, building the document totals and a per-tax-Id
 * accumulator, and rounds each tax entry to the currency's decimal places. It then moves the
 * rounding remainders back onto matching detail lines one currency unit at a time, and afterwards
 * writes holding tax, document totals and payment amounts. Validate runs ItemTransactionValidator
 * first and only on success assigns the salesman and goes on to batches, serial numbers, loyalty,
 * discounts, item contracts and new items. Item-contract processing can drop or merge detail lines
 * and calls Calculate again after changing them, so totals follow the final detail list.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using RalnoRa.Framework;
    using RalnoRa;
    
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        public override void Calculate()
        {
            // Running sums for one pass over the details; they are written to the document only
            // after the rounding distribution below has adjusted totalAmount and totalNetAmount.
            decimal income = 0;
            decimal taxes = 0;
            decimal serviceTaxes = 0;
            decimal totalAmount = 0;
            decimal totalNetAmount = 0;
            decimal totalDiscountAmount = 0;
            decimal totalTaxAmount = 0;
            decimal shipmentCosts = 0;
            decimal shipmentNetCosts = 0;
            decimal _headerDiscountAmount = 0;
            decimal valuesAdditions = 0;
            decimal valuesDeductions = 0;
            // Split of detail.Total between lines whose item type accepts a header discount and
            // lines that don't; used only by the tax-included header-discount reconciliation after
            // the tax summary is rounded.
            decimal _accCanApplyDiscountsTotal = 0;
            decimal _accCantApplyDiscountsTotal = 0;
            decimal itemsConfigsBeAdvacementAmount = 0;
            decimal itemsConfigsBeTaxIncludedAdvacementAmount = 0;
            decimal returnedGoods = 0;


            // taxListAU collects unrounded amounts per tax Id across all details; taxList receives
            // the rounded entries that become _document.Taxes.
            List<TaxValue> taxList = new List<TaxValue>();
            Dictionary<int, TaxValue> taxListAU = new Dictionary<int, TaxValue>();
            foreach (SalesDocumentDetail detail in _document.Details)
            {
                // Detail totals are refreshed only for lines that carry a TaxValue; other lines
                // keep whatever totals they already hold.
                if (detail.TaxValue != null)
                    _detailManager.UpdateDetailTotals(detail, false, false);
                
                // The branches are exclusive in this order, so a returned line is never also
                // counted as shipment, advance or deduction. returnedGoods is built as the negated
                // sum of the returned lines' TotalAmount.
                if (detail.IsReturn)
                    returnedGoods -= detail.TotalAmount;
                else if (detail.Item.ItemType == (short)ItemType.ShipmentCosts)
                {
                    shipmentCosts += detail.TotalAmount;
                    shipmentNetCosts += detail.TotalNetAmount;
                }
                else if (detail.Item.ItemType == (short)ItemType.Advance)
                {
                    itemsConfigsBeTaxIncludedAdvacementAmount += detail.TotalAmount;
                    itemsConfigsBeAdvacementAmount += detail.TotalNetAmount;
                }
                else if (detail.Item.ItemType == (short)ItemType.InsuranceDeductible ||
                   (detail.Item.IsUndeductableEcoTax() && !detail.Item.IsInformativeEcoTax()))
                {
                    // Positive amounts count as additions; zero and negative amounts go to
                    // deductions as absolute values, e.g. -15 adds 15 to valuesDeductions.
                    if (detail.TotalAmount > 0)
                        valuesAdditions += detail.TotalAmount;
                    else
                        valuesDeductions += Math.Abs(detail.TotalAmount);
                }

                // eco taxes, returns and cashier items sold outside a cashier document don't count for the totals
                bool excludedFromTotals = detail.Item.IsInformativeEcoTax() || detail.Item.IsUndeductableEcoTax() || detail.IsReturn || detail.CashierItemSoldWithoutCashierDocument(_document);

                // Insurance deductibles are left out of the main totals as well, although they
                // still feed valuesAdditions/valuesDeductions above and the tax summary below.
                if (detail.Item.ItemType != (short)ItemType.InsuranceDeductible && !excludedFromTotals)
                {
                    income += detail.TotalIncome;
                    taxes += detail.TotalTaxes;
                    serviceTaxes += detail.ServiceTaxValue;
                    totalAmount += detail.TotalAmount;
                    totalNetAmount += detail.TotalNetAmount;
                    totalDiscountAmount += detail.DiscountAmount;
                    totalTaxAmount += detail.TotalTaxAmount;
                    _headerDiscountAmount += detail.HeaderDiscountAmount;

                    // detail.Total is split by whether the item type accepts a discount, giving
                    // the base for the tax-included header-discount check later.
                    if (((ItemType)detail.Item.ItemType).CanApplyDiscount())
                        _accCanApplyDiscountsTotal += detail.Total;
                    else
                        _accCantApplyDiscountsTotal += detail.Total;
                }

                // Assigned on every iteration, so after the loop it holds the sum over all
                // returned lines.
                _document.TotalReturnedGoods = returnedGoods;
                // The tax summary skips only returns and cashier items sold outside a cashier
                // document. Eco-tax lines and insurance deductibles still contribute tax here,
                // even though they are left out of the totals.
                if (!(detail.IsReturn || detail.CashierItemSoldWithoutCashierDocument(_document)))
                {
                    // taxDiscountPercentage starts at 0 for each detail, so lines of excluded item
                    // types get no header-discount reduction.
                    decimal detTaxTotalAmount, detTaxIncidenceAmount, taxDiscountPercentage = 0;
                    List<TaxValue> detailTaxes = new List<TaxValue>();
                    // Outside tax-over-profit sales, only detail.TaxValue is used; a line without
                    // one adds nothing to the tax summary.
                    if (detail.Item.TaxOverProfit && IsSale)
                    {
                        // Tax-over-profit sales contribute every entry in detail.TaxValues, so a
                        // single line can add to several tax Ids.
                        foreach (TaxValue taFr in detail.TaxValues)
                            detailTaxes.Add(taFr.Clone());
                    }
                    else if (detail.TaxValue != null)
                        detailTaxes.Add(detail.TaxValue.Clone());

                    foreach (TaxValue ta in detailTaxes)
                    {
                        // Entries with Id 0 are ignored and never reach the summary.
                        if (ta != null && ta.Id != 0)
                        {
                            // The header discount reduces the tax base for every item type except
                            // advances, shipment costs, returnable packages and tax-over-profit
                            // items.
                            if (detail.Item.ItemType != (int)ItemType.Advance && detail.Item.ItemType != (int)ItemType.ShipmentCosts && 
                                detail.Item.ItemType != (int)ItemType.ReturnablePackage && 
                                !detail.Item.TaxOverProfit)
                                taxDiscountPercentage = _document.HeaderDiscountPercentage.TotalPercentage;

                            // The combined rate is used to move between the gross and net amounts,
                            // e.g. Tax 23 and SecondaryTax 0 gives 23.
                            decimal taxPerc = ta.Tax + ta.SecondaryTax;

                            // With tax-included prices the gross amount is discounted first and
                            // the net is derived from it; otherwise the net is discounted first
                            // and the gross is derived from it. Example (tax included):
                            // TaxTotalAmount 123, 10% discount gives 110.7, and 110.7 / 1.23 gives
                            // an incidence of 90.
                            if (_document.HasTaxIncludedPrices)
                            {
                                detTaxTotalAmount = (ta.TaxTotalAmount - ta.TaxTotalAmount * (taxDiscountPercentage / 100));
                                detTaxIncidenceAmount = detTaxTotalAmount / (1 + taxPerc / 100);
                            }
                            else
                            {
                                // Example (tax excluded): TaxIncidenceAmount 100, 10% discount
                                // gives 90, and 90 × 1.23 gives 110.7.
                                detTaxIncidenceAmount = (ta.TaxIncidenceAmount - ta.TaxIncidenceAmount * (taxDiscountPercentage / 100));
                                detTaxTotalAmount = detTaxIncidenceAmount * (1 + taxPerc / 100);
                            }

                            // The first line for a tax Id stores its own entry as the accumulator
                            // and overwrites its amounts with this line's discounted values; later
                            // lines with the same Id add onto that stored entry.
                            if (!taxListAU.ContainsKey(ta.Id))
                            {
                                taxListAU.Add(ta.Id, ta);
                                ta.TaxTotalAmount = detTaxTotalAmount;
                                ta.TaxIncidenceAmount = detTaxIncidenceAmount;
                                ta.TaxAmount = detTaxTotalAmount - detTaxIncidenceAmount;
                                // Only the main tax part is rounded per line; the secondary part
                                // takes whatever is left of TaxAmount.
                                ta.MainTaxAmount = Math.Round(detTaxIncidenceAmount * (ta.Tax / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                ta.SecondaryTaxAmount = ta.TaxAmount - ta.MainTaxAmount;

                                // TotalRoundValue/NetRoundValue start as the amounts the lines
                                // actually carry. For tax-over-profit sales these are the per-line
                                // rounded tax amounts, otherwise the line's TotalAmount and
                                // TotalNetAmount. The loop after this one subtracts the rounded
                                // tax totals from them to get the remainders to spread.
                                if (detail.Item.TaxOverProfit && IsSale)
                                {
                                    ta.TotalRoundValue = Math.Round(ta.TaxTotalAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                    ta.NetRoundValue = Math.Round(ta.TaxIncidenceAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    ta.TotalRoundValue = detail.TotalAmount;
                                    ta.NetRoundValue = detail.TotalNetAmount;
                                }
                            }
                            else
                            {
                                TaxValue current = taxListAU[ta.Id];
                                current.TaxTotalAmount += detTaxTotalAmount;
                                current.TaxIncidenceAmount += detTaxIncidenceAmount;
                                current.TaxAmount += detTaxTotalAmount - detTaxIncidenceAmount;
                                current.MainTaxAmount += Math.Round(detTaxIncidenceAmount * (ta.Tax / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                current.SecondaryTaxAmount += current.TaxAmount - ta.MainTaxAmount;

                                if (detail.Item.TaxOverProfit && IsSale)
                                {
                                    current.TotalRoundValue += Math.Round(detTaxTotalAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                    current.NetRoundValue += Math.Round(detTaxIncidenceAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    current.TotalRoundValue += detail.TotalAmount;
                                    current.NetRoundValue += detail.TotalNetAmount;
                                }
                            }
                        }
                    }
                }
            }

            // totalAmountOfTaxes sums the rounded gross per tax and is compared with the
            // discounted document total below.
            decimal totalAmountOfTaxes = 0;
            foreach (KeyValuePair<int, TaxValue> ta in taxListAU)
            {
                // Each accumulated entry is cloned and rounded to the currency's decimal places,
                // and the clone is what goes into the summary.
                TaxValue taV = ta.Value.Clone();
                decimal taxPerc = taV.Tax + taV.SecondaryTax;
                // Only one side is rounded from the accumulated value; the other is derived from
                // it, so gross and net keep the tax ratio. Example: accumulated total 110.704
                // rounds to 110.70, and 110.70 / 1.23 gives a net of 90.00.
                if (_document.HasTaxIncludedPrices)
                {
                    taV.TaxTotalAmount = Math.Round(ta.Value.TaxTotalAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    taV.TaxIncidenceAmount = Math.Round(taV.TaxTotalAmount / (1 + taxPerc / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }
                else
                {
                    taV.TaxIncidenceAmount = Math.Round(ta.Value.TaxIncidenceAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    taV.TaxTotalAmount = Math.Round(taV.TaxIncidenceAmount * (1 + taxPerc / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }

                taV.TaxAmount = taV.TaxTotalAmount - taV.TaxIncidenceAmount;
                taV.MainTaxAmount = Math.Round(taV.TaxIncidenceAmount * (taV.Tax / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                taV.SecondaryTaxAmount = taV.TaxAmount - taV.MainTaxAmount;
                // What is left is the gap between the amounts on the lines and the rounded
                // summary. Example: lines total 110.71 and the rounded tax total is 110.70, so
                // TotalRoundValue becomes 0.01 and must be removed from one line.
                taV.TotalRoundValue -= taV.TaxTotalAmount;
                taV.NetRoundValue -= taV.TaxIncidenceAmount;
                taxList.Add(taV);
                totalAmountOfTaxes += taV.TaxTotalAmount;
            }

            if (_document.HasTaxIncludedPrices)
            {
                // With tax-included prices and a header discount, the discounted document total is
                // checked against the sum of the rounded tax totals. The discount is applied and
                // rounded only on the discountable part, and the non-discountable part is added
                // back unchanged.
                if (_document.HeaderDiscountPercentage.TotalPercentage > 0)
                {
                    _accCanApplyDiscountsTotal = Math.Round(_accCanApplyDiscountsTotal - _accCanApplyDiscountsTotal * (_document.HeaderDiscountPercentage.TotalPercentage / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    _accCanApplyDiscountsTotal += _accCantApplyDiscountsTotal;
                    // The whole difference is charged to the first tax with a rate above zero, or
                    // to the first entry when every rate is zero. Its net and split are then
                    // recomputed from the new gross.
                    if (_accCanApplyDiscountsTotal != totalAmountOfTaxes && taxList.Count > 0)
                    {
                        TaxValue taxWithTaxOver0 = taxList.FirstOrDefault(x => x.Tax > 0);
                        if (taxWithTaxOver0 == null)
                            taxWithTaxOver0 = taxList[0];

                        decimal previousTotal = taxWithTaxOver0.TaxTotalAmount;
                        decimal previousNet = taxWithTaxOver0.TaxIncidenceAmount;
                        taxWithTaxOver0.TaxTotalAmount -= totalAmountOfTaxes - _accCanApplyDiscountsTotal;
                        taxWithTaxOver0.TaxIncidenceAmount = Math.Round(taxWithTaxOver0.TaxTotalAmount / (1 + (taxWithTaxOver0.Tax + taxWithTaxOver0.SecondaryTax) / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        taxWithTaxOver0.TaxAmount = taxWithTaxOver0.TaxTotalAmount - taxWithTaxOver0.TaxIncidenceAmount;
                        taxWithTaxOver0.MainTaxAmount = Math.Round(taxWithTaxOver0.TaxIncidenceAmount * (taxWithTaxOver0.Tax / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        taxWithTaxOver0.SecondaryTaxAmount = taxWithTaxOver0.TaxAmount - taxWithTaxOver0.MainTaxAmount;

                        // The round values are overwritten with exactly the amount moved, e.g.
                        // 110.71 reduced to 110.70 leaves TotalRoundValue 0.01, so the
                        // distribution below takes it out of that tax's detail lines.
                        taxWithTaxOver0.TotalRoundValue = previousTotal - taxWithTaxOver0.TaxTotalAmount;
                        taxWithTaxOver0.NetRoundValue = previousNet - taxWithTaxOver0.TaxIncidenceAmount;
                    }
                }
            }
            // The summary is set before the distribution, and the distribution updates these same
            // entries.
            _document.Taxes = taxList;

            // O algoritmo abaixo faz uma distribuição dos restos possíveis pelos vários detalhes que contribuem para aquele imposto
            // O algoritmo está atualmente a subtrair os valores diminuindo os valores conforme o desconto e impostos aplicados do detalhe.
            // Como o arredondamento não está bem, pode induzir pequenos restos no total que são propagados pelos vários detalhes.
            // Todos estes pequenos restos são adicionados aos impostos exigindo um ajuste entre diferença que implica para manter as 
            // relações múltiplas de desconto e imposto entre valor bruto valor liquido e total do imposto.
            foreach (TaxValue taxRf in _document.Taxes)
            {
                // The smallest currency unit, e.g. 0.01 for two decimal places; its sign follows
                // each remainder so the remainder moves toward zero.
                decimal resA = (decimal)Math.Pow(10, -1 * _document.Currency.DecimalPlaces);
                decimal resNet = taxRf.NetRoundValue > 0 ? resA : -1 * resA;
                decimal resTot = taxRf.TotalRoundValue > 0 ? resA : -1 * resA;
                bool continueDistribution = false;
                // Each pass over the details shifts at most one unit per line; passes repeat while
                // some line changed and stop once both remainders reach zero.
                if (Math.Abs(taxRf.NetRoundValue) > 0 || Math.Abs(taxRf.TotalRoundValue) > 0)
                    continueDistribution = true;

                while (continueDistribution)
                {
                    continueDistribution = false;
                    foreach (SalesDocumentDetail detail in _document.Details)
                    {
                        // Net is reduced only on a line of the same tax Id whose net stays
                        // positive and not above its gross, and TotalTaxAmount is rebuilt from the
                        // new net. The net remainder is worked off before the gross one on each
                        // line.
                        if (Math.Abs(taxRf.NetRoundValue) > 0 && detail.TaxValue != null && detail.TaxValue.Id == taxRf.Id && (detail.TotalNetAmount - resNet) > 0 && (detail.TotalNetAmount - resNet) <= detail.TotalAmount && detail.TotalNetAmount > 0)
                        {
                            detail.TotalNetAmount -= resNet;
                            detail.TotalTaxAmount = detail.TotalAmount - detail.TotalNetAmount;
                            totalNetAmount -= resNet;
                            taxRf.NetRoundValue -= resNet;
                            continueDistribution = true;
                        }
                        else if (Math.Abs(taxRf.TotalRoundValue) > 0 && detail.TaxValue != null && detail.TaxValue.Id == taxRf.Id && (detail.TotalAmount - resTot) > 0 && detail.TotalNetAmount <= (detail.TotalAmount - resTot) && detail.TotalNetAmount > 0)
                        {
                            detail.TotalAmount -= resTot;
                            detail.TotalTaxAmount = detail.TotalAmount - detail.TotalNetAmount;
                            totalAmount -= resTot;
                            taxRf.TotalRoundValue -= resTot;
                            continueDistribution = true;
                        }

                        // update header discount for the case the global header discount is not calculated in each sales detail!
                        _headerDiscountAmount -= detail.HeaderDiscountAmount;

                        if(_document.HasTaxIncludedPrices)
                            detail.HeaderDiscountAmount = detail.Total - detail.TotalAmount;
                        else
                            detail.HeaderDiscountAmount = detail.TotalIncome - detail.TotalNetAmount;
                        
                        _headerDiscountAmount += detail.HeaderDiscountAmount;
                        // The break ends the pass as soon as both remainders are zero, leaving the
                        // remaining lines untouched.
                        if (Math.Abs(taxRf.NetRoundValue) <= 0 && Math.Abs(taxRf.TotalRoundValue) <= 0)
                        {
                            continueDistribution = false;
                            break;
                        }
                    }//end foreach
                }
            }//end foreach

            // The summed header discount is floored at zero for the document.
            if (_headerDiscountAmount < 0)
                _headerDiscountAmount = 0;

            // Document holding tax is cleared before each recalculation and set again only when
            // the conditions below hold.
            _document.HoldingTaxPercentage = 0;
            _document.HoldingTaxAmount = 0;

            if (GlobalVars.GlobalXConfigBE.HoldingTax && _document.Entity.HoldingTax)
            {
                // Holding tax applies only when both the global setting and the entity have it
                // enabled and the service lines' net total reaches the configured limit. The
                // entity's HoldingTaxAmount is used as the percentage.
                if (_document.Details.Where(d => d.Item.ItemType == (short)ItemType.Service).Sum(d => d.TotalNetAmount) >= GlobalVars.GlobalXConfigBE.OtherConfigurations.HoldingTaxLimit)
                {
                    decimal holdingTaxPercentage = _document.Entity.HoldingTaxAmount;
                    _document.HoldingTaxPercentage = holdingTaxPercentage;
                    decimal accHoldingTaxValue = 0;
                    foreach (SalesDocumentDetail detail in _document.Details.Where(d => d.Item.ItemType == (short)ItemType.Service))
                    {
                        detail.HoldingTaxPercentage = holdingTaxPercentage;
                        // Example: a service line with net 1000 at 25 gives 250.00. The document
                        // amount is the rounded sum of the line amounts.
                        detail.HoldingTaxAmount = Math.Round(detail.TotalNetAmount * (holdingTaxPercentage / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        accHoldingTaxValue += detail.HoldingTaxAmount;
                    }
                    _document.HoldingTaxAmount = Math.Round(accHoldingTaxValue, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }
            }
            else
            {
                // Service lines are cleared only when holding tax is disabled. When it is enabled
                // but below the limit, lines keep their earlier values while the document amount
                // stays zero.
                foreach (SalesDocumentDetail detail in _document.Details)
                {
                    if (detail.Item.ItemType == (short)ItemType.Service)
                    {
                        detail.HoldingTaxPercentage = 0;
                        detail.HoldingTaxAmount = 0;
                    }
                }
            }

            // compute the totals
            IEnumerable<SalesDocumentDetail> details = _document.Details.Where(x => !x.Item.IsInformativeEcoTax() && !x.Item.IsUndeductableEcoTax() && !x.IsReturn && !x.CashierItemSoldWithoutCashierDocument(_document));
            _document.TotalIncome = income;
            _document.TotalTaxes = taxes;
            _document.LineDiscountAmount = totalDiscountAmount;
            _document.TotalServiceTax = serviceTaxes;
            _document.TotalAmount = totalAmount;
            _document.TotalNetAmount = totalNetAmount;
            _document.TotalTaxAmount = _document.TotalAmount - _document.TotalNetAmount;
            _document.ShipmentCosts = shipmentCosts;
            _document.ShipmentNetCosts = shipmentNetCosts;

            // Gross totals are undiscounted price × quantity, rounded per line before summing.
            _document.GrossTotalNetAmount = details.Sum(x => Math.Round(x.Price.NetPrice * x.Quantity, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero));
            _document.GrossTotalAmount = details.Sum(x => Math.Round(x.Price.TaxIncludedPrice * x.Quantity, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero));

            // The loyalty discount is kept apart from the header discount shown on the document.
            _document.HeaderDiscountAmount = _headerDiscountAmount - _document.LoyaltyDiscountAmount;
            _document.ValueDeductions = valuesDeductions;
            _document.ValuesAdditions = valuesAdditions;
            // Advances are stored with the opposite sign to the sum of their lines.
            _document.AdvancementNetAmount = -1 * itemsConfigsBeAdvacementAmount;
            _document.AdvancementTaxIncludedAmount = -1 * itemsConfigsBeTaxIncludedAdvacementAmount;
            // When net and tax cancel out, e.g. net 5 and tax -5, both are stored as zero.
            if (_document.TotalNetAmount + _document.TotalTaxAmount == 0)
            {
                _document.TotalNetAmount = 0;
                _document.TotalTaxAmount = 0;
            }

            // PaymentAmount starts equal to the paid amount; UpdatePaymentDetailsDocument may then
            // adjust it for returns and cashier items, so it must run after these assignments.
            _document.PaidAmount = _document.VirtualTotalAmount;
            _document.PaymentAmount = _document.PaidAmount;

            this.UpdatePaymentDetailsDocument();
            this.RefreshRetailSecondScreen();

            _showChange = false;
            RaisePropertyChanged("CurrentDocument.LineDiscountAmount");
            RaisePropertyChanged("CurrentDocument.TotalAmount");
            RaisePropertyChanged("CurrentDocument.TaxAmount");
            RaisePropertyChanged("CurrentDocument.TotalNetAmount");
            RaisePropertyChanged("CurrentDocument.ShipmentCosts");
            RaisePropertyChanged("CurrentDocument.GrossTotalNetAmount");
            RaisePropertyChanged("CurrentDocument.GrossTotalAmount");
            RaisePropertyChanged("CurrentDocument.TaxResumeList");
            RaisePropertyChanged("CurrentDocument.HeaderDiscountAmount");
            RaisePropertyChanged("CurrentDocument.ValueDeductions");
            RaisePropertyChanged("CurrentDocument.VirtualTotalAmount");
            RaisePropertyChanged("CurrentDocument.TotalReturnedGoods");
            RaisePropertyChanged("CurrentDocument.TotalCashierItems");
            RaisePropertyChanged("Model");
            RaisePropertyChanged("ShowDeductions");
            RaisePropertyChanged("ShowChange");
            RaisePropertyChanged("ShowReturns");
            RaisePropertyChanged("ShowTotalCashierItems");
        }

        /// <summary>
        /// Mirrors the computed amounts into the payment line, and only when the document has
        /// exactly one payment detail.
        /// </summary>
        private void UpdatePaymentDetailsDocument()
        {
            bool hasCashierItems;
            if (_document.PaymentDetails == null || _document.PaymentDetails.Count != 1)
                return;

            hasCashierItems = !_document.TypeEntity.IsCashierDocument() && _document.HasAnyCashierItem;
            // Both operands are always evaluated, and either returns or cashier items prevent the
            // plain copy of PaidAmount below.
            bool updatePaymentDetails = _document.TotalReturnedGoods > 0 | hasCashierItems;
            InvoicePaymentDetailsBE paymentDetail = _document.PaymentDetails.First();
            // updates paymentDetail amount when there's no returns
            if (!updatePaymentDetails)
                paymentDetail.Total = _document.PaidAmount;

            // Example: paid 100 and returned goods 30 give a payment amount of 70.
            if (_document.TotalReturnedGoods > 0)
                _document.PaymentAmount = Math.Abs(_document.PaidAmount - _document.TotalReturnedGoods);

            // Cashier items are added only on documents that aren't cashier documents.
            if (hasCashierItems)
                _document.PaymentAmount += _document.TotalCashierItems;

            paymentDetail.Total = _document.PaymentAmount;
        }

        /// <summary>
        /// The default validation is not suspending and validates the program.
        /// </summary>
        public override bool Validate()
        {
            return Validate(false, true);
        }

        public bool Validate(bool suspending, bool validateProgram,
            bool checkNullPrice = true,
            bool canNotify = true, bool conversion = false,
            bool onlyEmptyBatchesHandle = false, bool onlyEmptySerialNumbersHandle = false,
            bool validateDetails = true,
            bool validateSalesBelowCostPrice = true
        )
        {
            // Collects the call options and this manager's mode flags in one object, which is
            // shared by the validator and the batch and serial-number steps.
            ItemTransactionValidatorProperties properties = new ItemTransactionValidatorProperties()
            {
                Suspending = suspending,
                ValidateProgram = validateProgram,
                ValidateDetails = validateDetails,

                CheckNullPrice = checkNullPrice,
                CanNotify = canNotify,
                OnlyEmptyBatchesHandle = onlyEmptyBatchesHandle,
                OnlyEmptySerialNumbersHandle = onlyEmptySerialNumbersHandle,
                Conversion = conversion,

                PosMode = _usePosMode,
                AllowExternalSourceBilling = _allowExternalSourceBilling,
                ForExternalDocsIntegration = _forExternalDocsIntegration,
                AllowItemAutoCreation = AllowItemAutoCreation,
                DetailManager = _detailManager,
                ValidateSalesBelowCostPrice = validateSalesBelowCostPrice
            };

            ItemTransactionValidator validator = new ItemTransactionValidator(_document, properties, _context);
            // Nothing below runs unless the validator passes, so salesman, batches, contracts and
            // new items are never processed for an invalid document.
            if (!validator.Validate())
                return false;

            AssignSalesmanToDetails();
            ProcessBatches(properties);
            ProcessSerialNumbers(properties);

            // Loyalty, advanced discounts and item contracts are skipped for series whose
            // SourceBilling is P. A failed contract step makes the whole validation return false.
            if (_document.SeriesEntity.SourceBilling != (int)SourceBilling.P)
            {
                ProcessLoyaltySubscription();
                ProcessAdvancedDiscounts();
                if (!ProcessItemContracts(_document)) { return false; }
            }

            // A failure to save new items is raised as a validation exception rather than returned
            // as false.
            var r = SaveNewItems();
            if (!r.Success)
                throw new DocumentValidationException(r.GetErrorMessage());

            // Returned lines are accepted only on fiscal sale documents; the message says returns
            // can only be made on fiscal documents.
            if (_document.Details.Any(x => x.IsReturn) && _document.TypeEntity.IsFiscalSaleDocument() == false)
            {
                throw new DocumentValidationException("Devolução de artigos apenas pode ser efetuada em documentos de natureza fiscal.");
            }
            return true;
        }

        private void AssignSalesmanToDetails()
        {
            // Only fills an empty salesman, and only when a current user exists. Every detail's
            // UserId then follows the new salesman.
            if (_document.SalesMan == null && SystemSettings.CurrentUser != null)
            {
                // gets the current user information
                _document.SalesMan = SystemSettings.CurrentUser;
                _document.SalesManId = _document.SalesMan.Id;

                // update all details to ensure that all of them are participated in case of any create, change, delete document operation
                for (int i = 0; i < _document.Details.Count; i++)
                    _document.Details[i].UserId = _document.SalesManId;
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name, so every _document here refers to the
        /// argument. Returns false to stop validation and true otherwise.
        /// </summary>
        private bool ProcessItemContracts(ItemTransactionDocument _document)
        {
            List<ItemContractSalesDocumentDetailHolder> tempContractDetailsHolder = null;
            if (_itemContractManager != null)
            {
                // For credit notes the holder stays null, so neither selection branch below runs
                // and the manager is only re-initialised at the end.
                if (_document.TypeEntity.InvoiceType != "NC") // Credit notes don't fetch the contract details
                {
                    if (_itemContractManager.ItemContractSalesDetailsHolder(_document, out tempContractDetailsHolder) == false)
                        return false;
                }

                if (_itemContractManager != null)
                {
                    // On the contract document type with SaveOriginDocument set, the fetched
                    // selection is applied directly. Every line without a contract reference is
                    // dropped, along with the document-level contract references.
                    if (_document.TypeEntity.KeyId == GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemContractDocumentType && _itemContractManager.SaveOriginDocument && tempContractDetailsHolder != null)
                    {
                        _itemContractManager.SetItemContractsDetailsFromSelection(tempContractDetailsHolder);

                        //******************************************
                        List<SalesDocumentDetail> detailsWithoutContractReferences = _document.Details.Where(x => x.DetailReferences.All(r => r.RelationType != DocumentRelationType.ItemContract)).ToList();
                        _document.DocumentReferences.RemoveAll(x => x.RelationType == DocumentRelationType.ItemContract);
                        foreach (SalesDocumentDetail det in detailsWithoutContractReferences)
                            _document.Details.Remove(det);

                        //******************************************
                        if (_itemContractManager.PrepareItemContractDocumentConsumption(this) == false)
                            return false;

                        // Totals are recalculated only if lines were actually removed.
                        if (detailsWithoutContractReferences.Count > 0)
                            Calculate();
                    }
                    else if (tempContractDetailsHolder != null && RequestItemContractDetailsSelection != null && tempContractDetailsHolder.Count > 0)
                    {
                        // caso exista algum item que tenha sido escolhido no consumo de contrato é datado de tratamento especial!
                        // a nao ser que este documento seja de consumo de contrato!
                        ItemContractDetailsSelectionEventArgs args = new ItemContractDetailsSelectionEventArgs(tempContractDetailsHolder);
                        // Subscribers may change the selection or set Cancel; a cancel aborts
                        // validation.
                        RequestItemContractDetailsSelection(this, args);

                        // se não tiver sido cancelado o processo de seleção de artigos, confirma se existe algum artigo selecionado!
                        if (args.Cancel)
                            return false;

                        // Nothing checked means no contract consumption, and on the contract
                        // document type it is treated as an error with a warning.
                        if (!tempContractDetailsHolder.Any(x => x.IsChecked))
                        {
                            // ok, no one selected anything from contracts so, we do not need to bother consuming it at all!
                            _itemContractManager.DetailsToContract.Clear();//clears ItemContractSalesManager current holder for details to include contractid for sales detail 
                            if (_document.TypeEntity.KeyId == GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemContractDocumentType)
                            {
                                // Mensagem : - "Não selecionou nenhum artigo! Processo de registo de contrato interrompido."
                                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40950), Language.Translate(40951));
                                return false;
                            }
                        }

                        // procura pelos artigos que não foram selecionados, procurando pelo artigo, quantidade e o guid que pertencem a um document reference que envolve o ItemContract
                        List<SalesDocumentDetail> forRemoving = new List<SalesDocumentDetail>();
                        // An unchecked holder entry matches a line by item key, quantity and Guid
                        // together.
                        foreach (SalesDocumentDetail item in _document.Details.Where(item => tempContractDetailsHolder.Any(x => !x.IsChecked && x.ItemKeyId == item.ItemKeyId && x.DetailQuantiy == item.Quantity && x.DetailGuid == item.Guid)))
                        {
                            // remove todos os document references do contrato
                            item.DetailReferences.RemoveAll(r => r.RelationType == DocumentRelationType.ItemContract);
                            forRemoving.Add(item);
                        }

                        if (forRemoving.Count > 0)
                        {
                            foreach (SalesDocumentDetail removed in forRemoving)
                            {
                                _document.Details.Remove(removed);
                                // A released line is merged into an existing non-contract line for
                                // the same item and attributes by adding its quantity; otherwise
                                // it is re-initialised on its own. It is removed from Details
                                // first so it can't match itself.
                                SalesDocumentDetail equalItem = _document.Details.FirstOrDefault(x => x.ItemKeyId == removed.ItemKeyId && x.AttributesHolder == removed.AttributesHolder && x.DetailReferences.Any(r => r.RelationType == DocumentRelationType.ItemContract) == false);
                                removed.ResetStatus(ObjectStatus.ContractConsumption);
                                if (equalItem != null)
                                    equalItem.Quantity += removed.Quantity;
                                else
                                    // o método inicializa a percentagem de desconto do artigo
                                    DetailManager.Init(removed, true, true);
                            }
                            // Recalculates once after all removals and lets the view reload the
                            // detail list.
                            Calculate();
                            if (RefreshDetails != null)
                                RefreshDetails(this, new EventArgs());
                        }

                        _itemContractManager.SetItemContractsDetailsFromSelection(args.ContractDetails);
                    }

                    // Consumption runs only when some line still references a contract, the
                    // document isn't the contract type, and a holder was fetched. The origin
                    // details are stored first so the changes can be undone.
                    if (_document.Details.Any(d => d.DetailReferences.Any(r => r.RelationType == DocumentRelationType.ItemContract)) &&
                        _document.TypeEntity.KeyId != GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemContractDocumentType &&
                        tempContractDetailsHolder != null)
                    {
                        _itemContractManager.StoreOriginDetails(this);

                        try
                        {
                            if (_itemContractManager.UpdateConsumptionDocument(_document))
                            {
                                // The consumption document is recalculated and rechecked. If the
                                // item-count or totals check throws, the origin document is not
                                // saved and validation still continues.
                                Calculate(); // calculates totals for the new document
                                try
                                {
                                    ItemTransactionValidator.ValidateItemCount(_document);
                                    ItemTransactionValidator.ValidateTotals(_document);
                                }
                                catch
                                {
                                    _itemContractManager.SaveOriginDocument = false;
                                }
                            }
                            else
                                _itemContractManager.UndoItemContractChanges(this);
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged, the contract changes are undone and the
                            // exception is rethrown to the caller.
                            Log.Write(ex);
                            _itemContractManager.UndoItemContractChanges(this);
                            throw;
                        }
                    }
                    else
                        _itemContractManager.Init();
                }
            }
            return true;
        }
    }
}
