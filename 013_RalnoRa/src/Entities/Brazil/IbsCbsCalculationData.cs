using System;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Inputs for the IBS/CBS tax base.
    /// </summary>
    public class IbsCbsCalculationData
    {
        // Valores principais da operação
        public decimal ProductValue { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal AdditionalValue { get; set; } // Frete + Seguro + Outras despesas

        // Impostos existentes que podem afetar a base de cálculo
        public decimal PISTaxValue { get; set; }
        public decimal COFINSTaxValue { get; set; }
        public decimal ICMSTaxValue { get; set; }

        // FCP (Fundo de Combate à Pobreza)
        public decimal FCPValue { get; set; }

        /// <summary>
        /// Calcula a base de cálculo dos impostos IBS e CBS
        /// </summary>
        /// <returns>Base de cálculo final arredondada</returns>
        public decimal GetBaseCalculation()
        {
            // Example: 100 + 10 − (5 + 1.65 + 7.60 + 18 + 2) = 75.75. A negative result is not
            // clamped.
            decimal baseValue = ProductValue + AdditionalValue;

            decimal totalTaxesToExclude = DiscountValue + PISTaxValue + COFINSTaxValue + ICMSTaxValue + FCPValue;

            // Midpoint values round away from zero, so 0.125 becomes 0.13.
            return Math.Round(baseValue - totalTaxesToExclude, 2, MidpointRounding.AwayFromZero);
        }
    }
}
