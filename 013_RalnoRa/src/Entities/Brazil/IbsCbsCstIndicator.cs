using System.Collections.Generic;

namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Flags for each IBS/CBS CST code.
    /// </summary>
    public class IbsCbsCstIndicator
    {
        public bool IsIbsCbsGroup { get; set; }
        public bool IsMonophase { get; set; }
        public bool HasBaseReduction { get; set; }
        public bool IsDeferred { get; set; }
        public bool AllowsCreditTransfer { get; set; }
        public bool HasCompetenceAdjustment { get; set; }
        public bool UsesZfmPresumedCredit { get; set; }
        public bool IsReductionBaseIndicator { get; set; }

        private static readonly Dictionary<int, IbsCbsCstIndicator> _indicators = new()
        {
            [0] = new() { IsIbsCbsGroup = true },// Tributação normal IBS/CBS
            [10] = new() { IsIbsCbsGroup = true },// Tributação com alíquotas uniformes
            [11] = new() { IsIbsCbsGroup = true, HasBaseReduction = true },// Tributação com alíquotas uniformes reduzidas
            [200] = new() { IsIbsCbsGroup = true, HasBaseReduction = true },// Alíquota reduzida
            [220] = new() { IsIbsCbsGroup = true },// Alíquota zero
            [221] = new() { IsIbsCbsGroup = true }, // Alíquota zero com redução de BC
            [222] = new() { IsIbsCbsGroup = true, IsReductionBaseIndicator = true },
            [400] = new(),// Isenção
            [410] = new(),// Imunidade e não incidência   
            [510] = new() { IsIbsCbsGroup = true, IsDeferred = true },// IBS/CBS diferido
            [515] = new() { IsIbsCbsGroup = true, HasBaseReduction = true, IsDeferred = true },// Diferido com redução de BC
            [550] = new() { IsIbsCbsGroup = true },// Crédito presumido
            [620] = new() { IsMonophase = true },// Tributação monofásica
            [800] = new() { AllowsCreditTransfer = true },// Transferência de crédito
            [810] = new() { UsesZfmPresumedCredit = true },// Exportação com crédito presumido ZFM
            [811] = new() { HasCompetenceAdjustment = true },// Ajuste de competência
            [820] = new(),// Fornecimento com alíquota zero
            [830] = new() { IsIbsCbsGroup = true }// Exclusão da contribuição do IBS/CBS
        };

        /// <summary>
        /// Unknown codes get a fresh instance with all flags false. Known codes return a shared
        /// instance, so changing its flags affects every later caller.
        /// </summary>
        public static IbsCbsCstIndicator GetIndicators(int cstCode)
        {
            return _indicators.TryGetValue(cstCode, out var indicators)
                ? indicators
                : new IbsCbsCstIndicator();
        }
    }
}
