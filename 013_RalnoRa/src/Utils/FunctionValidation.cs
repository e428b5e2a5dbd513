using System;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Checks that functions and documents rest on: the licence state a function needs, tax
    /// numbers (Portuguese NIF, Brazilian CNPJ and CPF), the customer data an invoice needs, and
    /// the text form of load and unload places ("detail;city;postal code;country", as the SAF-T
    /// export reads it).
    /// </summary>
    public static class FunctionValidation
    {
        /// <summary>The licence includes the waiters' handhelds (the orders mobile server module).</summary>
        public static bool CanUseXDOrdersModule()
        {
            return SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.OrdersMobileServer);
        }

        /// <summary>The client countries by the calling code that SolroMex.ClientCountryCode holds.</summary>
        public enum CountryCodes
        {
            Brazil = 55,
            Angola = 244,
            Portugal = 351
        }

        /// <summary>
        /// A function under active protection runs only with a valid licence whose protection has
        /// not expired.
        /// </summary>
        public static bool ValidateFunctionActiveProtection()
        {
            return SolroMex.ValidLicense && !SolroMex.IsActiveProtectionExpired;
        }

        /// <summary>
        /// Options that demo licences do not get.
        /// </summary>
        public static bool LicenseCanUseOption()
        {
            return SolroMex.ValidLicense && !SolroMex.IsDemo;
        }

        /// <summary>
        /// True when the nature (InvoiceType) is that of a sales document type other than a shipment
        /// (a document the POS may close a sale with).
        /// </summary>
        public static bool IsSaleDocument(string invoiceType)
        {
            return GlobalVars.GlobalListXConfigDocumentsTypes?.Any(t => t.InvoiceType == invoiceType
                && t.DocumentType == (int)EDocumentType.Sales && !t.IsShipmentDocument()) ?? false;
        }

        /// <summary>
        /// Portuguese NIF: nine digits, a valid first digit (1, 2, 3, 5, 6, 8, 9) and the mod-11
        /// check digit.
        /// </summary>
        public static bool ValidateNIF(string nif)
        {
            string digits = (nif ?? string.Empty).Trim();
            if (digits.StartsWith("PT", StringComparison.OrdinalIgnoreCase)) digits = digits.Substring(2);
            if (digits.Length != 9 || !digits.All(char.IsDigit) || "1235689".IndexOf(digits[0]) < 0) return false;
            int sum = 0;
            for (int i = 0; i < 8; i++) sum += (digits[i] - '0') * (9 - i);
            int check = 11 - sum % 11;
            if (check >= 10) check = 0;
            return check == digits[8] - '0';
        }

        public static bool ValidateCNPJ(string cnpj)
        {
            string digits = StringUtils.GetDigits(cnpj);
            if (digits.Length != 14 || digits.Distinct().Count() == 1) return false;
            int[] first = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] second = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            return CheckDigit(digits, first) == digits[12] - '0' && CheckDigit(digits, second) == digits[13] - '0';
        }

        public static bool ValidateCPF(string cpf)
        {
            string digits = StringUtils.GetDigits(cpf);
            if (digits.Length != 11 || digits.Distinct().Count() == 1) return false;
            int[] first = { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] second = { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            return CheckDigit(digits, first) == digits[9] - '0' && CheckDigit(digits, second) == digits[10] - '0';
        }

        /// <summary>
        /// A Brazilian identity card number (RG) with the check of São Paulo's: eight digits and a
        /// check digit, or X (weights 2 to 9 over the digits; 11 minus the remainder of 11, where
        /// 10 is X and 11 is 0). Dots, dashes and blanks are ignored. Numbers of states without
        /// this check fail here.
        /// </summary>
        public static bool ValidateRG(string rg)
        {
            string text = new string((rg ?? string.Empty).Where(c => char.IsLetterOrDigit(c)).ToArray()).ToUpperInvariant();
            if (text.Length != 9 || !text.Take(8).All(char.IsDigit) || !(char.IsDigit(text[8]) || text[8] == 'X'))
                return false;
            int sum = 0;
            for (int i = 0; i < 8; i++)
                sum += (text[i] - '0') * (i + 2);
            int check = 11 - sum % 11;
            char expected = check == 10 ? 'X' : check == 11 ? '0' : (char)('0' + check);
            return text[8] == expected;
        }

        private static int CheckDigit(string digits, int[] weights)
        {
            int sum = 0;
            for (int i = 0; i < weights.Length; i++) sum += (digits[i] - '0') * weights[i];
            int rest = sum % 11;
            return rest < 2 ? 0 : 11 - rest;
        }

        /// <summary>
        /// The tax number's check for its country (ISO code, e.g. "PT", "BR"); a number of another
        /// country only needs to hold a digit.
        /// </summary>
        public static bool ValidateVat(string vat, string countryCode)
        {
            if (string.IsNullOrWhiteSpace(vat)) return false;
            switch ((countryCode ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "PT":
                    return ValidateNIF(vat);
                case "BR":
                    return ValidateCNPJ(vat) || ValidateCPF(vat);
                default:
                    return vat.Any(char.IsDigit);
            }
        }

        /// <summary>
        /// An invoice above the full-information limit needs an identified customer: a name, a tax
        /// number other than the final consumer's (999999990) and an address with a postal code.
        /// </summary>
        public static bool ValidateFTCustomer(Entity customer, Address address)
        {
            if (customer == null || string.IsNullOrWhiteSpace(customer.Name)) return false;
            if (string.IsNullOrWhiteSpace(customer.Vat) || customer.Vat.Trim() == "999999990") return false;
            string line = address != null && !string.IsNullOrWhiteSpace(address.Line1) ? address.Line1 : customer.Address;
            string postalCode = address != null && !string.IsNullOrWhiteSpace(address.PostalCode) ? address.PostalCode : customer.PostalCode;
            return !string.IsNullOrWhiteSpace(line) && !string.IsNullOrWhiteSpace(postalCode);
        }

        /// <summary>
        /// The company data printed on documents must be filled in and, when the licence names the
        /// company's tax number, show it.
        /// </summary>
        public static bool ValidateBusinessDataGlobal(string businessData)
        {
            if (string.IsNullOrWhiteSpace(businessData)) return false;
            string vat = StringUtils.GetDigits(SolroMex.ClientVat);
            return vat.Length == 0 || StringUtils.GetDigits(businessData).Contains(vat);
        }

        /// <summary>
        /// "detail;city;postal code;country", with any ';' inside a field made ','.
        /// </summary>
        public static string SetAddress(Address address)
        {
            if (address == null) return string.Empty;
            return string.Join(";", new[] { address.Line1, address.City, address.PostalCode, address.Country }.Select(x => (x ?? string.Empty).Replace(";", ",").Trim()));
        }

        /// <summary>
        /// The place written by SetAddress; a text in another form becomes the first address line.
        /// </summary>
        public static Address GetAddress(string description)
        {
            if (string.IsNullOrWhiteSpace(description)) return null;
            string[] parts = description.Split(';');
            Address address = new Address();
            if (parts.Length >= 4)
            {
                address.Line1 = parts[0];
                address.City = parts[1];
                address.PostalCode = parts[2];
                address.Country = parts[3];
            }
            else
            {
                address.Line1 = description;
            }
            return address;
        }
    }
}
