using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.GC.Reports
{
    /// <summary>Amounts written in words (Portuguese), as the printed documents show their totals.</summary>
    public static class Converter
    {
        private static readonly string[] Units = { "zero", "um", "dois", "três", "quatro", "cinco", "seis", "sete", "oito", "nove", "dez",
            "onze", "doze", "treze", "catorze", "quinze", "dezasseis", "dezassete", "dezoito", "dezanove" };
        private static readonly string[] Tens = { "", "", "vinte", "trinta", "quarenta", "cinquenta", "sessenta", "setenta", "oitenta", "noventa" };
        private static readonly string[] Hundreds = { "", "cento", "duzentos", "trezentos", "quatrocentos", "quinhentos", "seiscentos", "setecentos", "oitocentos", "novecentos" };

        /// <summary>
        /// The amount in words with the currency's unit and its cents, e.g. 123.45 euros gives "cento e vinte e três
        /// euros e quarenta e cinco cêntimos". A currency other than the euro is named by its description.
        /// </summary>
        public static string ToExtenso(decimal value, DocumentCurrencyBE currency)
        {
            bool negative = value < 0;
            value = Math.Round(Math.Abs(value), 2, MidpointRounding.AwayFromZero);
            long whole = (long)Math.Truncate(value);
            int cents = (int)((value - whole) * 100);
            bool euro = currency == null || string.Equals(currency.KeyId, "EUR", StringComparison.OrdinalIgnoreCase);
            string unit = euro ? (whole == 1 ? "euro" : "euros") : currency.Description ?? currency.KeyId;

            var parts = new List<string>();
            if (whole > 0 || cents == 0)
                parts.Add(Words(whole) + (whole >= 1000000 && whole % 1000000 == 0 ? " de " : " ") + unit);
            if (cents > 0)
                parts.Add(Words(cents) + (cents == 1 ? " cêntimo" : " cêntimos"));
            return (negative ? "menos " : string.Empty) + string.Join(" e ", parts);
        }

        private static string Words(long number)
        {
            if (number < 1000)
                return Below1000((int)number);
            var groups = new List<string>();
            long millions = number / 1000000, thousands = number / 1000 % 1000, rest = number % 1000;
            if (millions > 0)
                groups.Add(millions == 1 ? "um milhão" : Words(millions) + " milhões");
            if (thousands > 0)
                groups.Add(thousands == 1 ? "mil" : Below1000((int)thousands) + " mil");
            if (rest > 0)
                groups.Add(Below1000((int)rest));
            // The last group is joined with "e" when it is below a hundred or a round hundred.
            string last = groups.Count > 1 && rest > 0 && (rest < 100 || rest % 100 == 0) ? " e " + groups[groups.Count - 1] : null;
            if (last != null)
                groups.RemoveAt(groups.Count - 1);
            return string.Join(" ", groups) + last;
        }

        private static string Below1000(int number)
        {
            if (number == 100)
                return "cem";
            if (number < 20)
                return Units[number];
            var parts = new List<string>();
            if (number >= 100)
                parts.Add(Hundreds[number / 100]);
            int rest = number % 100;
            if (rest >= 20)
            {
                parts.Add(Tens[rest / 10]);
                if (rest % 10 > 0)
                    parts.Add(Units[rest % 10]);
            }
            else if (rest > 0)
                parts.Add(Units[rest]);
            return string.Join(" e ", parts);
        }
    }
}
