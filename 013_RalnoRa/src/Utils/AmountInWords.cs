using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class AmountInWords
    {
        private static readonly string[] Units = { "zero", "um", "dois", "três", "quatro", "cinco", "seis", "sete", "oito", "nove", "dez",
            "onze", "doze", "treze", "catorze", "quinze", "dezasseis", "dezassete", "dezoito", "dezanove" };
        private static readonly string[] Tens = { "", "", "vinte", "trinta", "quarenta", "cinquenta", "sessenta", "setenta", "oitenta", "noventa" };
        private static readonly string[] Hundreds = { "", "cento", "duzentos", "trezentos", "quatrocentos", "quinhentos", "seiscentos", "setecentos", "oitocentos", "novecentos" };
        private static readonly string[,] Scales = { { "mil", "mil" }, { "milhão", "milhões" }, { "mil milhões", "mil milhões" } };

        /// <summary>
        /// The amount in words (Portuguese), in the currency's units and hundredths, e.g. 1234.5 euros
        /// gives "mil duzentos e trinta e quatro euros e cinquenta cêntimos".
        /// </summary>
        public static string ToText(this decimal amount, DocumentCurrencyBE currency)
        {
            amount = Math.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero);
            long units = (long)Math.Truncate(amount);
            int cents = (int)((amount - units) * 100);
            string unitName = string.IsNullOrWhiteSpace(currency?.Description) ? "euro" : currency.Description.Trim().ToLowerInvariant();
            string text = Number(units) + " " + (units == 1 ? unitName : Plural(unitName));
            if (cents > 0)
                text += " e " + Number(cents) + (cents == 1 ? " cêntimo" : " cêntimos");
            return text;
        }

        private static string Plural(string name)
        {
            return name.EndsWith("s") ? name : name.EndsWith("l") ? name.Substring(0, name.Length - 1) + "is" : name + "s";
        }

        private static string Number(long value)
        {
            if (value == 0)
                return Units[0];
            var groups = new List<int>();
            for (; value > 0; value /= 1000)
                groups.Add((int)(value % 1000));
            var words = new List<string>();
            int lastNonZero = groups.FindIndex(x => x > 0);
            for (int scale = groups.Count - 1; scale >= 0; scale--)
            {
                int group = groups[scale];
                if (group == 0)
                    continue;
                string text = scale == 0 ? Hundred(group) : scale == 1 && group == 1 ? Scales[0, 0] : Hundred(group) + " " + Scales[scale - 1, group == 1 ? 0 : 1];
                // The last group is joined with "e" when it is below one hundred or a whole hundred.
                if (words.Count > 0 && scale == lastNonZero && (group < 100 || group % 100 == 0))
                    text = "e " + text;
                words.Add(text);
            }
            return string.Join(" ", words);
        }

        private static string Hundred(int value)
        {
            if (value == 100)
                return "cem";
            var parts = new List<string>();
            if (value >= 100)
                parts.Add(Hundreds[value / 100]);
            int rest = value % 100;
            if (rest >= 20)
            {
                parts.Add(Tens[rest / 10]);
                if (rest % 10 > 0) parts.Add(Units[rest % 10]);
            }
            else if (rest > 0)
            {
                parts.Add(Units[rest]);
            }
            return string.Join(" e ", parts);
        }
    }
}
