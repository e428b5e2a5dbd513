/*
 * Computes state and municipal IBS and federal CBS for one item from a base value and percentage
 * rates. The three components share one private routine, and each uses the same base value. Each
 * component takes its own rate from the item taxes. State and municipal IBS share the IBS
 * reduction percentage, and CBS uses its own. The reduction is applied only when the CST indicator
 * says the base is reduced, and a null classification counts as a zero reduction. Results keep
 * both the numeric rate and value and, when reduced, a schema reduction group ready for
 * serialisation.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.TaxCalculators
{
    /// <summary>
    /// Calculator for IBS (state and municipal) and CBS (federal) taxes
    /// </summary>
    public class IbsCbsTaxCalculator
    {
        /// <summary>
        /// Rates are stored as percentages, e.g. 18 means 18%, so they are divided by 100 before
        /// multiplying.
        /// </summary>
        private const decimal PERCENTAGE_DIVISOR = 100.00m;
        /// <summary>
        /// These public precisions set values to two places and rates to four; all rounding is away
        /// from zero, so 2.345 becomes 2.35.
        /// </summary>
        public const int DECIMAL_PLACES_VALUE = 2;
        public const int DECIMAL_PLACES_RATE = 4;

        /// <summary>
        /// Calculates IBS and CBS taxes for an item
        /// </summary>
        public IbsCbsCalculationResult CalculateIbsCbsTaxes(
            IbsCbsTaxClassification ibsCbsTaxClassification,
            IbsCbsCstIndicator ibsCbsCstIndicator,
            ItemTaxesBrazil itemTaxes,
            decimal baseValue)
        {
            // The classification may be null, but the CST indicator and item taxes are
            // dereferenced directly, so null there throws NullReferenceException.
            return new IbsCbsCalculationResult
            {
                StateTax = CalculateStateTax(ibsCbsTaxClassification, ibsCbsCstIndicator, itemTaxes, baseValue),
                MunicipalTax = CalculateMunicipalTax(ibsCbsTaxClassification, ibsCbsCstIndicator, itemTaxes, baseValue),
                FederalTax = CalculateFederalTax(ibsCbsTaxClassification, ibsCbsCstIndicator, itemTaxes, baseValue),
                BaseValue = baseValue
            };
        }

        /// <summary>
        /// Calculates state IBS tax
        /// </summary>
        public TaxCalculationResult CalculateStateTax(
            IbsCbsTaxClassification ibsCbsTaxClassification,
            IbsCbsCstIndicator ibsCbsCstIndicator,
            ItemTaxesBrazil itemTaxes,
            decimal baseValue)
        {
            return CalculateTax(
                baseValue,
                itemTaxes.IbsStateRate,
                ibsCbsCstIndicator.HasBaseReduction,
                ibsCbsTaxClassification?.IbsReductionPercentage ?? 0);
        }

        /// <summary>
        /// Calculates municipal IBS tax
        /// </summary>
        public TaxCalculationResult CalculateMunicipalTax(
            IbsCbsTaxClassification ibsCbsTaxClassification,
            IbsCbsCstIndicator ibsCbsCstIndicator,
            ItemTaxesBrazil itemTaxes,
            decimal baseValue)
        {
            return CalculateTax(
                baseValue,
                itemTaxes.IbsMunicipalityRate,
                ibsCbsCstIndicator.HasBaseReduction,
                ibsCbsTaxClassification?.IbsReductionPercentage ?? 0);
        }

        /// <summary>
        /// Calculates federal CBS tax
        /// </summary>
        public TaxCalculationResult CalculateFederalTax(
            IbsCbsTaxClassification ibsCbsTaxClassification,
            IbsCbsCstIndicator ibsCbsCstIndicator,
            ItemTaxesBrazil itemTaxes,
            decimal baseValue)
        {
            return CalculateTax(
                baseValue,
                itemTaxes.CbsFederalRate,
                ibsCbsCstIndicator.HasBaseReduction,
                ibsCbsTaxClassification?.CbsReductionPercentage ?? 0);
        }

        /// <summary>
        /// Calculates tax value based on options including reductions
        /// </summary>
        private TaxCalculationResult CalculateTax(
            decimal baseValue,
            decimal originalRate,
            bool hasReduction,
            decimal reductionPercentage)
        {
            TaxCalculationResult result = new TaxCalculationResult();

            // Without a reduction the value is taken from the unrounded original rate, and no
            // reduction group is produced.
            if (!hasReduction)
            {
                // No reduction, use original calculation
                result.TaxRate = Math.Round(originalRate, DECIMAL_PLACES_RATE, MidpointRounding.AwayFromZero);
                result.TaxValue = Math.Round(baseValue * (originalRate / PERCENTAGE_DIVISOR), DECIMAL_PLACES_VALUE, MidpointRounding.AwayFromZero);
                result.ReductionGroup = null;
                return result;
            }

            // With reduction
            // cClassTrib.pIBSUF or municipality * ( 1.0 - pRedAliq/100)
            result.TaxRate = Math.Round(originalRate * (1.0m - reductionPercentage / PERCENTAGE_DIVISOR), DECIMAL_PLACES_RATE, MidpointRounding.AwayFromZero);

            // vBC * ( pAliqEfet / 100)
            result.TaxValue = Math.Round(baseValue * (result.TaxRate / PERCENTAGE_DIVISOR), DECIMAL_PLACES_VALUE, MidpointRounding.AwayFromZero);
            // The reduction percentage is formatted to two places and the effective rate to four,
            // matching the constants above.
            result.ReductionGroup = new TRed
            {
                pRedAliq = FiscalFormatHelper.FormatDecimal(reductionPercentage, DECIMAL_PLACES_VALUE),
                pAliqEfet = FiscalFormatHelper.FormatDecimal(result.TaxRate, DECIMAL_PLACES_RATE),
            };

            return result;
        }

        /// <summary>
        /// Result of IBS/CBS calculation containing both state and municipal IBS values and federal CBS values
        /// </summary>
        public class IbsCbsCalculationResult
        {
            /// <summary>
            /// Each component keeps its own rate, value and optional reduction group, and BaseValue
            /// is the same input for all three.
            /// </summary>
            public TaxCalculationResult StateTax { get; set; }
            public TaxCalculationResult MunicipalTax { get; set; }
            public TaxCalculationResult FederalTax { get; set; }
            public decimal BaseValue { get; set; }
        }

        /// <summary>
        /// Individual tax calculation result
        /// </summary>
        public class TaxCalculationResult
        {
            public TaxCalculationResult()
            {
            }

            public decimal TaxRate { get; set; }
            public decimal TaxValue { get; set; }
            /// <summary>
            /// Null when no base reduction applied; otherwise carries the formatted pRedAliq and
            /// pAliqEfet strings.
            /// </summary>
            public TRed ReductionGroup { get; set; }
        }
    }
}
