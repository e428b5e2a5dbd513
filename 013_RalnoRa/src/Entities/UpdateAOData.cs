using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What the Angola VAT migration wizard (AO_MIGRACAO_IVA) chose: the series (true for those
    /// it creates; the others with their Inactive flag as set there), the new default series of each
    /// old one, the VAT regime and which price of the items is kept when their VAT changes
    /// (true: the price with tax, so the net price is worked out again).
    /// </summary>
    public class UpdateAOData
    {
        public List<Tuple<bool, XConfigDocumentsSeriesBE>> Series { get; set; } = new List<Tuple<bool, XConfigDocumentsSeriesBE>>();

        public Dictionary<int, int> SeriesMatch { get; set; } = new Dictionary<int, int>();

        public AOTaxRegime Tax { get; set; }

        public bool CalculateWithTaxIncluded { get; set; }

        /// <summary>
        /// The VAT percentage of each regime, the presets of the general settings screen.
        /// </summary>
        public static decimal RegimeRate(AOTaxRegime regime)
        {
            switch (regime)
            {
                case AOTaxRegime.RegimeTransitorio: return 4m;
                case AOTaxRegime.RegimeGeral: return 14m;
                case AOTaxRegime.RegimeSimplificado: return 7m;
                default: return 0m;
            }
        }

        /// <summary>
        /// At least one new series, and every old series pointed at one of the new ones; the
        /// first fault found is shown.
        /// </summary>
        public bool Validate()
        {
            var newSeries = Series.Where(s => s.Item1).Select(s => s.Item2.Id).ToList();
            string error = null;
            if (newSeries.Count == 0)
                error = "É necessário definir novas séries.";
            else if (SeriesMatch.Values.Any(id => !newSeries.Contains(id)))
                error = "Cada série antiga deve ter uma das novas séries como série padrão.";

            if (error != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Constant.ApplicationName, error);
                return false;
            }
            return true;
        }
    }
}
