/*
 * Maps a document currency's KeyId, upper-cased first, to data for the three supported codes AOA,
 * BRL and EUR. It provides a known-currency check, the banknote and coin denominations as strings,
 * and a display name from the CurrencyType enum. The list and name methods throw ArgumentException
 * for any other code, so callers can test IsKnownCurrency first. A null KeyId makes ToUpper throw
 * in every method.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Utils
{
    public static class DocumentCurrencyExtension
    {
        public static bool IsKnownCurrency(this Entities.DocumentCurrencyBE documentCurrency)
        {
            string toUpperCurrency = documentCurrency.KeyId.ToUpper();
            return toUpperCurrency == "AOA" || toUpperCurrency == "BRL" || toUpperCurrency == "EUR";
        }

        /// <summary>
        /// Builds a new list on each call, in ascending order, with a dot as the decimal separator.
        /// </summary>
        public static List<string> GetBanknoteAndCoins(this Entities.DocumentCurrencyBE documentCurrency)
        {
            switch (documentCurrency.KeyId.ToUpper())
            {
                case "BRL":
                    return new List<string> { "0.01", "0.05", "0.1", "0.25", "0.5", "1", "2", "5", "10", "20", "50", "100", "200" };
                case "AOA":
                    return new List<string> { "0.5", "1", "5", "10", "20", "50", "100", "500", "1000", "2000", "5000" };
                case "EUR":
                    return new List<string> { "0.01", "0.02", "0.05", "0.1" , "0.2", "0.5", "1", "2", "5", "10", "20", "50", "100", "200", "500" };
            }

            // Reached only when no case matched, such as for "USD".
            throw new ArgumentException("Currency " + documentCurrency.KeyId + " is not supported.");
        }

        public static string GetCurrencyName(this Entities.DocumentCurrencyBE documentCurrency)
        {
            switch (documentCurrency.KeyId.ToUpper())
            {
                case "BRL":
                    return CurrencyType.Real.GetEnumDisplayName();
                case "AOA":
                    return CurrencyType.Kwanza.GetEnumDisplayName();
                case "EUR":
                    return CurrencyType.Euro.GetEnumDisplayName();
            }

            throw new ArgumentException("Currency " + documentCurrency.KeyId + " is not supported.");
        }
    }
}
