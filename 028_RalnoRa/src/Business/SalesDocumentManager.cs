/*
 * Computes a sales document's totals and its per-rate tax summary from its detail lines, then
 * pushes rounding residues back onto those lines. A first pass over Details refreshes line totals,
 * sums amounts by item type and accumulates one TaxValue clone per tax Id with the header discount
 * applied. A second pass rounds each rate to the currency's decimal places and records the gap
 * between the summed per-line roundings and the rounded aggregate. With tax-included prices and a
 * header discount, any gap to the discounted grand total is moved onto the first rate. Residues
 * are then absorbed by matching lines one smallest currency unit at a time, before holding tax on
 * service lines, the document totals and change notifications are applied.
 */
#region Using
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Linq;
#endregion

namespace RalnoRa.Business
{
    /// <summary>
    /// Lógica da Sales Document.
    /// </summary>
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Efectua os cálculos respectivos paa Oitens e impostos, totalizando os valores.
        /// </summary>
        public override void Calculate()
        {
            // Running sums filled by the detail loop and copied onto the document at the end; the
            // net, gross and header discount sums are also adjusted later by the rounding
            // redistribution.
            decimal totalIncome = 0;
            decimal totalTaxes = 0;
            decimal totalDiscount = 0;
            decimal totalHeaderDiscount = 0;
            decimal totalAmountLines = 0;
            decimal totalNetAmount = 0;
            decimal totalTaxAmount = 0;
            decimal totalShipmentCost = 0;
            decimal totalTotal = 0;
            decimal totalValueDeductions = 0;
            decimal totalValuesAdditions = 0;
            decimal totalAdvancementNetAmount = 0;
            decimal totalAdvancementTaxIncludedAmount = 0;
            // taxValues collects the rounded per-rate results that become _document.Taxes;
            // currentTaxValues holds unrounded accumulators keyed by tax Id, so lines sharing a
            // rate merge into one entry.
            var taxValues = new List<TaxValue>();
            var currentTaxValues = new Dictionary<int, TaxValue>();
            foreach (var detail in _document.Details)
            {
                // Lines without a tax value are not recalculated here; their stored totals are
                // summed as they stand.
                if (detail.TaxValue != null)
                    _detailManager.UpdateDetailTotals(detail, false);

                // Shipment cost lines also count in the general totals below, since only value
                // deduction lines are left out there.
                if (detail.Item.ItemType == ItemType.ShipmentCosts)
                    totalShipmentCost += detail.TotalAmount;

                if (detail.Item.ItemType == ItemType.Advancement)
                {
                    // Advancement sums are stored negated on the document at the end.
                    totalAdvancementTaxIncludedAmount += detail.TotalAmount;
                    totalAdvancementNetAmount += detail.TotalNetAmount;
                }
                else if (detail.Item.ItemType == ItemType.ValuesDeductions)
                {
                    // Lines split by sign: a positive TotalAmount counts as an addition, anything
                    // else as a deduction by its absolute value, e.g. -15 adds 15 to deductions
                    // and zero adds nothing.
                    if (detail.TotalAmount > 0)
                        totalValuesAdditions += detail.TotalAmount;
                    else
                        totalValueDeductions += Math.Abs(detail.TotalAmount);
                }

                // Value deduction lines stay out of the line totals, so they reach the document
                // only through ValueDeductions and ValuesAdditions.
                if (detail.Item.ItemType != ItemType.ValuesDeductions)
                {
                    totalIncome += detail.TotalIncome;
                    totalTaxes += detail.TotalTaxes;
                    totalAmountLines += detail.TotalAmount;
                    totalNetAmount += detail.TotalNetAmount;
                    totalDiscount += detail.DiscountAmount;
                    totalTaxAmount += detail.TotalTaxAmount;
                    totalHeaderDiscount += detail.HeaderDiscountAmount;
                    totalTotal += detail.Total;
                }

                decimal detailTaxIncidenceAmount;
                decimal detailTotalAmount;

                // Reset for each line so shipment cost and advancement lines keep a zero discount
                // in the tax summary.
                decimal linePercentageDiscount = 0;
                var detailTaxValues = new List<TaxValue>();
                // TaxOverProfit items on a sale contribute all their TaxValues; other lines
                // contribute their single TaxValue. Clones keep the summary accumulation from
                // writing into the line's own tax objects.
                if (detail.Item.TaxOverProfit && IsSale)
                {
                    foreach (var taxValue in detail.TaxValues)
                        detailTaxValues.Add(taxValue.Clone());
                }
                else if (detail.TaxValue != null)
                    detailTaxValues.Add(detail.TaxValue.Clone());

                // Calculos do Resumo de Impostos
                foreach (var taxValue in detailTaxValues)
                {
                    // Null entries and Id 0 never reach the summary.
                    if (taxValue == null || taxValue.Id == 0)
                        continue;

                    // The header discount percentage is applied only to ordinary lines; shipment
                    // costs and advancements keep full amounts in the summary.
                    if (detail.Item.ItemType != ItemType.ShipmentCosts && detail.Item.ItemType != ItemType.Advancement)
                    {
                        var headerDiscountPercentages = _document.HeaderDiscountPercentage;
                        // Percentagem do desconto no cabeçalho aplicado ao detalhe
                        linePercentageDiscount = headerDiscountPercentages.TotalPercentage;
                        // Nota: não se Considera os descontos de linha, uma vez que estes já estão refletidos nos valores calculados pelo sistema
                    }

                    // Combined rate used to split gross and net, e.g. Tax 23 plus SecondaryTax 0
                    // gives 23.
                    var detailTaxAmount = taxValue.Tax + taxValue.SecondaryTax;
                    // No caso de trabalhar com o valor final com Iva incluido
                    if (_document.HasTaxIncludedPrices)
                    {
                        // Gross is discounted first and net backed out of it, e.g. 123 with a 10%
                        // header discount gives 110.70, and 110.70 / 1.23 = 90.
                        detailTotalAmount = taxValue.TaxTotalAmount - (taxValue.TaxTotalAmount * (linePercentageDiscount / 100));
                        detailTaxIncidenceAmount = detailTotalAmount / (1 + (detailTaxAmount / 100));
                    }
                    else
                    {
                        // Net is discounted first and gross derived, e.g. 100 at 10% discount and
                        // 23% tax gives 90 net and 110.70 gross.
                        detailTaxIncidenceAmount = taxValue.TaxIncidenceAmount - (taxValue.TaxIncidenceAmount * (linePercentageDiscount / 100));
                        detailTotalAmount = detailTaxIncidenceAmount * (1 + (detailTaxAmount / 100));
                    }

                    // The first line for a tax Id becomes the accumulator; its round values start
                    // as this line's own rounded gross and net.
                    if (!currentTaxValues.ContainsKey(taxValue.Id))
                    {
                        currentTaxValues.Add(taxValue.Id, taxValue);
                        taxValue.TaxTotalAmount = detailTotalAmount;
                        taxValue.TaxIncidenceAmount = detailTaxIncidenceAmount;
                        taxValue.TaxAmount = detailTotalAmount - detailTaxIncidenceAmount;
                        // Only the main Tax part is rounded; the secondary part is the remainder
                        // of the unrounded tax amount.
                        taxValue.MainTaxAmount = Math.Round(detailTaxIncidenceAmount * (taxValue.Tax / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        taxValue.SecondaryTaxAmount = taxValue.TaxAmount - taxValue.MainTaxAmount;
                        taxValue.TotalRoundValue = Math.Round(taxValue.TaxTotalAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        taxValue.NetRoundValue = Math.Round(taxValue.TaxIncidenceAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    }
                    else // Soma no imposto já existente.
                    {
                        // Later lines add their unrounded amounts plus their individually rounded
                        // gross and net, so TotalRoundValue and NetRoundValue end as sums of
                        // per-line rounded values.
                        var val = currentTaxValues[taxValue.Id];
                        val.TaxTotalAmount = val.TaxTotalAmount + detailTotalAmount;
                        val.TaxIncidenceAmount = val.TaxIncidenceAmount + detailTaxIncidenceAmount;
                        val.TaxAmount = val.TaxAmount + (detailTotalAmount - detailTaxIncidenceAmount);
                        val.MainTaxAmount = val.MainTaxAmount + Math.Round(detailTaxIncidenceAmount * (taxValue.Tax / 100), _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        val.SecondaryTaxAmount = val.SecondaryTaxAmount + (val.TaxAmount - taxValue.MainTaxAmount);
                        val.TotalRoundValue = val.TotalRoundValue + Math.Round(detailTotalAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        val.NetRoundValue = val.NetRoundValue + Math.Round(detailTaxIncidenceAmount, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    }
                }
            }

            // Atualizar valores que são usados em outros totais.
            decimal totalResult = 0;
            foreach (var documentTaxValue in currentTaxValues)
            {
                // Working on a clone leaves the accumulator's summed per-line roundings intact for
                // the residue computed below.
                var rTaxValue = documentTaxValue.Value.Clone();
                var allTaxAmount = rTaxValue.Tax + rTaxValue.SecondaryTax;

                // Tax-included mode rounds the aggregate gross and derives net; otherwise net is
                // rounded and gross derived, e.g. net 81.30 at 23% gives 99.999, rounded to 100.00
                // with two decimals.
                if (_document.HasTaxIncludedPrices)
                {
                    rTaxValue.TaxTotalAmount =
                        Math.Round(documentTaxValue.Value.TaxTotalAmount,
                            _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    rTaxValue.TaxIncidenceAmount = Math.Round(
                        rTaxValue.TaxTotalAmount / (1 + (allTaxAmount / 100)),
                        _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }
                else
                {
                    rTaxValue.TaxIncidenceAmount =
                        Math.Round(documentTaxValue.Value.TaxIncidenceAmount,
                            _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    rTaxValue.TaxTotalAmount =
                        Math.Round(rTaxValue.TaxIncidenceAmount * (1 + (allTaxAmount / 100)),
                            _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }

                rTaxValue.TaxAmount = rTaxValue.TaxTotalAmount - rTaxValue.TaxIncidenceAmount;
                rTaxValue.MainTaxAmount = Math.Round(rTaxValue.TaxIncidenceAmount * (rTaxValue.Tax / 100),
                    _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                rTaxValue.SecondaryTaxAmount = rTaxValue.TaxAmount - rTaxValue.MainTaxAmount;
                // Residue is the sum of per-line rounded values minus the rounded aggregate; three
                // lines of 33.333 each round to 33.33, summing 99.99 against an aggregate of
                // 100.00, giving -0.01.
                rTaxValue.TotalRoundValue = rTaxValue.TotalRoundValue - rTaxValue.TaxTotalAmount;
                rTaxValue.NetRoundValue = rTaxValue.NetRoundValue - rTaxValue.TaxIncidenceAmount;
                taxValues.Add(rTaxValue);
                // Sum of rounded gross per rate, compared below with the discounted grand total.
                totalResult += rTaxValue.TaxTotalAmount;
            }

            // recalcular o total pq o desconto tem que ser aplicado no final
            if (_document.HasTaxIncludedPrices)
            {
                var headerDiscountPercentage = _document.HeaderDiscountPercentage;
                if (headerDiscountPercentage.TotalPercentage > 0)
                {
                    // E.g. totalTotal 200 with a 5% header discount gives 190.00; if the rates sum
                    // to 190.01, the first rate's gross drops by 0.01.
                    var newTotalAmount = Math.Round(totalTotal - (totalTotal * (_document.HeaderDiscountPercentage.TotalPercentage / 100)),
                        _document.Currency.DecimalPlaces,
                        MidpointRounding.AwayFromZero);
                    // Requires at least one rate; with an empty summary the gap is left in place.
                    if (newTotalAmount != totalResult && taxValues.Count > 0)
                    {
                        var toSumTotalAmount = taxValues[0].TaxTotalAmount;
                        var toSumValueWithoutTaxes = taxValues[0].TaxIncidenceAmount;
                        // Shifts the whole gap onto the first rate. Its incidence is then derived
                        // from Tax + SecondaryTax.
                        taxValues[0].TaxTotalAmount -= totalResult - newTotalAmount;
                        taxValues[0].TaxIncidenceAmount = Math.Round(taxValues[0].TaxTotalAmount / (1 + ((taxValues[0].Tax + taxValues[0].SecondaryTax) / 100)),
                                        _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        taxValues[0].TaxAmount = taxValues[0].TaxTotalAmount - taxValues[0].TaxIncidenceAmount;
                        // The first rate's residues are replaced by the shift just made, measured
                        // from its rounded amounts before the adjustment.
                        taxValues[0].TotalRoundValue = toSumTotalAmount - taxValues[0].TaxTotalAmount;
                        taxValues[0].NetRoundValue = toSumValueWithoutTaxes - taxValues[0].TaxIncidenceAmount;
                    }
                }
            }

            // The loop below reads residues from these same summary objects and drives them toward
            // zero.
            _document.Taxes = taxValues;

            foreach (var taxValue in _document.Taxes)
            {
                // One unit of the currency's last decimal place, e.g. 0.01 for two decimals; its
                // sign follows the residue, so -0.02 is removed as two steps of -0.01.
                var valuePosOrNeg = (decimal)Math.Pow(10, -1 * _document.Currency.DecimalPlaces);
                var netRoundValue = taxValue.NetRoundValue > 0 ? valuePosOrNeg : -1 * valuePosOrNeg;
                var totalRoundValue = taxValue.TotalRoundValue > 0 ? valuePosOrNeg : -1 * valuePosOrNeg;

                // verytrue stays set while some line absorbed a step during the last pass.
                var verytrue = false;

                if (Math.Abs(taxValue.NetRoundValue) > 0 || Math.Abs(taxValue.TotalRoundValue) > 0)
                    verytrue = true;

                // Each pass moves at most one step per matching line, preferring the net residue
                // over the gross one; passes repeat until both residues are zero or no line
                // accepts a step.
                while (verytrue)
                {
                    verytrue = false;
                    foreach (var detail in _document.Details)
                    {
                        // A net step needs the same tax Id, a net that stays positive and a net
                        // not above gross; tax is then recomputed as gross minus net.
                        if (Math.Abs(taxValue.NetRoundValue) > 0 && detail.TaxValue != null && detail.TaxValue.Id == taxValue.Id && detail.TotalNetAmount - netRoundValue > 0 && (detail.TotalNetAmount - netRoundValue <= detail.TotalAmount))
                        {
                            detail.TotalNetAmount -= netRoundValue;
                            detail.TotalTaxAmount = detail.TotalAmount - detail.TotalNetAmount;
                            totalNetAmount -= netRoundValue;
                            taxValue.NetRoundValue -= netRoundValue;
                            verytrue = true;
                        }
                        else if (Math.Abs(taxValue.TotalRoundValue) > 0 && detail.TaxValue != null && detail.TaxValue.Id == taxValue.Id && detail.TotalAmount - totalRoundValue > 0 && detail.TotalNetAmount <= detail.TotalAmount - totalRoundValue)
                        {
                            // Taken only when the net step was not, and requires gross to stay
                            // positive and not fall below net.
                            detail.TotalAmount -= totalRoundValue;
                            detail.TotalTaxAmount = detail.TotalAmount - detail.TotalNetAmount;
                            totalAmountLines -= totalRoundValue;
                            taxValue.TotalRoundValue -= totalRoundValue;
                            verytrue = true;
                        }

                        // Each visited line's header discount is rederived from its adjusted gross
                        // or net, swapping the old amount for the new one in the running total.
                        totalHeaderDiscount -= detail.HeaderDiscountAmount;
                        if (_document.HasTaxIncludedPrices)
                            detail.HeaderDiscountAmount = detail.Total - detail.TotalAmount;
                        else
                            detail.HeaderDiscountAmount = detail.TotalIncome - detail.TotalNetAmount;

                        totalHeaderDiscount += detail.HeaderDiscountAmount;

                        // Success
                        if (Math.Abs(taxValue.NetRoundValue) <= 0 && Math.Abs(taxValue.TotalRoundValue) <= 0)
                        {
                            // Stops as soon as both residues are zero, leaving later lines
                            // unvisited in this pass.
                            verytrue = false;
                            break;
                        }
                    }
                }
            }

            // Clamped so the document never reports a negative header discount.
            if (totalHeaderDiscount < 0)
                totalHeaderDiscount = 0;

            // Reset first so a document without holding tax ends at zero.
            _document.HoldingTaxPercentage = 0;
            _document.HoldingTaxAmount = 0;
            // Needs both the global setting and the entity flag; only service lines are charged,
            // at the entity's percentage, e.g. net 100 at 25 gives 25, rounded to 6 places per
            // line.
            if (GlobalVars.GlobalXConfigBE.HoldingTax && _document.Entity.HoldingTax)
            {
                foreach (var detail in _document.Details)
                {
                    if (detail.Item.ItemType == ItemType.Service)
                    {
                        detail.HoldingTaxPercentage = _document.Entity.HoldingTaxAmount;
                        detail.HoldingTaxAmount = Math.Round(detail.TotalNetAmount * (_document.Entity.HoldingTaxAmount / 100),
                            6, MidpointRounding.AwayFromZero);
                        _document.HoldingTaxPercentage = detail.HoldingTaxPercentage;
                    }
                }
                // Sums every line, not only services, and rounds with GlobalActualCurrency's
                // decimal places rather than the document currency's.
                _document.HoldingTaxAmount = Math.Round(_document.Details.Sum(o => o.HoldingTaxAmount),
                    GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Clears only service lines when holding tax does not apply.
                foreach (var detail in _document.Details)
                {
                    if (detail.Item.ItemType == ItemType.Service)
                    {
                        detail.HoldingTaxPercentage = 0;
                        detail.HoldingTaxAmount = 0;
                    }
                }
            }

            _document.TotalIncome = totalIncome;
            _document.TotalTaxes = totalTaxes;
            _document.LineDiscountAmount = totalDiscount;
            _document.TotalAmount = totalAmountLines;
            _document.TotalNetAmount = totalNetAmount;
            // Derived from the redistributed gross and net so the three document totals stay
            // consistent.
            _document.TotalTaxAmount = _document.TotalAmount - _document.TotalNetAmount;
            _document.ShipmentCosts = totalShipmentCost; // total dos itens ship. Não entra no liquido
            // Gross figures come from undiscounted unit prices times quantity, rounded per line
            // before summing.
            _document.GrossTotalNetAmount = _document.Details.Sum(x => Math.Round(x.Price.NetPrice * x.Quantity, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero));
            _document.GrossTotalAmount = _document.Details.Sum(x => Math.Round(x.Price.TaxIncludedPrice * x.Quantity, _document.Currency.DecimalPlaces, MidpointRounding.AwayFromZero));
            _document.HeaderDiscountAmount = totalHeaderDiscount;
            _document.ValueDeductions = totalValueDeductions;
            _document.ValuesAdditions = totalValuesAdditions;
            // Advancements are stored negated, as deductions from the document.
            _document.AdvancementNetAmount = -totalAdvancementNetAmount;
            _document.AdvancementTaxIncludedAmount = -totalAdvancementTaxIncludedAmount;
            // With exactly one payment line it receives the full paid amount; with several, none
            // is changed.
            _document.PaidAmount = _document.VirtualTotalAmount;
            if (_document.PaymentDetails != null && _document.PaymentDetails.Count == 1)
                _document.PaymentDetails[0].Total = _document.PaidAmount;

            // Raised only after every total is set, so bound views read a consistent document.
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
            RaisePropertyChanged("Model");
            RaisePropertyChanged("ShowDeductions");
        }

        public override bool Validate()
        {
            // Delegates to the seven-argument overload with a fixed set of flags.
            return Validate(false, true, true, true, false, false, false);
        }
    }
}
