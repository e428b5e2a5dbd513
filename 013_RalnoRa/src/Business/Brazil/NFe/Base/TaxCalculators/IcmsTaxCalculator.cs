/*
 * Stateless ICMS arithmetic helpers. Each reads percentage rates from the item's Brazil tax data
 * and returns a value rounded to two places away from zero. Callers pass in a tax base and, for
 * the deduction variants, an already computed amount to subtract. Helpers can be chained, for
 * instance a substitution base computed by one method fed into the substitution tax methods.
 */
using System;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.TaxCalculators
{
    public static class IcmsTaxCalculator
    {
        public static decimal CalculateIcmsTax(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            return Math.Round(taxBase * (taxDetailsBase.Item.TaxesBrazil.IcmsTax / 100.00m), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateFCPTax(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            return Math.Round(taxBase * (taxDetailsBase.Item.TaxesBrazil.FcpTax / 100.00m), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsSubstitutionTaxBase(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            // Raises the base by the MVA margin and then lowers it by the ST base reduction. For
            // example, 100 with MVA 40 and reduction 10 gives 100 * 1.4 * 0.9 = 126.00.
            return Math.Round(
                taxBase *
                (1.0m + (taxDetailsBase.Item.TaxesBrazil.MVASTTax / 100.00m)) *
                (1.0m - (taxDetailsBase.Item.TaxesBrazil.RedBCSTTax / 100.00m)),
                2,
                MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsSubstitutionTax(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            return Math.Round(taxBase * (taxDetailsBase.Item.TaxesBrazil.ICMSSTTax / 100.00m), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsSubstitutionFcpTax(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            return Math.Round(taxBase * (taxDetailsBase.Item.TaxesBrazil.FcpSTTax / 100.00m), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsReducedTaxBase(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            // The divisor is the integer 100, but decimal divided by int is still decimal
            // division, so RedBCTax 20 on 500 gives 400.00.
            return Math.Round(taxBase * (1.0m - taxDetailsBase.Item.TaxesBrazil.RedBCTax / 100), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateSimplifiedNationalIcmsCreditTax(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            return Math.Round(taxBase * (taxDetailsBase.Item.TaxesBrazil.CredSNTax / 100.00m), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsTaxWithDeduction(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase,
            decimal icmsValue)
        {
            // Rounding happens after the subtraction, and the result goes negative when the
            // supplied ICMS amount exceeds the computed one.
            return Math.Round((taxBase * (taxDetailsBase.Item.TaxesBrazil.IcmsTax / 100.00m)) - icmsValue, 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsSubstitutionTaxWithDeduction(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase,
            decimal icmsStValue)
        {
            // Divides out the ST base reduction before applying the ST rate. For example, base 126
            // with reduction 10 and rate 18 gives 126 / 0.9 * 0.18 = 25.20, minus the supplied
            // value. A reduction of 100 divides by zero and throws DivideByZeroException.
            return Math.Round(taxBase / (1.0m - (taxDetailsBase.Item.TaxesBrazil.RedBCSTTax / 100.00m)) * (taxDetailsBase.Item.TaxesBrazil.ICMSSTTax / 100.00m) - icmsStValue, 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsDeferralTax(
            ItemTaxCalculationData taxDetailsBase,
            decimal taxBase)
        {
            // Applies the ICMS rate and then the deferral percentage, e.g. 1000 at 18% with DifTax
            // 50 gives 90.00.
            return Math.Round(taxBase * (taxDetailsBase.Item.TaxesBrazil.IcmsTax / 100.00m) * (taxDetailsBase.Item.TaxesBrazil.DifTax / 100.00m), 2, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateIcmsDeferralAmount(
            decimal defValue,
            decimal icmsValue)
        {
            // This is the remainder after deferral; with the figures above, 180.00 - 90.00 =
            // 90.00.
            return Math.Round(icmsValue - defValue, 2, MidpointRounding.AwayFromZero);
        }
    }
}
