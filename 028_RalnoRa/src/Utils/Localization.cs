/*
 * Static localization helpers built around the client's numeric country prefix in
 * SolroMex.ClientCountryCode: it is turned into an ISO alpha-2 code, then into a position in a
 * name-sorted country table, a culture, a manual link or a function-name language. Two lookup
 * tables (alpha-2 to country name, alpha-3 to alpha-2) are built lazily on first use and cached in
 * static fields, so every caller shares and can change the same instances. Further helpers map ini
 * language codes to culture names, translate function names through GlobalVars.GlobalListFunctions
 * (empty or unchanged results until that list is loaded), convert currency amounts, split address
 * strings and detect a text file's encoding. LoadCultureFormat changes the current thread's
 * culture, which in turn changes what GetIniDefaultLanguage returns when it is called afterwards
 * on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class Localization
    {
        /// <summary>
        /// Public, static and settable from anywhere; none of the methods below read or write it.
        /// </summary>
        public static Languages Language;

        /// <summary>
        /// Members take implicit values 0 to 5 in declared order, so inserting or reordering
        /// members changes the number behind each name wherever these values are stored as
        /// integers.
        /// </summary>
        public enum ApplicationLanguages
        {
            Portuguese,
            English,
            Brasilian,
            Russian,
            Spanish,
            Angolan
        }

        /// <summary>
        /// Cache for GetISO31661Alpha2; it stays null until the first call and is then reused for
        /// the life of the process.
        /// </summary>
        private static Dictionary<string, string> _ISO31661alpha2;

        /// <summary>
        /// Builds the alpha-2-code-to-name table once, sorted by name, and returns the same cached
        /// instance on every later call, so a caller that adds or removes entries changes the table
        /// for everyone, including the index lookups in GetCountryPosition and GetCountryIndex.
        /// </summary>
        public static Dictionary<string, string> GetISO31661Alpha2()
        {
            if (_ISO31661alpha2 == null)
            {
                // Unsorted staging table; entries are written in any order and sorted by name
                // afterwards. Dictionary.Add throws ArgumentException on a repeated key, so each
                // alpha-2 code may appear only once in the list below.
                Dictionary<string, string> temporayISO31661Alpha2 = new Dictionary<string, string>();

                // Keys are two-letter codes and values are the display names that decide the sort
                // order; a renamed value can move a country, and every country after it, to a
                // different index.
                temporayISO31661Alpha2.Add("AF", "Afghanistan");
                temporayISO31661Alpha2.Add("AL", "Albania");
                temporayISO31661Alpha2.Add("DZ", "Algeria");
                temporayISO31661Alpha2.Add("AS", "American Samoa");
                temporayISO31661Alpha2.Add("AD", "Andorra");
                temporayISO31661Alpha2.Add("AO", "Angola");
                temporayISO31661Alpha2.Add("AI", "Anguilla");
                temporayISO31661Alpha2.Add("AQ", "Antarctica");
                temporayISO31661Alpha2.Add("AG", "Antigua and Barbuda");
                temporayISO31661Alpha2.Add("AR", "Argentina");
                temporayISO31661Alpha2.Add("AM", "Armenia");
                temporayISO31661Alpha2.Add("AW", "Aruba");
                temporayISO31661Alpha2.Add("AU", "Australia");
                temporayISO31661Alpha2.Add("AT", "Austria");
                temporayISO31661Alpha2.Add("AZ", "Azerbaijan");
                temporayISO31661Alpha2.Add("BS", "Bahamas");
                temporayISO31661Alpha2.Add("BH", "Bahrain");
                temporayISO31661Alpha2.Add("BD", "Bangladesh");
                temporayISO31661Alpha2.Add("BB", "Barbados");
                temporayISO31661Alpha2.Add("BY", "Belarus");
                temporayISO31661Alpha2.Add("BE", "Belgium");
                temporayISO31661Alpha2.Add("BZ", "Belize");
                temporayISO31661Alpha2.Add("BJ", "Benin");
                temporayISO31661Alpha2.Add("BM", "Bermuda");
                temporayISO31661Alpha2.Add("BT", "Bhutan");
                temporayISO31661Alpha2.Add("BO", "Bolivia");
                temporayISO31661Alpha2.Add("BA", "Bosnia and Herzegovina");
                temporayISO31661Alpha2.Add("BW", "Botswana");
                temporayISO31661Alpha2.Add("BR", "Brazil");
                temporayISO31661Alpha2.Add("BN", "Brunei");
                temporayISO31661Alpha2.Add("BG", "Bulgaria");
                temporayISO31661Alpha2.Add("BF", "Burkina Faso");
                temporayISO31661Alpha2.Add("BI", "Burundi");
                temporayISO31661Alpha2.Add("KH", "Cambodia");
                temporayISO31661Alpha2.Add("CA", "Canada");
                temporayISO31661Alpha2.Add("CM", "Cameroon");
                temporayISO31661Alpha2.Add("CV", "Cape Verde");
                temporayISO31661Alpha2.Add("KY", "Cayman Islands");
                temporayISO31661Alpha2.Add("CF", "Central African Republic");
                temporayISO31661Alpha2.Add("TD", "Chad");
                temporayISO31661Alpha2.Add("CL", "Chile");
                temporayISO31661Alpha2.Add("CN", "China");
                temporayISO31661Alpha2.Add("CO", "Colombia");
                temporayISO31661Alpha2.Add("KM", "Comoros");
                temporayISO31661Alpha2.Add("CD", "Democratic Republic of the Congo");
                temporayISO31661Alpha2.Add("CK", "Cook Islands");
                temporayISO31661Alpha2.Add("CR", "Costa Rica");
                temporayISO31661Alpha2.Add("HR", "Croatia");
                temporayISO31661Alpha2.Add("CU", "Cuba");
                temporayISO31661Alpha2.Add("CY", "Cyprus");
                temporayISO31661Alpha2.Add("CZ", "Czech Republic");
                temporayISO31661Alpha2.Add("DK", "Denmark");
                temporayISO31661Alpha2.Add("DJ", "Djibouti");
                temporayISO31661Alpha2.Add("DM", "Dominica");
                temporayISO31661Alpha2.Add("DO", "Dominican Republic");
                temporayISO31661Alpha2.Add("EC", "Ecuador");
                temporayISO31661Alpha2.Add("EG", "Egypt");
                temporayISO31661Alpha2.Add("SV", "El Salvador");
                temporayISO31661Alpha2.Add("GQ", "Equatorial Guinea");
                temporayISO31661Alpha2.Add("ER", "Eritrea");
                temporayISO31661Alpha2.Add("EE", "Estonia");
                temporayISO31661Alpha2.Add("ET", "Ethiopia");
                temporayISO31661Alpha2.Add("FK", "Falkland Islands");
                temporayISO31661Alpha2.Add("FO", "Faroe Islands");
                temporayISO31661Alpha2.Add("FJ", "Fiji");
                temporayISO31661Alpha2.Add("FI", "Finland");
                temporayISO31661Alpha2.Add("FR", "France");
                temporayISO31661Alpha2.Add("GF", "French Polynesia");
                temporayISO31661Alpha2.Add("GA", "Gabon");
                temporayISO31661Alpha2.Add("GM", "Gambia");
                temporayISO31661Alpha2.Add("GE", "Georgia");
                temporayISO31661Alpha2.Add("DE", "Germany");
                temporayISO31661Alpha2.Add("GH", "Ghana");
                temporayISO31661Alpha2.Add("GI", "Gibraltar");
                temporayISO31661Alpha2.Add("GR", "Greece");
                temporayISO31661Alpha2.Add("GL", "Greenland");
                temporayISO31661Alpha2.Add("GD", "Grenada");
                temporayISO31661Alpha2.Add("GU", "Guam");
                temporayISO31661Alpha2.Add("GT", "Guatemala");
                temporayISO31661Alpha2.Add("GN", "Guinea");
                temporayISO31661Alpha2.Add("GW", "Guinea-Bissau");
                temporayISO31661Alpha2.Add("GY", "Guyana");
                temporayISO31661Alpha2.Add("HT", "Haiti");
                temporayISO31661Alpha2.Add("IT", "Italy");
                temporayISO31661Alpha2.Add("HN", "Honduras");
                temporayISO31661Alpha2.Add("HK", "Hong Kong");
                temporayISO31661Alpha2.Add("HU", "Hungary");
                temporayISO31661Alpha2.Add("IS", "Iceland");
                temporayISO31661Alpha2.Add("IN", "India");
                temporayISO31661Alpha2.Add("ID", "Indonesia");
                temporayISO31661Alpha2.Add("IR", "Iran");
                temporayISO31661Alpha2.Add("IQ", "Iraq");
                temporayISO31661Alpha2.Add("IE", "Ireland");
                temporayISO31661Alpha2.Add("IL", "Israel");
                temporayISO31661Alpha2.Add("JM", "Jamaica");
                temporayISO31661Alpha2.Add("JP", "Japan");
                temporayISO31661Alpha2.Add("JO", "Jordan");
                temporayISO31661Alpha2.Add("KE", "Kenya");
                temporayISO31661Alpha2.Add("KI", "Kiribati");
                temporayISO31661Alpha2.Add("KW", "Kuwait");
                temporayISO31661Alpha2.Add("KG", "Kyrgyzstan");
                temporayISO31661Alpha2.Add("LA", "Laos");
                temporayISO31661Alpha2.Add("LV", "Latvia");
                temporayISO31661Alpha2.Add("LB", "Lebanon");
                temporayISO31661Alpha2.Add("LS", "Lesotho");
                temporayISO31661Alpha2.Add("LR", "Liberia");
                temporayISO31661Alpha2.Add("LY", "Libya");
                temporayISO31661Alpha2.Add("LI", "Liechtenstein");
                temporayISO31661Alpha2.Add("LT", "Lithuania");
                temporayISO31661Alpha2.Add("LU", "Luxembourg");
                temporayISO31661Alpha2.Add("MO", "Macau");
                temporayISO31661Alpha2.Add("MK", "Macedonia");
                temporayISO31661Alpha2.Add("MG", "Madagascar");
                temporayISO31661Alpha2.Add("MW", "Malawi");
                temporayISO31661Alpha2.Add("MY", "Malaysia");
                temporayISO31661Alpha2.Add("MV", "Maldives");
                temporayISO31661Alpha2.Add("ML", "Mali");
                temporayISO31661Alpha2.Add("MT", "Malta");
                temporayISO31661Alpha2.Add("MH", "Marshall Islands");
                temporayISO31661Alpha2.Add("MQ", "Mauritania");
                temporayISO31661Alpha2.Add("MR", "Mauritius");
                temporayISO31661Alpha2.Add("MU", "Mayotte");
                temporayISO31661Alpha2.Add("MX", "Mexico");
                temporayISO31661Alpha2.Add("FM", "Micronesia");
                temporayISO31661Alpha2.Add("MD", "Moldova");
                temporayISO31661Alpha2.Add("MC", "Monaco");
                temporayISO31661Alpha2.Add("MN", "Mongolia");
                temporayISO31661Alpha2.Add("ME", "Montenegro");
                temporayISO31661Alpha2.Add("MS", "Montserrat");
                temporayISO31661Alpha2.Add("MA", "Morocco");
                temporayISO31661Alpha2.Add("MZ", "Mozambique");
                temporayISO31661Alpha2.Add("NA", "Namibia");
                temporayISO31661Alpha2.Add("NR", "Nauru");
                temporayISO31661Alpha2.Add("NP", "Nepal");
                temporayISO31661Alpha2.Add("NL", "Netherlands");
                temporayISO31661Alpha2.Add("NC", "New Caledonia");
                temporayISO31661Alpha2.Add("NZ", "New Zealand");
                temporayISO31661Alpha2.Add("NI", "Nicaragua");
                temporayISO31661Alpha2.Add("NE", "Niger");
                temporayISO31661Alpha2.Add("NG", "Nigeria");
                temporayISO31661Alpha2.Add("NU", "Niue");
                temporayISO31661Alpha2.Add("MP", "Northern Mariana Islands");
                temporayISO31661Alpha2.Add("NO", "Norway");
                temporayISO31661Alpha2.Add("OM", "Oman");
                temporayISO31661Alpha2.Add("PK", "Pakistan");
                temporayISO31661Alpha2.Add("PW", "Palau");
                temporayISO31661Alpha2.Add("PS", "Panama");
                temporayISO31661Alpha2.Add("PA", "Papua New Guinea");
                temporayISO31661Alpha2.Add("PY", "Paraguay");
                temporayISO31661Alpha2.Add("PE", "Peru");
                temporayISO31661Alpha2.Add("PH", "Philippines");
                temporayISO31661Alpha2.Add("PN", "Pitcairn Islands");
                temporayISO31661Alpha2.Add("PL", "Poland");
                temporayISO31661Alpha2.Add("PT", "Portugal");
                temporayISO31661Alpha2.Add("QA", "Qatar");
                temporayISO31661Alpha2.Add("CG", "Republic of the Congo");
                temporayISO31661Alpha2.Add("RO", "Romania");
                temporayISO31661Alpha2.Add("RU", "Russia");
                temporayISO31661Alpha2.Add("RW", "Rwanda");
                temporayISO31661Alpha2.Add("BL", "Saint Barthelemy");
                temporayISO31661Alpha2.Add("SH", "Saint Helena");
                temporayISO31661Alpha2.Add("KN", "Saint Kitts and Nevis");
                temporayISO31661Alpha2.Add("LC", "Saint Lucia");
                temporayISO31661Alpha2.Add("MF", "Saint Martin");
                temporayISO31661Alpha2.Add("PM", "Saint Pierre and Miquelon");
                temporayISO31661Alpha2.Add("VC", "Saint Vincent and the Grenadines");
                temporayISO31661Alpha2.Add("WS", "Samoa");
                temporayISO31661Alpha2.Add("SM", "San Marino");
                temporayISO31661Alpha2.Add("ST", "Sao Tome and Principe");
                temporayISO31661Alpha2.Add("SA", "Saudi Arabia");
                temporayISO31661Alpha2.Add("SN", "Senegal");
                temporayISO31661Alpha2.Add("RS", "Serbia");
                temporayISO31661Alpha2.Add("SC", "Seychelles");
                temporayISO31661Alpha2.Add("SL", "Sierra Leone");
                temporayISO31661Alpha2.Add("SG", "Singapore");
                temporayISO31661Alpha2.Add("SK", "Slovakia");
                temporayISO31661Alpha2.Add("SI", "Slovenia");
                temporayISO31661Alpha2.Add("SB", "Solomon Islands");
                temporayISO31661Alpha2.Add("SO", "Somalia");
                temporayISO31661Alpha2.Add("ZA", "South Africa");
                temporayISO31661Alpha2.Add("ES", "España");
                temporayISO31661Alpha2.Add("LK", "Sri Lanka");
                temporayISO31661Alpha2.Add("SD", "Sudan");
                temporayISO31661Alpha2.Add("SR", "Suriname");
                temporayISO31661Alpha2.Add("SZ", "Swaziland");
                temporayISO31661Alpha2.Add("SE", "Sweden");
                temporayISO31661Alpha2.Add("CH", "Switzerland");
                temporayISO31661Alpha2.Add("SY", "Syria");
                temporayISO31661Alpha2.Add("TW", "Taiwan");
                temporayISO31661Alpha2.Add("TJ", "Tajikistan");
                temporayISO31661Alpha2.Add("TZ", "Tanzania");
                temporayISO31661Alpha2.Add("TH", "Thailand");
                temporayISO31661Alpha2.Add("TL", "Timor-Leste");
                temporayISO31661Alpha2.Add("TG", "Togo");
                temporayISO31661Alpha2.Add("TK", "Tokelau");
                temporayISO31661Alpha2.Add("TO", "Tonga");
                temporayISO31661Alpha2.Add("TT", "Trinidad and Tobago");
                temporayISO31661Alpha2.Add("TN", "Tunisia");
                temporayISO31661Alpha2.Add("TR", "Turkey");
                temporayISO31661Alpha2.Add("TM", "Turkmenistan");
                temporayISO31661Alpha2.Add("TC", "Turks and Caicos Islands");
                temporayISO31661Alpha2.Add("TV", "Tuvalu");
                temporayISO31661Alpha2.Add("UG", "Uganda");
                temporayISO31661Alpha2.Add("UA", "Ukraine");
                temporayISO31661Alpha2.Add("AE", "United Arab Emirates");
                temporayISO31661Alpha2.Add("GB", "England");
                temporayISO31661Alpha2.Add("US", "United States");
                temporayISO31661Alpha2.Add("UY", "Uruguay");
                temporayISO31661Alpha2.Add("UZ", "Uzbekistan");
                temporayISO31661Alpha2.Add("VU", "Vanuatu");
                temporayISO31661Alpha2.Add("VE", "Venezuela");
                temporayISO31661Alpha2.Add("VI", "United States Virgin Islands");
                temporayISO31661Alpha2.Add("VG", "British Virgin Islands");
                temporayISO31661Alpha2.Add("VN", "Vietnam");
                temporayISO31661Alpha2.Add("WF", "Wallis and Futuna");
                temporayISO31661Alpha2.Add("YE", "Yemen");
                temporayISO31661Alpha2.Add("ZM", "Zambia");
                temporayISO31661Alpha2.Add("ZW", "Zimbabwe");

                // Added after the rest of the list, yet the sort below still places them by name
                // among the other countries.
                temporayISO31661Alpha2.Add("KP", "North Korea"); //Korea (Democratic People's Republic of)
                temporayISO31661Alpha2.Add("KR", "South Korea"); //Korea (Republic of)
                temporayISO31661Alpha2.Add("CI", "Côte d'lvoire (Ivory Coast)");

                // A fresh dictionary filled in sorted order; it is only assigned to the cache
                // field once it exists, and later calls skip the whole build because the field is
                // no longer null.
                _ISO31661alpha2 = new Dictionary<string, string>();

                // OrderBy uses the default string comparer, which follows the current culture. For
                // example "España" sorts after "Eritrea" and before "Estonia" because "Esp" comes
                // before "Est", and "England" sorts just after "El Salvador".
                foreach (var _ListItem in temporayISO31661Alpha2.OrderBy(o => o.Value))
                {
                    // The index-based lookups rely on this dictionary enumerating in insertion
                    // order, which holds for Dictionary as long as no entry is ever removed.
                    _ISO31661alpha2.Add(_ListItem.Key, _ListItem.Value);
                }
            }

            // Same instance on every call once built.
            return _ISO31661alpha2;
        }

        /// <summary>
        /// Returns the zero-based index of the licence country in the name-sorted table. The
        /// country is found by turning the licence's numeric dialling prefix into an alpha-2 code.
        /// </summary>
        /// <summary>
        /// Every language as its two-letter ISO 639-1 code and its English name, ordered by name.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetAllLanguageCodes()
        {
            // Neutral cultures give one entry per language. Codes that are not exactly two letters
            // are dropped, and "iv" (the invariant culture) is excluded. GroupBy keeps only the
            // first culture per code, so when several neutral cultures share a code only one
            // English name survives. The result is sorted by English name and built anew on each
            // call.
            return CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .Where(c => c.TwoLetterISOLanguageName.Length == 2 && c.TwoLetterISOLanguageName != "iv")
                .GroupBy(c => c.TwoLetterISOLanguageName)
                .Select(g => new KeyValuePair<string, string>(g.Key, g.First().EnglishName))
                .OrderBy(x => x.Value)
                .ToList();
        }

        /// <summary>
        /// Returns the zero-based position of the client's country in the name-sorted table: the
        /// numeric prefix becomes an alpha-2 code, and the table is walked while counting until
        /// that key is met. Because GetCountryCode answers "PT" for any prefix it does not know,
        /// and "PT" is a key in the table, an unknown prefix yields Portugal's position.
        /// </summary>
        public static int GetCountryPosition()
        {
            // ClientCountryCode is an int prefix such as 351; GetCountryCode turns it into a code
            // such as "PT".
            var _CountryCode = GetCountryCode(SolroMex.ClientCountryCode);
            // Counts entries in enumeration order, so it matches the sorted order built in
            // GetISO31661Alpha2.
            int _CountryIndex = 0;

            foreach (var _Country in GetISO31661Alpha2())
            {
                if (_CountryCode == _Country.Key)
                    return _CountryIndex;

                _CountryIndex++;
            }

            // Reached only when the code is not a key in the table.
            return 157;
        }
        /// <summary>
        /// Maps a numeric dialling prefix to an alpha-2 code by switching on its decimal text. For
        /// example 351 becomes "351" and returns "PT", 44 returns "GB", and 1876 returns "JM" while
        /// a bare 1 returns "US". A prefix missing from the switch, zero or a negative number
        /// returns "PT".
        /// </summary>
        public static string GetCountryCode(int clientCountryCode)
        {
            // An int has no leading zeros, so a prefix written as "00351" elsewhere arrives here
            // as 351.
            string isoCountryCode = clientCountryCode.ToString();

            switch (isoCountryCode)
            {
                case "93": return "AF";
                case "355": return "AL";
                case "213": return "DZ";
                case "1684": return "AS";
                case "376": return "AD";
                case "244": return "AO";
                case "1264": return "AI";
                case "672": return "AQ";
                case "1268": return "AG";
                case "54": return "AR";
                case "374": return "AM";
                case "297": return "AW";
                case "61": return "AU";
                case "43": return "AT";
                case "994": return "AZ";
                case "1242": return "BS";
                case "973": return "BH";
                case "880": return "BD";
                case "1246": return "BB";
                case "375": return "BY";
                case "32": return "BE";
                case "501": return "BZ";
                case "229": return "BJ";
                case "1441": return "BM";
                case "975": return "BT";
                case "591": return "BO";
                case "387": return "BA";
                case "267": return "BW";
                case "55": return "BR";
                case "673": return "BN";
                case "359": return "BG";
                case "226": return "BF";
                case "257": return "BI";
                case "855": return "KH";
                case "237": return "CM";
                case "238": return "CV";
                case "1345": return "KY";
                case "236": return "CF";
                case "235": return "TD";
                case "56": return "CL";
                case "86": return "CN";
                case "57": return "CO";
                case "269": return "KM";
                case "243": return "CD";
                case "682": return "CK";
                case "506": return "CR";
                case "385": return "HR";
                case "53": return "CU";
                case "357": return "CY";
                case "420": return "CZ";
                case "45": return "DK";
                case "253": return "DJ";
                case "1767": return "DM";
                case "1809": return "DO";
                case "593": return "EC";
                case "20": return "EG";
                case "503": return "SV";
                case "240": return "GQ";
                case "291": return "ER";
                case "372": return "EE";
                case "251": return "ET";
                case "500": return "FK";
                case "298": return "FO";
                case "679": return "FJ";
                case "358": return "FI";
                case "33": return "FR";
                case "689": return "GF";
                case "241": return "GA";
                case "220": return "GM";
                case "995": return "GE";
                case "49": return "DE";
                case "233": return "GH";
                case "350": return "GI";
                case "30": return "GR";
                case "299": return "GL";
                case "124": return "CA";
                case "1473": return "GD";
                case "1671": return "GU";
                case "502": return "GT";
                case "224": return "GN";
                case "245": return "GW";
                case "592": return "GY";
                case "509": return "HT";
                case "39": return "IT";
                case "504": return "HN";
                case "852": return "HK";
                case "36": return "HU";
                case "354": return "IS";
                case "91": return "IN";
                case "62": return "ID";
                case "98": return "IR";
                case "964": return "IQ";
                case "353": return "IE";
                case "972": return "IL";
                case "1876": return "JM";
                case "81": return "JP";
                case "962": return "JO";
                case "254": return "KE";
                case "686": return "KI";
                case "965": return "KW";
                case "996": return "KG";
                case "856": return "LA";
                case "371": return "LV";
                case "961": return "LB";
                case "266": return "LS";
                case "231": return "LR";
                case "218": return "LY";
                case "423": return "LI";
                case "370": return "LT";
                case "352": return "LU";
                case "853": return "MO";
                case "389": return "MK";
                case "261": return "MG";
                case "265": return "MW";
                case "60": return "MY";
                case "960": return "MV";
                case "223": return "ML";
                case "356": return "MT";
                case "692": return "MH";
                case "222": return "MQ";
                case "230": return "MR";
                case "262": return "MU";
                case "52": return "MX";
                case "691": return "FM";
                case "373": return "MD";
                case "377": return "MC";
                case "976": return "MN";
                case "382": return "ME";
                case "1664": return "MS";
                case "212": return "MA";
                case "258": return "MZ";
                case "264": return "NA";
                case "674": return "NR";
                case "977": return "NP";
                case "31": return "NL";
                case "687": return "NC";
                case "64": return "NZ";
                case "505": return "NI";
                case "227": return "NE";
                case "234": return "NG";
                case "683": return "NU";
                case "1670": return "MP";
                case "47": return "NO";
                case "968": return "OM";
                case "92": return "PK";
                case "680": return "PW";
                case "507": return "PS"; //Panama
                case "675": return "PA";
                case "595": return "PY";
                case "51": return "PE";
                case "63": return "PH";
                case "870": return "PN";
                case "48": return "PL";
                case "351": return "PT";
                case "974": return "QA";
                case "242": return "CG";
                case "40": return "RO";
                case "7": return "RU";
                case "250": return "RW";
                case "590": return "BL";
                case "290": return "SH";
                case "1869": return "KN";
                case "1758": return "LC";
                case "1599": return "MF";
                case "508": return "PM";
                case "1784": return "VC";
                case "685": return "WS";
                case "378": return "SM";
                case "239": return "ST";
                case "966": return "SA";
                case "221": return "SN";
                case "381": return "RS";
                case "248": return "SC";
                case "232": return "SL";
                case "65": return "SG";
                case "421": return "SK";
                case "386": return "SI";
                case "677": return "SB";
                case "252": return "SO";
                case "27": return "ZA";
                case "34": return "ES";
                case "94": return "LK";
                case "249": return "SD";
                case "597": return "SR";
                case "268": return "SZ";
                case "46": return "SE";
                case "41": return "CH";
                case "963": return "SY";
                case "886": return "TW";
                case "992": return "TJ";
                case "255": return "TZ";
                case "66": return "TH";
                case "670": return "TL";
                case "228": return "TG";
                case "690": return "TK";
                case "676": return "TO";
                case "1868": return "TT";
                case "216": return "TN";
                case "90": return "TR";
                case "993": return "TM";
                case "1649": return "TC";
                case "688": return "TV";
                case "256": return "UG";
                case "380": return "UA";
                case "971": return "AE";
                case "44": return "GB";
                case "1": return "US";
                case "598": return "UY";
                case "998": return "UZ";
                case "678": return "VU";
                case "58": return "VE";
                case "84": return "VN";
                case "681": return "WF";
                case "967": return "YE";
                case "260": return "ZM";
                case "263": return "ZW";
                case "850": return "KP"; //Korea (Democratic People's Republic of)
                case "82": return "KR"; //Korea (Republic of)
                case "225": return "CI";
            }

            // Default for every prefix not listed above.
            return "PT";
        }
        /// <summary>
        /// Finds the position of an alpha-2 code in the name-sorted table. ElementAtOrDefault(i)
        /// walks the dictionary from the start on each step, so index i counts entries exactly as
        /// GetCountryPosition does. A code that is absent, in other letter case, or null falls back
        /// to the client's own country position.
        /// </summary>
        public static int GetCountryIndex(string countryISOCode)
        {
            var _Countries = Localization.GetISO31661Alpha2();

            for (int i = 0; i < _Countries.Count; i++)
            {
                // Key comparison is exact and case-sensitive: "pt" does not match "PT".
                if (_Countries.ElementAtOrDefault(i).Key == countryISOCode)
                    return i;
            }

            // Unknown codes resolve to the client's country rather than to an error value.
            return GetCountryPosition();
        }
        /// <summary>
        /// Turns a semicolon-separated address into readable text. With at least four fields the
        /// first three are joined with spaces and the fourth, an alpha-2 code, is replaced by its
        /// country name. For example "Rua A;1000-001;Lisboa;ES" becomes "Rua A 1000-001 Lisboa
        /// España". Null or empty input returns an empty string.
        /// </summary>
        public static string GetLoadUnloadPlace (string strLoadUnload)
        {
            if (string.IsNullOrEmpty(strLoadUnload))
                return "";

            string _LoadPlace = string.Empty;
            // Empty fields are kept, so ";;;PT" splits into four fields, three of them empty.
            string[] _Address = strLoadUnload.Split(new Char[] { ';' });
            const int numAddressItens = 4; //Número de itens de um endereço

            // With fewer than four fields the input comes back unchanged, e.g. "Lisboa;PT" is
            // returned as is. Fields after the fourth are dropped from the result.
            if (_Address.Length >= numAddressItens)
            {
                // This first join is only used to test whether the three address fields are all
                // blank.
                _LoadPlace = _Address[0] + " " + _Address[1] + " " + _Address[2];

                // For ";;;PT" the join is two spaces, which trims to an empty string, so the
                // result is empty and the country name is not added.
                if (string.IsNullOrEmpty(_LoadPlace.Trim()))
                    return _LoadPlace.Trim();

                string _Country;
                // The lookup is case-sensitive and uses the code exactly as written, so "pt", "
                // PT" or an unknown code all fall back to "Portugal".
                if (!GetISO31661Alpha2().TryGetValue(_Address[3], out _Country))
                    _Country = "Portugal";

                // Rebuilt with the country name in place of the code; separators become single
                // spaces.
                _LoadPlace = _Address[0] + " " + _Address[1] + " " + _Address[2] + " " + _Country;
                
                return _LoadPlace;
            }
            
            return strLoadUnload;
        }
        /// <summary>
        /// Chooses a manual link from the client's country. Prefixes that match none of the cases
        /// return an empty string, so callers must handle an empty result.
        /// </summary>
        public static string GetUserManual()
        {
            string _UserManualLink = string.Empty;
            // Casting an int to an enum does not check that a matching member exists; an unmatched
            // value simply falls through the switch below.
            CountryCode _CountryCode = (CountryCode)SolroMex.ClientCountryCode;


            switch (_CountryCode)
            {
                // Portugal, Mozambique and Angola receive the same link.
                case CountryCode.Portugal:
                    _UserManualLink = "http://www.vendor-docs.example/pt/manual.pdf";
                    break;
                case CountryCode.Brasil:
                    _UserManualLink = "http://www.vendor-docs-br.example/manual.pdf";
                    break;
                case CountryCode.Espanha:
                    _UserManualLink = "http://www.vendor-docs.example/int/manual_es.pdf";
                    break;
                case CountryCode.Mocambique:
                    _UserManualLink = "http://www.vendor-docs.example/pt/manual.pdf";
                    break;
                case CountryCode.ReinoUnido:
                    _UserManualLink = "http://www.vendor-docs.example/int/manual_en.pdf";
                    break;
                case CountryCode.Angola:
                    _UserManualLink = "http://www.vendor-docs.example/pt/manual.pdf";
                    break;
            }

            return _UserManualLink;
        }

        /// <summary>
        /// Cache for ISOAlpha3ToISOAlpha2; null until the first call.
        /// </summary>
        private static Dictionary<string, string> _ISOAlpha3ToISOAlpha2;
        /// <summary>
        /// Builds the three-letter-to-two-letter code table on first call and returns the same
        /// shared instance afterwards. Its order does not matter because it is only read by key. It
        /// holds codes that GetISO31661Alpha2 has no name for (for example "ALA" maps to "AX"), so
        /// a converted code is not guaranteed to have a display name.
        /// </summary>
        public static Dictionary<string, string> ISOAlpha3ToISOAlpha2()
        {
            if (_ISOAlpha3ToISOAlpha2 == null)
            {
                // Filled in place in the cache field. Add throws on a repeated three-letter key,
                // so each key must appear once.
                _ISOAlpha3ToISOAlpha2 = new Dictionary<string, string>();

                _ISOAlpha3ToISOAlpha2.Add("AFG", "AF");
                _ISOAlpha3ToISOAlpha2.Add("ALA", "AX");
                _ISOAlpha3ToISOAlpha2.Add("ALB", "AL");
                _ISOAlpha3ToISOAlpha2.Add("DZA", "DZ");
                _ISOAlpha3ToISOAlpha2.Add("ASM", "AS");
                _ISOAlpha3ToISOAlpha2.Add("AND", "AD");
                _ISOAlpha3ToISOAlpha2.Add("AGO", "AO");
                _ISOAlpha3ToISOAlpha2.Add("AIA", "AI");
                _ISOAlpha3ToISOAlpha2.Add("ATA", "AQ");
                _ISOAlpha3ToISOAlpha2.Add("ATG", "AG");
                _ISOAlpha3ToISOAlpha2.Add("ARG", "AR");
                _ISOAlpha3ToISOAlpha2.Add("ARM", "AM");
                _ISOAlpha3ToISOAlpha2.Add("ABW", "AW");
                _ISOAlpha3ToISOAlpha2.Add("AUS", "AU");
                _ISOAlpha3ToISOAlpha2.Add("AUT", "AT");
                _ISOAlpha3ToISOAlpha2.Add("AZE", "AZ");
                _ISOAlpha3ToISOAlpha2.Add("BHS", "BS");
                _ISOAlpha3ToISOAlpha2.Add("BHR", "BH");
                _ISOAlpha3ToISOAlpha2.Add("BGD", "BD");
                _ISOAlpha3ToISOAlpha2.Add("BRB", "BB");
                _ISOAlpha3ToISOAlpha2.Add("BLR", "BY");
                _ISOAlpha3ToISOAlpha2.Add("BEL", "BE");
                _ISOAlpha3ToISOAlpha2.Add("BLZ", "BZ");
                _ISOAlpha3ToISOAlpha2.Add("BEN", "BJ");
                _ISOAlpha3ToISOAlpha2.Add("BMU", "BM");
                _ISOAlpha3ToISOAlpha2.Add("BTN", "BT");
                _ISOAlpha3ToISOAlpha2.Add("BOL", "BO");
                _ISOAlpha3ToISOAlpha2.Add("BIH", "BA");
                _ISOAlpha3ToISOAlpha2.Add("BWA", "BW");
                _ISOAlpha3ToISOAlpha2.Add("BVT", "BV");
                _ISOAlpha3ToISOAlpha2.Add("BRA", "BR");
                _ISOAlpha3ToISOAlpha2.Add("VIR", "VI");
                _ISOAlpha3ToISOAlpha2.Add("VGB", "VG");
                _ISOAlpha3ToISOAlpha2.Add("IOT", "IO");
                _ISOAlpha3ToISOAlpha2.Add("BRN", "BN");
                _ISOAlpha3ToISOAlpha2.Add("BGR", "BG");
                _ISOAlpha3ToISOAlpha2.Add("BFA", "BF");
                _ISOAlpha3ToISOAlpha2.Add("BDI", "BI");
                _ISOAlpha3ToISOAlpha2.Add("KHM", "KH");
                _ISOAlpha3ToISOAlpha2.Add("CMR", "CM");
                _ISOAlpha3ToISOAlpha2.Add("CAN", "CA");
                _ISOAlpha3ToISOAlpha2.Add("CPV", "CV");
                _ISOAlpha3ToISOAlpha2.Add("CYM", "KY");
                _ISOAlpha3ToISOAlpha2.Add("CAF", "CF");
                _ISOAlpha3ToISOAlpha2.Add("TCD", "TD");
                _ISOAlpha3ToISOAlpha2.Add("CHL", "CL");
                _ISOAlpha3ToISOAlpha2.Add("CHN", "CN");
                _ISOAlpha3ToISOAlpha2.Add("HKG", "HK");
                _ISOAlpha3ToISOAlpha2.Add("MAC", "MO");
                _ISOAlpha3ToISOAlpha2.Add("CXR", "CX");
                _ISOAlpha3ToISOAlpha2.Add("CCK", "CC");
                _ISOAlpha3ToISOAlpha2.Add("COL", "CO");
                _ISOAlpha3ToISOAlpha2.Add("COM", "KM");
                _ISOAlpha3ToISOAlpha2.Add("COG", "CG");
                _ISOAlpha3ToISOAlpha2.Add("COD", "CD");
                _ISOAlpha3ToISOAlpha2.Add("COK", "CK");
                _ISOAlpha3ToISOAlpha2.Add("CRI", "CR");
                _ISOAlpha3ToISOAlpha2.Add("CIV", "CI");
                _ISOAlpha3ToISOAlpha2.Add("HRV", "HR");
                _ISOAlpha3ToISOAlpha2.Add("CUB", "CU");
                _ISOAlpha3ToISOAlpha2.Add("CYP", "CY");
                _ISOAlpha3ToISOAlpha2.Add("CZE", "CZ");
                _ISOAlpha3ToISOAlpha2.Add("DNK", "DK");
                _ISOAlpha3ToISOAlpha2.Add("DJI", "DJ");
                _ISOAlpha3ToISOAlpha2.Add("DMA", "DM");
                _ISOAlpha3ToISOAlpha2.Add("DOM", "DO");
                _ISOAlpha3ToISOAlpha2.Add("ECU", "EC");
                _ISOAlpha3ToISOAlpha2.Add("EGY", "EG");
                _ISOAlpha3ToISOAlpha2.Add("SLV", "SV");
                _ISOAlpha3ToISOAlpha2.Add("GNQ", "GQ");
                _ISOAlpha3ToISOAlpha2.Add("ERI", "ER");
                _ISOAlpha3ToISOAlpha2.Add("EST", "EE");
                _ISOAlpha3ToISOAlpha2.Add("ETH", "ET");
                _ISOAlpha3ToISOAlpha2.Add("FLK", "FK");
                _ISOAlpha3ToISOAlpha2.Add("FRO", "FO");
                _ISOAlpha3ToISOAlpha2.Add("FJI", "FJ");
                _ISOAlpha3ToISOAlpha2.Add("FIN", "FI");
                _ISOAlpha3ToISOAlpha2.Add("FRA", "FR");
                _ISOAlpha3ToISOAlpha2.Add("GUF", "GF");
                _ISOAlpha3ToISOAlpha2.Add("PYF", "PF");
                _ISOAlpha3ToISOAlpha2.Add("ATF", "TF");
                _ISOAlpha3ToISOAlpha2.Add("GAB", "GA");
                _ISOAlpha3ToISOAlpha2.Add("GMB", "GM");
                _ISOAlpha3ToISOAlpha2.Add("GEO", "GE");
                _ISOAlpha3ToISOAlpha2.Add("DEU", "DE");
                _ISOAlpha3ToISOAlpha2.Add("GHA", "GH");
                _ISOAlpha3ToISOAlpha2.Add("GIB", "GI");
                _ISOAlpha3ToISOAlpha2.Add("GRC", "GR");
                _ISOAlpha3ToISOAlpha2.Add("GRL", "GL");
                _ISOAlpha3ToISOAlpha2.Add("GRD", "GD");
                _ISOAlpha3ToISOAlpha2.Add("GLP", "GP");
                _ISOAlpha3ToISOAlpha2.Add("GUM", "GU");
                _ISOAlpha3ToISOAlpha2.Add("GTM", "GT");
                _ISOAlpha3ToISOAlpha2.Add("GGY", "GG");
                _ISOAlpha3ToISOAlpha2.Add("GIN", "GN");
                _ISOAlpha3ToISOAlpha2.Add("GNB", "GW");
                _ISOAlpha3ToISOAlpha2.Add("GUY", "GY");
                _ISOAlpha3ToISOAlpha2.Add("HTI", "HT");
                _ISOAlpha3ToISOAlpha2.Add("HMD", "HM");
                _ISOAlpha3ToISOAlpha2.Add("VAT", "VA");
                _ISOAlpha3ToISOAlpha2.Add("HND", "HN");
                _ISOAlpha3ToISOAlpha2.Add("HUN", "HU");
                _ISOAlpha3ToISOAlpha2.Add("ISL", "IS");
                _ISOAlpha3ToISOAlpha2.Add("IND", "IN");
                _ISOAlpha3ToISOAlpha2.Add("IDN", "ID");
                _ISOAlpha3ToISOAlpha2.Add("IRN", "IR");
                _ISOAlpha3ToISOAlpha2.Add("IRQ", "IQ");
                _ISOAlpha3ToISOAlpha2.Add("IRL", "IE");
                _ISOAlpha3ToISOAlpha2.Add("IMN", "IM");
                _ISOAlpha3ToISOAlpha2.Add("ISR", "IL");
                _ISOAlpha3ToISOAlpha2.Add("ITA", "IT");
                _ISOAlpha3ToISOAlpha2.Add("JAM", "JM");
                _ISOAlpha3ToISOAlpha2.Add("JPN", "JP");
                _ISOAlpha3ToISOAlpha2.Add("JEY", "JE");
                _ISOAlpha3ToISOAlpha2.Add("JOR", "JO");
                _ISOAlpha3ToISOAlpha2.Add("KAZ", "KZ");
                _ISOAlpha3ToISOAlpha2.Add("KEN", "KE");
                _ISOAlpha3ToISOAlpha2.Add("KIR", "KI");
                _ISOAlpha3ToISOAlpha2.Add("PRK", "KP");
                _ISOAlpha3ToISOAlpha2.Add("KOR", "KR");
                _ISOAlpha3ToISOAlpha2.Add("KWT", "KW");
                _ISOAlpha3ToISOAlpha2.Add("KGZ", "KG");
                _ISOAlpha3ToISOAlpha2.Add("LAO", "LA");
                _ISOAlpha3ToISOAlpha2.Add("LVA", "LV");
                _ISOAlpha3ToISOAlpha2.Add("LBN", "LB");
                _ISOAlpha3ToISOAlpha2.Add("LSO", "LS");
                _ISOAlpha3ToISOAlpha2.Add("LBR", "LR");
                _ISOAlpha3ToISOAlpha2.Add("LBY", "LY");
                _ISOAlpha3ToISOAlpha2.Add("LIE", "LI");
                _ISOAlpha3ToISOAlpha2.Add("LTU", "LT");
                _ISOAlpha3ToISOAlpha2.Add("LUX", "LU");
                _ISOAlpha3ToISOAlpha2.Add("MKD", "MK");
                _ISOAlpha3ToISOAlpha2.Add("MDG", "MG");
                _ISOAlpha3ToISOAlpha2.Add("MWI", "MW");
                _ISOAlpha3ToISOAlpha2.Add("MYS", "MY");
                _ISOAlpha3ToISOAlpha2.Add("MDV", "MV");
                _ISOAlpha3ToISOAlpha2.Add("MLI", "ML");
                _ISOAlpha3ToISOAlpha2.Add("MLT", "MT");
                _ISOAlpha3ToISOAlpha2.Add("MHL", "MH");
                _ISOAlpha3ToISOAlpha2.Add("MTQ", "MQ");
                _ISOAlpha3ToISOAlpha2.Add("MRT", "MR");
                _ISOAlpha3ToISOAlpha2.Add("MUS", "MU");
                _ISOAlpha3ToISOAlpha2.Add("MYT", "YT");
                _ISOAlpha3ToISOAlpha2.Add("MEX", "MX");
                _ISOAlpha3ToISOAlpha2.Add("FSM", "FM");
                _ISOAlpha3ToISOAlpha2.Add("MDA", "MD");
                _ISOAlpha3ToISOAlpha2.Add("MCO", "MC");
                _ISOAlpha3ToISOAlpha2.Add("MNG", "MN");
                _ISOAlpha3ToISOAlpha2.Add("MNE", "ME");
                _ISOAlpha3ToISOAlpha2.Add("MSR", "MS");
                _ISOAlpha3ToISOAlpha2.Add("MAR", "MA");
                _ISOAlpha3ToISOAlpha2.Add("MOZ", "MZ");
                _ISOAlpha3ToISOAlpha2.Add("MMR", "MM");
                _ISOAlpha3ToISOAlpha2.Add("NAM", "NA");
                _ISOAlpha3ToISOAlpha2.Add("NRU", "NR");
                _ISOAlpha3ToISOAlpha2.Add("NPL", "NP");
                _ISOAlpha3ToISOAlpha2.Add("NLD", "NL");
                _ISOAlpha3ToISOAlpha2.Add("ANT", "AN");
                _ISOAlpha3ToISOAlpha2.Add("NCL", "NC");
                _ISOAlpha3ToISOAlpha2.Add("NZL", "NZ");
                _ISOAlpha3ToISOAlpha2.Add("NIC", "NI");
                _ISOAlpha3ToISOAlpha2.Add("NER", "NE");
                _ISOAlpha3ToISOAlpha2.Add("NGA", "NG");
                _ISOAlpha3ToISOAlpha2.Add("NIU", "NU");
                _ISOAlpha3ToISOAlpha2.Add("NFK", "NF");
                _ISOAlpha3ToISOAlpha2.Add("MNP", "MP");
                _ISOAlpha3ToISOAlpha2.Add("NOR", "NO");
                _ISOAlpha3ToISOAlpha2.Add("OMN", "OM");
                _ISOAlpha3ToISOAlpha2.Add("PAK", "PK");
                _ISOAlpha3ToISOAlpha2.Add("PLW", "PW");
                _ISOAlpha3ToISOAlpha2.Add("PSE", "PS");
                _ISOAlpha3ToISOAlpha2.Add("PAN", "PA");
                _ISOAlpha3ToISOAlpha2.Add("PNG", "PG");
                _ISOAlpha3ToISOAlpha2.Add("PRY", "PY");
                _ISOAlpha3ToISOAlpha2.Add("PER", "PE");
                _ISOAlpha3ToISOAlpha2.Add("PHL", "PH");
                _ISOAlpha3ToISOAlpha2.Add("PCN", "PN");
                _ISOAlpha3ToISOAlpha2.Add("POL", "PL");
                _ISOAlpha3ToISOAlpha2.Add("PRT", "PT");
                _ISOAlpha3ToISOAlpha2.Add("PRI", "PR");
                _ISOAlpha3ToISOAlpha2.Add("QAT", "QA");
                _ISOAlpha3ToISOAlpha2.Add("REU", "RE");
                _ISOAlpha3ToISOAlpha2.Add("ROU", "RO");
                _ISOAlpha3ToISOAlpha2.Add("RUS", "RU");
                _ISOAlpha3ToISOAlpha2.Add("RWA", "RW");
                _ISOAlpha3ToISOAlpha2.Add("BLM", "BL");
                _ISOAlpha3ToISOAlpha2.Add("SHN", "SH");
                _ISOAlpha3ToISOAlpha2.Add("KNA", "KN");
                _ISOAlpha3ToISOAlpha2.Add("LCA", "LC");
                _ISOAlpha3ToISOAlpha2.Add("MAF", "MF");
                _ISOAlpha3ToISOAlpha2.Add("SPM", "PM");
                _ISOAlpha3ToISOAlpha2.Add("VCT", "VC");
                _ISOAlpha3ToISOAlpha2.Add("WSM", "WS");
                _ISOAlpha3ToISOAlpha2.Add("SMR", "SM");
                _ISOAlpha3ToISOAlpha2.Add("STP", "ST");
                _ISOAlpha3ToISOAlpha2.Add("SAU", "SA");
                _ISOAlpha3ToISOAlpha2.Add("SEN", "SN");
                _ISOAlpha3ToISOAlpha2.Add("SRB", "RS");
                _ISOAlpha3ToISOAlpha2.Add("SYC", "SC");
                _ISOAlpha3ToISOAlpha2.Add("SLE", "SL");
                _ISOAlpha3ToISOAlpha2.Add("SGP", "SG");
                _ISOAlpha3ToISOAlpha2.Add("SVK", "SK");
                _ISOAlpha3ToISOAlpha2.Add("SVN", "SI");
                _ISOAlpha3ToISOAlpha2.Add("SLB", "SB");
                _ISOAlpha3ToISOAlpha2.Add("SOM", "SO");
                _ISOAlpha3ToISOAlpha2.Add("ZAF", "ZA");
                _ISOAlpha3ToISOAlpha2.Add("SGS", "GS");
                _ISOAlpha3ToISOAlpha2.Add("SSD", "SS");
                _ISOAlpha3ToISOAlpha2.Add("ESP", "ES");
                _ISOAlpha3ToISOAlpha2.Add("LKA", "LK");
                _ISOAlpha3ToISOAlpha2.Add("SDN", "SD");
                _ISOAlpha3ToISOAlpha2.Add("SUR", "SR");
                _ISOAlpha3ToISOAlpha2.Add("SJM", "SJ");
                _ISOAlpha3ToISOAlpha2.Add("SWZ", "SZ");
                _ISOAlpha3ToISOAlpha2.Add("SWE", "SE");
                _ISOAlpha3ToISOAlpha2.Add("CHE", "CH");
                _ISOAlpha3ToISOAlpha2.Add("SYR", "SY");
                _ISOAlpha3ToISOAlpha2.Add("TWN", "TW");
                _ISOAlpha3ToISOAlpha2.Add("TJK", "TJ");
                _ISOAlpha3ToISOAlpha2.Add("TZA", "TZ");
                _ISOAlpha3ToISOAlpha2.Add("THA", "TH");
                _ISOAlpha3ToISOAlpha2.Add("TLS", "TL");
                _ISOAlpha3ToISOAlpha2.Add("TGO", "TG");
                _ISOAlpha3ToISOAlpha2.Add("TKL", "TK");
                _ISOAlpha3ToISOAlpha2.Add("TON", "TO");
                _ISOAlpha3ToISOAlpha2.Add("TTO", "TT");
                _ISOAlpha3ToISOAlpha2.Add("TUN", "TN");
                _ISOAlpha3ToISOAlpha2.Add("TUR", "TR");
                _ISOAlpha3ToISOAlpha2.Add("TKM", "TM");
                _ISOAlpha3ToISOAlpha2.Add("TCA", "TC");
                _ISOAlpha3ToISOAlpha2.Add("TUV", "TV");
                _ISOAlpha3ToISOAlpha2.Add("UGA", "UG");
                _ISOAlpha3ToISOAlpha2.Add("UKR", "UA");
                _ISOAlpha3ToISOAlpha2.Add("ARE", "AE");
                _ISOAlpha3ToISOAlpha2.Add("GBR", "GB");
                _ISOAlpha3ToISOAlpha2.Add("USA", "US");
                _ISOAlpha3ToISOAlpha2.Add("UMI", "UM");
                _ISOAlpha3ToISOAlpha2.Add("URY", "UY");
                _ISOAlpha3ToISOAlpha2.Add("UZB", "UZ");
                _ISOAlpha3ToISOAlpha2.Add("VUT", "VU");
                _ISOAlpha3ToISOAlpha2.Add("VEN", "VE");
                _ISOAlpha3ToISOAlpha2.Add("VNM", "VN");
                _ISOAlpha3ToISOAlpha2.Add("WLF", "WF");
                _ISOAlpha3ToISOAlpha2.Add("ESH", "EH");
                _ISOAlpha3ToISOAlpha2.Add("YEM", "YE");
                _ISOAlpha3ToISOAlpha2.Add("ZMB", "ZM");
                _ISOAlpha3ToISOAlpha2.Add("ZWE", "ZW");
            }

            // Same instance on every call once built.
            return _ISOAlpha3ToISOAlpha2;
        }
        /// <summary>
        /// Converts a three-letter code to its two-letter form, e.g. "PRT" to "PT". The lookup is
        /// case-sensitive, so "prt" or an unknown code returns the client's own alpha-2 code
        /// instead; TryGetValue throws ArgumentNullException when the code is null.
        /// </summary>
        public static string ConvertToISOAplha2(string countryCode)
        {
            string _Value = string.Empty;

            if (ISOAlpha3ToISOAlpha2().TryGetValue(countryCode, out _Value))
            {
                return _Value;
            }

            return GetCountryCode(SolroMex.ClientCountryCode);
        }
        /// <summary>
        /// Sets the current thread's culture for pt-PT, en-GB or pt-BR when the client's prefix
        /// equals the numeric value of the matching CountryCode member; any other country leaves
        /// the culture untouched. Only CurrentCulture on the calling thread changes, not
        /// CurrentUICulture and not other threads. Any exception, such as a culture missing on the
        /// machine, is swallowed and the culture stays as it was.
        /// </summary>
        public static void LoadCultureFormat()
        {
            try
            {
                // Convert.ToInt32 on an enum gives its underlying number, which is then compared
                // with the stored int prefix.
                if (SolroMex.ClientCountryCode.Equals(Convert.ToInt32(CountryCode.Portugal)))
                {
                    CultureInfo _tmpCult = new CultureInfo("pt-PT");
                    Thread.CurrentThread.CurrentCulture = _tmpCult;
                }
                else if (SolroMex.ClientCountryCode.Equals(Convert.ToInt32(CountryCode.ReinoUnido)))
                {
                    CultureInfo _tmpCult = new CultureInfo("en-GB");
                    Thread.CurrentThread.CurrentCulture = _tmpCult;
                }
                else if (SolroMex.ClientCountryCode.Equals(Convert.ToInt32(CountryCode.Brasil)))
                {
                    CultureInfo _tmpCult = new CultureInfo("pt-BR");
                    Thread.CurrentThread.CurrentCulture = _tmpCult;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Derives an ini language code from the ending of the current culture name, checked in
        /// this order. For example "pt-PT" gives "PT", "es-ES" gives "ES", and "en-US", "es-MX" or
        /// the invariant culture (whose name is empty) give "EN". If LoadCultureFormat already ran
        /// on this thread for a Brazilian client, the culture is "pt-BR" and this returns "BR".
        /// </summary>
        public static string GetIniDefaultLanguage()
        {
            if (CultureInfo.CurrentCulture.Name.EndsWith("PT"))
                return "PT";
            else if (CultureInfo.CurrentCulture.Name.EndsWith("BR"))
                return "BR";
            else if (CultureInfo.CurrentCulture.Name.EndsWith("ES"))
                return "ES";
            else if (CultureInfo.CurrentCulture.Name.EndsWith("AO"))
                return "AO";
            else if (CultureInfo.CurrentCulture.Name.EndsWith("MZ"))
                return "MZ";
            else
                return "EN"; //Reino Unido
        }

        /// <summary>
        /// Builds a new list on each call with eight fixed entries in display order: an ini code as
        /// key and a native-language label as value. The keys are the codes
        /// GetCultureInfoFormatString turns into culture names.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetApplicationLanguages()
        {
            List<KeyValuePair<string, string>> _Lang = new List<KeyValuePair<string, string>>();

            _Lang.Add(new KeyValuePair<string, string>("PT", "Português (pt-PT)"));
            _Lang.Add(new KeyValuePair<string, string>("EN", "English (en-EN)"));
            _Lang.Add(new KeyValuePair<string, string>("BR", "Português Brasileiro (pt-BR)"));
            _Lang.Add(new KeyValuePair<string, string>("RU", "Русский Язык (ru-RU)"));
            _Lang.Add(new KeyValuePair<string, string>("ES", "Español (es-ES)"));
            _Lang.Add(new KeyValuePair<string, string>("AO", "Português Angola (pt-AO)"));
            _Lang.Add(new KeyValuePair<string, string>("MZ", "Português Moçambique (pt-MZ)"));
            _Lang.Add(new KeyValuePair<string, string>("FR", "Français (fr-FR)"));
            return _Lang;
        }

        /// <summary>
        /// Converts an amount by dividing by its own rate and multiplying by the current currency's
        /// euro rate. For example 100 at rate 2 with EuroConvertionRate 1.5 gives 100 / 2 * 1.5 =
        /// 75. Decimal division by a zero rate throws DivideByZeroException, and a result too large
        /// for decimal throws OverflowException. No rounding is applied.
        /// </summary>
        public static decimal GetActualConvertionValue(decimal _value, decimal _currencyRate)
        {
            var Value = _value / _currencyRate * GlobalVars.GlobalActualCurrency.EuroConvertionRate;

            
            return Value;
        }

        /// <summary>
        /// Reads the whole file, picks an encoding and returns it, with the full file decoded
        /// through that encoding in text. The order of tests is: byte-order marks, a UTF-8
        /// byte-pattern scan, counts of zero bytes for 16-bit text, a declared "charset=" or
        /// "encoding=" name, and finally Encoding.Default. The pattern tests look only at the first
        /// taster bytes (all bytes when taster is 0 or larger than the file), while decoding always
        /// covers the whole file. Every path assigns text before returning.
        /// </summary>
        public static Encoding DetectTextEncoding(String filename, out String text, int taster = 1000)
        {
            // The whole file is held in memory; a missing or locked file throws here and reaches
            // the caller. The mark tests that follow check the four-byte UTF-32LE mark before the
            // two-byte UTF-16LE mark, because both begin with the same two bytes and the shorter
            // test would otherwise claim UTF-32LE files. GetString does not strip the mark, so
            // text may begin with U+FEFF.
            byte[] b = File.ReadAllBytes(filename);

            //////////////// First check the low hanging fruit by checking if a
            //////////////// BOM/signature exists (sourced from http://www.unicode.org/faq/utf_bom.html#bom4)
            if (b.Length >= 4 && b[0] == 0x00 && b[1] == 0x00 && b[2] == 0xFE && b[3] == 0xFF) { text = Encoding.GetEncoding("utf-32BE").GetString(b); return Encoding.GetEncoding("utf-32BE"); }  // UTF-32BE BOM
            else if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xFE && b[2] == 0x00 && b[3] == 0x00) { text = Encoding.UTF32.GetString(b); return Encoding.UTF32; }    // UTF-32LE BOM
            else if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF) { text = Encoding.BigEndianUnicode.GetString(b); return Encoding.BigEndianUnicode; }     // UTF-16BE BOM
            else if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE) { text = Encoding.Unicode.GetString(b); return Encoding.Unicode; }              // UTF-16LE BOM
            else if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) { text = Encoding.UTF8.GetString(b); return Encoding.UTF8; } // UTF-8 BOM
            else if (b.Length >= 3 && b[0] == 0x2b && b[1] == 0x2f && b[2] == 0x76) { text = Encoding.UTF7.GetString(b); return Encoding.UTF7; } // UTF-7 BOM

            //////////////// If the code reaches here, no BOM/signature was found, so now
            //////////////// we need to 'taste' the file to see if can manually discover
            //////////////// the encoding. A high taster value is desired for UTF-8
            if (taster == 0 || taster > b.Length) taster = b.Length;    // Taster size can't be bigger than the filesize obviously.

            //////////////// Some text files are encoded in UTF8, but have no BOM/signature. Hence
            //////////////// the below manually checks for a UTF8 pattern. This code is based off
            //////////////// the top answer at: http://stackoverflow.com/questions/6555015/check-for-invalid-utf8
            // For the below, false positives should be exceedingly rare (and would
            // be either slightly malformed UTF-8 (which would suit our purposes
            // anyway) or 8-bit extended ASCII/UTF-16/32 at a vanishingly long shot).
            int i = 0;
            // Stays false for a file whose tasted bytes are all 7-bit, so pure ASCII falls through
            // to the later tests and usually ends at Encoding.Default.
            bool utf8 = false;
            // Stopping four bytes before the end keeps b[i + 3] inside the array. With taster 1000
            // the scan covers i below 996; a file of four bytes or fewer skips the scan entirely.
            while (i < taster - 4)
            {
                if (b[i] <= 0x7F) { i += 1; continue; }     // If all characters are below 0x80, then it is valid UTF8, but not 'required' (as the current file content would also be 7-bit ASCII).
                // Two-byte sequence: lead byte C2 to DF followed by one continuation byte (80 to
                // BF). For example C3 A9 advances i by 2 and marks the text as UTF-8.
                if (b[i] >= 0xC2 && b[i] <= 0xDF && b[i + 1] >= 0x80 && b[i + 1] < 0xC0) { i += 2; utf8 = true; continue; }
                // Three-byte sequence: lead byte E0 to F0 followed by two continuation bytes. A
                // lead byte F0 is tried here before the four-byte test.
                if (b[i] >= 0xE0 && b[i] <= 0xF0 && b[i + 1] >= 0x80 && b[i + 1] < 0xC0 && b[i + 2] >= 0x80 && b[i + 2] < 0xC0) { i += 3; utf8 = true; continue; }
                // Four-byte sequence: lead byte F0 to F4 followed by three continuation bytes. Any
                // other byte pattern ends the scan with utf8 false, even after earlier valid
                // sequences.
                if (b[i] >= 0xF0 && b[i] <= 0xF4 && b[i + 1] >= 0x80 && b[i + 1] < 0xC0 && b[i + 2] >= 0x80 && b[i + 2] < 0xC0 && b[i + 3] >= 0x80 && b[i + 3] < 0xC0) { i += 4; utf8 = true; continue; }
                else { utf8 = false; break; }   // It's been determined already that this isn't a UTF-8 file at this point if we've reached here.
            }
            // Only reached as true when at least one multi-byte sequence was seen and no invalid
            // byte followed within the tasted range.
            if (utf8) { text = Encoding.UTF8.GetString(b); return Encoding.UTF8; }


            //////////////// A quick way to discover some BOM-less 16-bit Unicode text:
            //////////////// check how many \0 bytes there are where such a null byte
            //////////////// would be if the text were 16-bit.

            double utf16TestPercent = 0.10;     // The smaller percentage (ex. 0.05), the stricter the checking will be, but if the text
            // being scanned consists of fewer English characters, no text may be discoverable as being UTF16 using 
            // a strict threshold.
            int numOddNulls = 0;
            // Zero bytes at even offsets mean the high byte comes first, i.e. big-endian 16-bit
            // text. The count is divided by the whole taster length, not by the number of offsets
            // checked, so ASCII-range UTF-16BE scores about 0.5. For example 120 zero bytes in a
            // taster of 1000 gives 0.12, which is above 0.10.
            for (i = 0; i < taster; i += 2)
                if (b[i] == 0x00)
                    numOddNulls++; // Count up the number of \0 bytes we see in the first, third, etc. bytes.
            // An empty file gives taster 0, and 0.0 / 0 is NaN; NaN > 0.10 is false, so empty
            // files pass both 16-bit tests and end at Encoding.Default with empty text.
            if (((double)numOddNulls / taster) > utf16TestPercent) { text = Encoding.BigEndianUnicode.GetString(b); return Encoding.BigEndianUnicode; }

            int numEvenNulls = 0;
            // Zero bytes at odd offsets mean the low byte comes first, i.e. little-endian.
            // Big-endian is tested first, so a file that passes both thresholds is reported as
            // big-endian.
            for (i = 1; i < taster; i += 2)
                if (b[i] == 0x00)
                    numEvenNulls++; // Count up the number of \0 bytes we see in the second, fourth, etc. bytes.
            // Same 10% threshold as the big-endian test.
            if (((double)numEvenNulls / taster) > utf16TestPercent) { text = Encoding.Unicode.GetString(b); return Encoding.Unicode; }
            
            ///////////// Now look for a declared "charset=" or "encoding=" in the text,
            ///////////// and fall back to the ANSI encoding if none can be used.
            for (i = 0; i < taster - 9; i++)    // Bounded so that bytes outside the array are never read.
            {
                // Case-insensitive ASCII match at position i for "charset=" (eight bytes) or
                // "encoding=" (nine bytes), as the existing comments name them. Only the first
                // declaration found is used, because both success and failure leave the loop.
                if (
                    ((b[i + 0] == 0x63 || b[i + 0] == 0x43) && // Ch
                     (b[i + 1] == 0x68 || b[i + 1] == 0x48) &&
                     (b[i + 2] == 0x61 || b[i + 2] == 0x41) &&
                     (b[i + 3] == 0x72 || b[i + 3] == 0x52) &&
                     (b[i + 4] == 0x73 || b[i + 4] == 0x53) &&
                     (b[i + 5] == 0x65 || b[i + 5] == 0x45) &&
                     (b[i + 6] == 0x74 || b[i + 6] == 0x54) &&
                     (b[i + 7] == 0x3d)) ||  // It should work with or without an opening single-quote character
                    ((b[i + 0] == 0x65 || b[i + 0] == 0x45) && // En
                     (b[i + 1] == 0x6E || b[i + 1] == 0x4E) &&
                     (b[i + 2] == 0x63 || b[i + 2] == 0x43) &&
                     (b[i + 3] == 0x6f || b[i + 3] == 0x4F) &&
                     (b[i + 4] == 0x64 || b[i + 4] == 0x44) &&
                     (b[i + 5] == 0x69 || b[i + 5] == 0x49) &&
                     (b[i + 6] == 0x6e || b[i + 6] == 0x4E) &&
                     (b[i + 7] == 0x67 || b[i + 7] == 0x47) &&
                     (b[i + 8] == 0x3d))
                   )
                {
                    // The first byte tells which keyword matched, so i moves past exactly its
                    // eight or nine bytes and lands just after the equals sign.
                    if (b[i + 0] == 0x63 || b[i + 0] == 0x43) i += 8; else i += 9;    // Pass English "encoding" or "charset"
                    // One opening quote is skipped; the closing quote stops the name scan below
                    // because it is not a name character.
                    if (b[i] == 0x22 || b[i] == 0x27) i++;               // Also take a starting quotation mark (") or single-quote (') character
                    // j marks the end of the encoding name and starts at its first character.
                    int j = i;

                    // Stops at the first character not allowed in a name, or at taster. For a
                    // declaration encoding="windows-1252" the name read is windows-1252.
                    for (; (j < taster) && (b[j] == 0x2D || b[j] == 0x5F || (b[j] >= 0x30 && b[j] <= 0x39) || (b[j] >= 0x61 && b[j] <= 0x7A) || (b[j] >= 0x41 && b[j] <= 0x5A)); j++)
                    { /* All this is intentionally left blank */ } // Only accept characters that may appear in an encoding name.

                    // Copies just the name bytes; when no name character follows, the array is
                    // empty.
                    byte[] c = new byte[j - i];
                    System.Array.Copy(b, i, c, 0, j - i);
                    string d;

                    try
                    {
                        // Name bytes are read as ASCII, which is enough since only name characters
                        // were accepted.
                        String K = Encoding.ASCII.GetString(c);
                        // GetEncoding throws ArgumentException for an unknown or empty name, which
                        // sends control to the catch before text is assigned.
                        String L = Encoding.GetEncoding(K).GetString(b); // If what they claimed was invalid, we'll revert to the default.
                        text = L;
                        // The web name of the resolved encoding is kept, so the returned object is
                        // looked up again from that canonical name.
                        d = Encoding.GetEncoding(K).WebName;
                    }
                    catch (Exception)
                    {
                        // Leaves the whole search rather than trying a later declaration, so one
                        // bad name sends the file to Encoding.Default.
                        break;
                    }
                    // text already holds the whole file decoded with this encoding.
                    return Encoding.GetEncoding(d);
                }
            }

            // Last resort: Encoding.Default depends on the runtime and system, so the same file
            // can decode differently on different machines.
            text = Encoding.Default.GetString(b);
            return Encoding.Default; // ANSI/ASCII/Default
        }

        /// <summary>
        /// Looks up the entry whose Content equals functionName and returns its Content, ContentEN
        /// or ContentES, chosen by a language country. Returns an empty string when the function
        /// list is not loaded. When no entry matches, Find returns the element type's default, and
        /// reading its member throws, so the catch hands back functionName unchanged; the same
        /// happens if an entry's Content is null.
        /// </summary>
        public static string TranslateFunction(string functionName)
        {
            try
            {
                string _FunctionTranslated = string.Empty;

                // Starting language is the client's own country; a non-empty ini setting below can
                // replace it.
                var _ClientCountry = ((CountryCode)SolroMex.ClientCountryCode);

                // Only an exactly matching upper-case code overrides: "PT" selects Portugal, "ES"
                // Spain, and "EN", "IT" or "RU" all select the English column. Any other non-empty
                // value, such as "en", keeps the client's country.
                if (!string.IsNullOrEmpty(IniFile.FunctionLang))
                {
                    if (IniFile.FunctionLang.Equals("PT"))
                        _ClientCountry = CountryCode.Portugal;
                    else if (IniFile.FunctionLang.Equals("EN"))
                        _ClientCountry = CountryCode.ReinoUnido;
                    else if (IniFile.FunctionLang.Equals("ES"))
                        _ClientCountry = CountryCode.Espanha;
                    else if (IniFile.FunctionLang.Equals("IT"))
                        _ClientCountry = CountryCode.ReinoUnido;
                    else if (IniFile.FunctionLang.Equals("RU"))
                        _ClientCountry = CountryCode.ReinoUnido;
                    else
                        _ClientCountry = ((CountryCode)SolroMex.ClientCountryCode);
                }

                // A null list leaves the result empty rather than throwing.
                if (GlobalVars.GlobalListFunctions != null)
                {
                    // Brazil, Portugal and every country not named here read Content; only the
                    // English and Spanish choices read the translated columns. For example, with
                    // the English choice an entry with Content "X" and ContentEN "Y" turns "X"
                    // into "Y".
                    if (_ClientCountry == CountryCode.Brasil)
                        _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.Content.Equals(functionName)).Content;
                    else if (_ClientCountry == CountryCode.Portugal)
                        _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.Content.Equals(functionName)).Content;
                    else if (_ClientCountry == CountryCode.ReinoUnido)
                        _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.Content.Equals(functionName)).ContentEN;
                    else if (_ClientCountry == CountryCode.Espanha)
                        _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.Content.Equals(functionName)).ContentES;
                    else
                        _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.Content.Equals(functionName)).Content;
                }

                // Empty only when the list is null; a matched entry may still have an empty or
                // null column value.
                return _FunctionTranslated;
            }
            catch (Exception)
            {
                // A loaded list means the failure was a missing match or a null member, so the
                // untranslated name is returned; with no list the answer is empty, matching the
                // try path.
                if (GlobalVars.GlobalListFunctions != null)
                    return functionName;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reverse lookup: given a name in the English, Spanish or Content column, returns that
        /// entry's Content. Columns are tried in that order, so a name that is the ContentEN of one
        /// entry and the Content of another resolves through the English entry. Unknown names come
        /// back unchanged. Comparisons are exact and case-sensitive.
        /// </summary>
        public static string PTFunction(string functionName)
        {
            string _FunctionTranslated = string.Empty;

            try
            {
                // Each column is scanned twice, once by Any and once by Find. A null list or an
                // entry with a null column throws, which the catch logs before returning the
                // input.
                if (GlobalVars.GlobalListFunctions.Any(l => l.ContentEN.Equals(functionName)))
                    _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.ContentEN.Equals(functionName)).Content;
                else if (GlobalVars.GlobalListFunctions.Any(l => l.ContentES.Equals(functionName)))
                    _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.ContentES.Equals(functionName)).Content;
                else if (GlobalVars.GlobalListFunctions.Any(l => l.Content.Equals(functionName)))
                    _FunctionTranslated = GlobalVars.GlobalListFunctions.Find(l => l.Content.Equals(functionName)).Content;
                else
                    _FunctionTranslated = functionName;

                // Example: with an entry whose ContentES is "Y" and Content is "X", an input of
                // "Y" returns "X".
                return _FunctionTranslated;
            }
            catch (Exception e)
            {
                // The error is logged here, whereas TranslateFunction swallows its errors
                // silently.
                Log.Write(e);

                // The caller still gets a usable name after a failure.
                return functionName;
            }
        }

        /// <summary>
        /// Maps an ini language code to a culture name for CultureInfo. Null or empty returns an
        /// empty string. EN and ES map to the neutral "en" and "es", while AO, MZ, PT and any
        /// unknown code such as "IT" all end at "pt-PT".
        /// </summary>
        public static string GetCultureInfoFormatString(string xdIniFileString)
        {
            if (string.IsNullOrEmpty(xdIniFileString))
                return string.Empty;

            // ToUpper lets "br" match "BR" and return "pt-BR"; it uses the current culture's
            // casing rules.
            switch ((xdIniFileString.ToUpper()))
            {
                case "EN":
                    return "en";
                case "BR":
                    return "pt-BR";
                case "ES":
                    return "es";
                case "RU":
                    return "ru-RU";
                case "FR":
                    return "fr-FR";
                case "AO":
                    // AO and MZ get the same culture as the default branch, not a culture of their
                    // own.
                    return "pt-PT";
                case "MZ":
                    return "pt-PT";
                default:
                    return "pt-PT";
            }
        }
    }
}
