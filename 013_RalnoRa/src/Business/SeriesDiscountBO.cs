using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The rules of the card series (SeriesDiscountBE) against the loaded list
    /// (GlobalVars.GlobalListSeriesDiscount): a card number belongs to one active series only.
    /// </summary>
    public class SeriesDiscountBO
    {
        private static List<SeriesDiscountBE> Series => GlobalVars.GlobalListSeriesDiscount ?? new List<SeriesDiscountBE>();

        public bool SerieExistsInGlobalList(int id)
        {
            return Series.Any(s => s.Id == id);
        }

        /// <summary>The highest id plus one (1 for the first series).</summary>
        public int GetNewIdFromGlobalList()
        {
            return Series.Count == 0 ? 1 : Series.Max(s => s.Id) + 1;
        }

        /// <summary>
        /// Throws with the reason when the series cannot be saved: no name, a range that is not
        /// from a positive number up, a maximum consumption below the minimum, or an active series
        /// whose range meets another active series' range.
        /// </summary>
        public void ValidateSerie(SeriesDiscountBE serie)
        {
            if (string.IsNullOrWhiteSpace(serie.Name))
                throw new Exception("A série tem de ter uma descrição.");
            if (serie.StartSerie <= 0 || serie.EndSerie < serie.StartSerie)
                throw new Exception("O intervalo da série não é válido.");
            if (serie.MaxConsumption > 0m && serie.MaxConsumption < serie.MinConsumption)
                throw new Exception("O consumo máximo é inferior ao consumo mínimo.");
            SeriesDiscountBE other = serie.Active
                ? Series.FirstOrDefault(s => s.Id != serie.Id && s.Active && s.StartSerie <= serie.EndSerie && serie.StartSerie <= s.EndSerie)
                : null;
            if (other != null)
                throw new Exception("O intervalo da série coincide com o da série " + other.Id + " - " + other.Name + ".");
        }
    }
}
