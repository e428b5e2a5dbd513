using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public static partial class Function
    {
        /// <summary>The document type of that id (loaded list), or null.</summary>
        public static XConfigDocumentsTypesBE GetDocumentTypeById(int documentTypeId)
        {
            return GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == documentTypeId);
        }

        public static XConfigDocumentsTypesBE GetDocumentTypeByKeyId(string keyId)
        {
            return GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => string.Equals(x.KeyId, keyId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The short name (KeyId, e.g. "FS") of the document type of that id; empty when unknown.</summary>
        public static string GetDocumentTypeKeyIdById(int documentTypeId)
        {
            return GetDocumentTypeById(documentTypeId)?.KeyId ?? string.Empty;
        }

        /// <summary>The document series of that id (loaded list), or null.</summary>
        public static XConfigDocumentsSeriesBE GetDocumentSeriesById(int documentSeriesId)
        {
            return GlobalVars.GlobalListXConfigDocumentsSeries?.FirstOrDefault(x => x.Id == documentSeriesId);
        }

        /// <summary>The description of the payment type of that id, or null.</summary>
        public static string GetPaymentDescription(int paymentTypeId)
        {
            return GlobalVars.GlobalListPaymentType?.FirstOrDefault(x => x.Id == paymentTypeId)?.Description;
        }

        /// <summary>The description of the tax code of that id, or null.</summary>
        public static string GetTaxDescription(int taxId)
        {
            return GlobalVars.GlobalListTaxesCodes?.FirstOrDefault(x => x.Id == taxId)?.Description;
        }

        public static bool ValidateCPF(string cpf)
        {
            return FunctionValidation.ValidateCPF(cpf);
        }

        public static bool ValidateCNPJ(string cnpj)
        {
            return FunctionValidation.ValidateCNPJ(cnpj);
        }

        /// <summary>
        /// The receipt's customer for a CPF/CNPJ: the customer with that VAT number when there is one, otherwise the
        /// given customer with the number as its VAT. Returns whether a customer was found.
        /// </summary>
        public static bool ValidadeCustomerCPF(string cpfCnpj, ref Entity customer)
        {
            if (string.IsNullOrEmpty(cpfCnpj))
                return false;
            string digits = new string(cpfCnpj.Where(char.IsDigit).ToArray());
            Entity found = GlobalVars.GlobalListEntity?.FirstOrDefault(e => !string.IsNullOrEmpty(e.Vat) && new string(e.Vat.Where(char.IsDigit).ToArray()) == digits);
            if (found != null)
            {
                customer = found;
                return true;
            }
            if (customer == null)
                customer = new Entity();
            customer.Vat = cpfCnpj;
            return false;
        }

        /// <summary>The text without accents and special characters, cut to at most length characters.</summary>
        public static string RemoveSpecialAccentsAndLimitString(string text, int length)
        {
            string clear = (text ?? string.Empty).GetClearString(true);
            return clear.Length > length ? clear.Substring(0, length) : clear;
        }

        /// <summary>Whether the text holds a letter.</summary>
        public static bool ContainsLetter(string text)
        {
            return !string.IsNullOrEmpty(text) && text.Any(char.IsLetter);
        }

        /// <summary>
        /// Whether a list of numbers is well written: numbers and ranges ("7..10") separated by commas, e.g.
        /// "1,3,7..10". An empty list is well written (it allows everyone).
        /// </summary>
        public static bool ValidateBoardEmployeePatternString(string pattern)
        {
            return ParsePattern(pattern) != null;
        }

        /// <summary>Whether the number is in the list ("1,3,7..10"); an empty list allows every number.</summary>
        public static bool ValidateBoardEmployeePatternString(string pattern, int number)
        {
            if (string.IsNullOrWhiteSpace(pattern))
                return true;
            List<Tuple<int, int>> ranges = ParsePattern(pattern);
            return ranges != null && ranges.Any(r => number >= r.Item1 && number <= r.Item2);
        }

        private static List<Tuple<int, int>> ParsePattern(string pattern)
        {
            var ranges = new List<Tuple<int, int>>();
            if (string.IsNullOrWhiteSpace(pattern))
                return ranges;
            foreach (string part in pattern.Split(','))
            {
                string[] bounds = part.Trim().Split(new[] { ".." }, StringSplitOptions.None);
                if (bounds.Length > 2 || !int.TryParse(bounds[0].Trim(), out int first))
                    return null;
                int last = first;
                if (bounds.Length == 2 && !int.TryParse(bounds[1].Trim(), out last))
                    return null;
                ranges.Add(Tuple.Create(Math.Min(first, last), Math.Max(first, last)));
            }
            return ranges;
        }

        /// <summary>The zone the table number belongs to, or null.</summary>
        private static BoardZoneBE GetBoardZone(int tableId)
        {
            return GlobalVars.GlobalListBoardZone?.FirstOrDefault(z => z.InitialValue <= tableId && tableId <= z.FinalValue);
        }

        /// <summary>Whether this terminal may open the table: its zone's authorized terminals (all when none).</summary>
        public static bool ValidateZoneBoardTerminal(int tableId)
        {
            BoardZoneBE zone = GetBoardZone(tableId);
            return zone == null || ValidateBoardEmployeePatternString(zone.AuthorizedTerminals, IniFile.Terminal);
        }

        /// <summary>Whether the employee may open the table: its zone's authorized employees (all when none).</summary>
        public static bool ValidateZoneBoardEmployee(UserBE user, int tableId)
        {
            BoardZoneBE zone = GetBoardZone(tableId);
            return zone == null || user == null || ValidateBoardEmployeePatternString(zone.AuthorizedEmployees, user.Id);
        }

        /// <summary>The locked card of that number, or null when the card is not locked.</summary>
        public static LockedCardsBE VerifyCardIsLocked(string cardKeyId, DbUniversal context = null)
        {
            return new LockedCardsProvider(context ?? Db.CurrentDatabase).VerifyCardIsLocked(cardKeyId);
        }

        /// <summary>
        /// The card series of the table (its own series, else the one whose number range holds it), for its minimum
        /// consumption; the series is left as it was when there is none. Returns whether one was found.
        /// </summary>
        public static bool VerifyMinimumPrice(SaleZoneAreaObjectBE table, ref SeriesDiscountBE series)
        {
            SeriesDiscountBE found = TableManager.GetInstance().GetSeriesDiscountForTable(table);
            if (found == null)
                return false;
            series = found;
            return true;
        }

        public static bool VerifyMinimumPrice(int tableNumber, ref SeriesDiscountBE series)
        {
            SeriesDiscountBE found = TableManager.GetInstance().GetSeriesDiscountForTable(tableNumber);
            if (found == null)
                return false;
            series = found;
            return true;
        }

        /// <summary>The card series of the table, read from the tables in memory (no database), or null.</summary>
        public static SeriesDiscountBE GetSerieOfTableOffline(int tableNumber)
        {
            return TableManager.GetInstance().GetSeriesDiscountForTable(tableNumber);
        }

        /// <summary>Whether the table is charged service tax: the licence is Brazil's (GlobalVars.GlobalIsBrazil), the installation charges it and the table's is not cancelled or suspended.</summary>
        public static bool VerifyServiceTax(DbUniversal context, int tableNumber)
        {
            if (!GlobalVars.GlobalIsBrazil || GlobalVars.GlobalXConfigBE == null || !GlobalVars.GlobalXConfigBE.UsingServiceTax)
                return false;
            SaleZoneAreaObjectBE table = new SaleZoneAreaObjectProvider(context ?? Db.CurrentDatabase).Get(tableNumber);
            return table == null || (!table.ServiceTxCanceled && !table.ServiceTxSuspended);
        }

        /// <summary>
        /// The employee a new line's service tax goes to: the one the table's lines already credit (the table's
        /// waiter), else the employee adding the line.
        /// </summary>
        public static int GetServiceTaxUserId(List<DocumentBodyBE> tableLines, ItemBE item, int employeeId, DbUniversal context)
        {
            DocumentBodyBE credited = tableLines?.FirstOrDefault(line => line.ServiceTaxUserId > 0);
            return credited != null ? credited.ServiceTaxUserId : employeeId;
        }

        /// <summary>The amount in the currency in use for an amount at the rate it was recorded with.</summary>
        public static decimal GetActualConvertionValue(decimal value, decimal currencyRate)
        {
            decimal actualRate = GlobalVars.GlobalActualCurrency?.EuroConvertionRate ?? 1;
            if (currencyRate == 0 || actualRate == 0)
                return value;
            return value / currencyRate * actualRate;
        }

        /// <summary>The item's price as the item buttons show it: its first retail price.</summary>
        public static decimal GetCurrentPrice(ItemBE item)
        {
            return item?.RetailPrice1 ?? 0;
        }

        /// <summary>A SAT access key written in groups of four digits, as the receipts show it.</summary>
        public static string FormatSatAccessKey(string accessKey)
        {
            string digits = new string((accessKey ?? string.Empty).Where(char.IsDigit).ToArray());
            var groups = new List<string>();
            for (int i = 0; i < digits.Length; i += 4)
                groups.Add(digits.Substring(i, Math.Min(4, digits.Length - i)));
            return string.Join(" ", groups);
        }

        /// <summary>Sets the number and date formats of the current thread to those of the configured language.</summary>
        public static void LoadCultureFormat()
        {
            LanguageDescriptor language = LanguageSetup.CurrentPackage?.AvailableLanguages.FirstOrDefault(x => x.IniFileLanguageCode == IniFile.Lang);
            if (language == null || string.IsNullOrEmpty(language.CultureInfoName))
                return;
            try
            {
                CultureInfo culture = CultureInfo.GetCultureInfo(language.CultureInfoName);
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            catch (CultureNotFoundException ex)
            {
                Log.Write(ex);
            }
        }

        // The button editor's alignment combo (OptionButtonUI), in its order: each entry's phrase and the name of
        // the CustomButtonCC.Position it stands for (the stored alignment is that name).
        private static readonly Tuple<int, string>[] ButtonAlignments =
        {
            Tuple.Create(15074, "CenterRight"),
            Tuple.Create(15073, "CenterCenter"),
            Tuple.Create(15072, "CenterLeft"),
            Tuple.Create(15071, "TopRight"),
            Tuple.Create(15070, "TopCenter"),
            Tuple.Create(15069, "TopLeft"),
            Tuple.Create(15077, "BottomRight"),
            Tuple.Create(15076, "BottomCenter"),
            Tuple.Create(15075, "BottomLeft")
        };

        /// <summary>The combo entry of a button's stored alignment (a position's name); the centre when unknown.</summary>
        public static int GetButtonAlignValue(string align)
        {
            int index = Array.FindIndex(ButtonAlignments, x => x.Item2 == align);
            return index >= 0 ? index : 1;
        }

        /// <summary>The alignment to store (a position's name) for the combo's text.</summary>
        public static string GetButtonAlignText(string comboText)
        {
            Tuple<int, string> entry = ButtonAlignments.FirstOrDefault(x => Language.Translate(x.Item1) == comboText);
            return entry?.Item2 ?? "CenterCenter";
        }

        /// <summary>
        /// Whether a button's function parameter is usable: an empty parameter only when it is not
        /// mandatory; otherwise a whole number, or any text when text is allowed (the DIGIT keys take
        /// "DEL", "SPC", "ENT", ...). The callers convert the number with Convert.ToInt32 or as a
        /// percentage.
        /// </summary>
        public static bool ValidadeFunctionParameter(string parameter, bool mandatory, bool allowText)
        {
            if (string.IsNullOrWhiteSpace(parameter))
                return !mandatory;
            if (allowText)
                return true;
            return StringUtils.ContainsDigitsOnly(parameter.Trim())
                && int.TryParse(parameter.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out _);
        }

        private static DateTime _lastConfigurationStamp = DateTime.MinValue;

        /// <summary>
        /// Run by the main window's configuration timer: when the data sync has brought a configuration
        /// stamp newer than the last one seen (another terminal or the back office changed the
        /// configuration), the general and the terminal configuration are read again.
        /// </summary>
        public static bool VerifyConfigurationChanges()
        {
            DateTime newest = new RalnoRa.DataSync.Syncers.ConfigKeyStampSynchronizer().GetList()
                .Cast<ConfigKeyStamp>().Select(x => x.SyncStamp).DefaultIfEmpty(DateTime.MinValue).Max();
            if (newest <= _lastConfigurationStamp)
                return false;

            _lastConfigurationStamp = newest;

            GlobalVars.LoadXConfig();
            GlobalVars.LoadTerminalConfig();
            return true;
        }
    }
}
