/*
 * Checks customer entities in three separate ways, and none of the methods call each other. A
 * fiscal-data test returns a plain bool. VAT validation checks the VAT format against a country
 * code and asks the user to confirm an invalid VAT. It then looks the VAT up in
 * GlobalVars.GlobalListEntity to flag inactive or blocked customers. Credit-limit validation
 * reports the first inconsistent setting. The last two return a FunctionResponse that starts
 * successful and collects translated messages.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public static class EntityValidator
    {
        public static bool CustomerMeetsFullFiscalDataRequirements(Entity customer)
        {
            if (customer == null)
                return false;

            if (string.IsNullOrEmpty(customer.Vat))
                return false;

            // A customer carrying this fixed VAT value never qualifies, even when every other
            // field is filled.
            if (customer.Vat.Trim() == "999999990")
                return false;

            if (string.IsNullOrEmpty(customer.Name))
                return false;

            if (string.IsNullOrEmpty(customer.Address))
                return false;

            if (string.IsNullOrEmpty(customer.PostalCode))
                return false;

            if (string.IsNullOrEmpty(customer.City))
                return false;

            if (customer.Vat.Trim() != "999999990")
            {
                // Country must be a key of the ISO 3166-1 alpha-2 table, so a full country name
                // fails.
                if (string.IsNullOrEmpty(customer.Country) || !Localization.GetISO31661Alpha2().ContainsKey(customer.Country))
                {
                    return false;
                }
            }

            return true;
        }

        public static FunctionResponse ValidateCustomerFromVat(ref string vat)
        {
            FunctionResponse functionResponse = new FunctionResponse(true);

            #region ClientValidation

            if (!string.IsNullOrWhiteSpace(vat))
            {
                // The client's configured country is the default, overridden by a two-letter VAT
                // prefix, e.g. "XY123456" gives "XY".
                string countryCode = Localization.GetCountryCode(SolroMex.ClientCountryCode);

                Match isVat = Regex.Match(vat, @"^[a-zA-Z]{2}", RegexOptions.None, TimeSpan.FromMilliseconds(1000));
                if (isVat.Success)
                {
                    countryCode = isVat.Value;
                }

                if (!FunctionValidation.ValidateVat(vat, countryCode))
                {
                    // The question defaults to No, so dismissing it rejects the VAT.
                    MessageResult confirmationOfVatNumber = MessageDispatcher.Show(
                        Localization.Language.Translate(44453, Localization.Language.Translate(4262)),
                        Constant.ApplicationName,
                        MessageButton.YesNo,
                        MessageImage.Question,
                        MessageResult.No);

                    if (confirmationOfVatNumber == MessageResult.No)
                    {
                        functionResponse.Success = false;
                        return functionResponse;
                    }

                    // Accepting an invalid VAT clears it through the ref parameter, so the lookup
                    // below is skipped and the caller receives an empty VAT.
                    vat = string.Empty;
                }
            }

            if (!string.IsNullOrWhiteSpace(vat))
            {
                Entity entity = null;

                #region dont change this, var need for solve query is null problem
                // A ref parameter cannot be captured by a lambda, so the query uses this local
                // copy.
                var auxVat = vat;

                var result = GlobalVars.GlobalListEntity
                    .Where(c => c.Vat == auxVat)
                    .ToList();

                if (result != null)
                {
                    if (result.Count > 1)
                    {
                        // Duplicate matches are treated as unknown, so no inactive or blocked
                        // errors are raised for them.
                        entity = null;
                    }
                    else if (result.Count == 1)
                    {
                        entity = result[0];
                    }
                }
                #endregion

                if (entity != null)
                {
                    // Both checks run independently, so an inactive customer that is also blocked
                    // gets two messages.
                    if (entity.Inactive)
                    {
                        functionResponse.AppendError(Localization.Language.Translate(20524));
                    }
                    if (entity.ForbiddenDocuments)
                    {
                        functionResponse.AppendError(Localization.Language.Translate(14019));
                    }
                }
            }
            #endregion

            return functionResponse;
        }

        public static FunctionResponse ValidateCreditLimitOptions(Entity entity)
        {
            FunctionResponse functionResponse = new FunctionResponse(true)
            {
                CanShowErrorMessage = true
            };

            // These translated labels fill the placeholders of the error texts below.
            string alertPlaceholder = Localization.Language.Translate(36734);
            string amountPlaceholder = Localization.Language.Translate(36735);
            string daysPlaceholder = Localization.Language.Translate(36736);

            string errorMessage = null;

            // Only the first matching rule sets the message; negatives are checked before zeros,
            // so AlertCredit -1 with LimitCredit 0 reports only the alert. A null entity yields no
            // error.
            if (entity == null)
                errorMessage = null;
            else if (entity.AlertCredit < 0)
                errorMessage = Localization.Language.Translate(46782, alertPlaceholder);
            else if (entity.LimitCredit < 0)
                errorMessage = Localization.Language.Translate(46782, amountPlaceholder);
            else if (entity.LimitDays < 0)
                errorMessage = Localization.Language.Translate(46782, daysPlaceholder);

            else if (entity.LimitCreditType == CreditLimitTypes.Amount && entity.LimitCredit == 0)
                errorMessage = Localization.Language.Translate(46783, amountPlaceholder);
            else if (entity.LimitCreditType == CreditLimitTypes.DueDays && entity.LimitDays == 0)
                errorMessage = Localization.Language.Translate(46783, daysPlaceholder);
            else if ((entity.LimitCreditType == CreditLimitTypes.AmountAndDueDays || entity.LimitCreditType == CreditLimitTypes.AmountOrDueDays)
                     && (entity.LimitCredit == 0 || entity.LimitDays == 0))
                errorMessage = Localization.Language.Translate(46784,
                    amountPlaceholder + " " + Localization.Language.Translate(37715).ToLower() + " " + daysPlaceholder);

            // With or without an error the same response object is returned; only the appended
            // message differs.
            if (errorMessage != null)
            {
                functionResponse.AppendError(errorMessage);
                return functionResponse;
            }
            return functionResponse;
        }
    }
}
