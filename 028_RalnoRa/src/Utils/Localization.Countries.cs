using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class Localization
    {
        private static List<CountryCodes> _countryCodes;

        /// <summary>
        /// The member states of the European Union (alpha-2), whose residents cannot buy tax free.
        /// </summary>
        private static readonly HashSet<string> EuropeanUnion = new HashSet<string>
        {
            "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IT", "LV",
            "LT", "LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE"
        };

        /// <summary>
        /// Every country of GetISO31661Alpha2 (in its order, by name) with its alpha-2 code and its
        /// dialling prefix (the licence's country code, see GetCountryCode; empty when none maps to
        /// it). Built once.
        /// </summary>
        public static List<CountryCodes> CountryCodes
        {
            get
            {
                if (_countryCodes == null)
                {
                    var prefixes = new Dictionary<string, string>();
                    for (int prefix = 1; prefix < 10000; prefix++)
                    {
                        string code = GetCountryCode(prefix);
                        if (code == "PT" && prefix != 351)
                            continue;
                        if (!prefixes.ContainsKey(code))
                            prefixes.Add(code, prefix.ToString());
                    }

                    var alpha3 = ISOAlpha3ToISOAlpha2().GroupBy(x => x.Value).ToDictionary(x => x.Key, x => x.First().Key);
                    _countryCodes = GetISO31661Alpha2().Select(x => new CountryCodes
                    {
                        ISO_3166_1_ALPHA_2 = x.Key,
                        ISO_3166_1_ALPHA_3 = alpha3.TryGetValue(x.Key, out string a3) ? a3 : string.Empty,
                        Name = x.Value,
                        PhonePrefix = prefixes.TryGetValue(x.Key, out string p) ? p : string.Empty
                    }).ToList();
                }
                return _countryCodes;
            }
        }

        /// <summary>
        /// The countries whose residents may buy tax free (all but the European Union's), in the
        /// order of CountryCodes.
        /// </summary>
        public static List<CountryCodes> FreeTaxCountryCodes
        {
            get { return CountryCodes.Where(x => !EuropeanUnion.Contains(x.ISO_3166_1_ALPHA_2)).ToList(); }
        }

        /// <summary>
        /// The alpha-2 code of a country's English name as GetISO31661Alpha2 lists it (the country
        /// combos show these names), compared ignoring case; null when it is not listed.
        /// </summary>
        public static string GetCountryISOAcronymFromInternationalCountryName(string countryName)
        {
            if (string.IsNullOrWhiteSpace(countryName))
                return null;
            string name = countryName.Trim();
            return GetISO31661Alpha2().FirstOrDefault(x => string.Equals(x.Value, name, StringComparison.OrdinalIgnoreCase)).Key;
        }

        /// <summary>
        /// The alpha-2 code of the licence's country code (its dialling prefix, e.g. 55 gives "BR").
        /// </summary>
        public static string GetCountryISOAcronymFromClientCountryCode(int clientCountryCode)
        {
            return GetCountryCode(clientCountryCode);
        }

        /// <summary>
        /// The pattern a postal code of the country (alpha-2) must match, for the address and
        /// customer screens' postal code fields; a country without a known format, or none, takes
        /// any text.
        /// </summary>
        public static string GetCountryPostalCodeRegex(string countryISOAcronym)
        {
            switch (countryISOAcronym)
            {
                case "PT": return @"^\d{4}(-\d{3})?$";
                case "BR": return @"^\d{5}-?\d{3}$";
                case "ES": return @"^\d{5}$";
                default: return ".*";
            }
        }

        /// <summary>
        /// The address of a postal code from the country's online lookup (Portugal, Brazil); null
        /// when the country has none. The chooser picks a street when the code has several.
        /// </summary>
        public static FunctionResponse<EntityAddress> GetAddressFromPostalCode(string postalCode, IStreetChooser streetChooser, string countryISOAcronym)
        {
            RalnoRa.Business.IOnlineAddressSearch search = new AddressSearchFactory(streetChooser).Create(countryISOAcronym);
            return search?.GetAddressFromPostalCode(postalCode);
        }
    }
}
