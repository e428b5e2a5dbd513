using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The rules of the card series (SeriesDiscountBE) over the loaded list
    /// GlobalVars.GlobalListSeriesDiscount.
    /// </summary>
    public class SeriesDiscountBO
    {
        private static List<SeriesDiscountBE> Series => GlobalVars.GlobalListSeriesDiscount ?? new List<SeriesDiscountBE>();

        public bool SerieExistsInGlobalList(int id)
        {
            return Series.Any(s => s.Id == id);
        }

        /// <summary>
        /// The highest id in the list plus one (1 for an empty list).
        /// </summary>
        public int GetNewIdFromGlobalList()
        {
            return Series.Count == 0 ? 1 : Series.Max(s => s.Id) + 1;
        }

        /// <summary>
        /// Throws with the message to show when the series cannot be saved: it needs a name and a
        /// range from a positive start to an end not below it, and an active series' range may not
        /// overlap that of another active series (a card number belongs to one series).
        /// </summary>
        public void ValidateSerie(SeriesDiscountBE serie)
        {
            if (string.IsNullOrWhiteSpace(serie.Name))
                throw new Exception("A série tem de ter um nome.");

            if (serie.StartSerie <= 0 || serie.EndSerie < serie.StartSerie)
                throw new Exception("O intervalo da série não é válido.");

            if (serie.MaxConsumption > 0 && serie.MinConsumption > serie.MaxConsumption)
                throw new Exception("O consumo mínimo não pode ser superior ao consumo máximo.");

            var other = serie.Active
                ? Series.FirstOrDefault(s => s.Id != serie.Id && s.Active && s.StartSerie <= serie.EndSerie && serie.StartSerie <= s.EndSerie)
                : null;
            if (other != null)
                throw new Exception($"O intervalo da série coincide com o da série {other.Id} - {other.Name} ({other.IntervalHolder}).");
        }
    }
}
