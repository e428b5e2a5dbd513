/*
 * Field ids of a Pix QR payload in the EMV merchant-presented format, where each field is its
 * two-digit id, a two-digit length, then the value. Ids 00 to 02 and 25 under
 * MerchantAccountInformation (26), and 05 under AdditionalFieldTemplate (62), are nested inside
 * those templates. Their numbers repeat top-level ids without clashing.
 */
namespace RalnoRa.Business.Brazil.Pix
{
    public static class PayloadEspec
    {
        public const string FormatIndicatorId = "00";
        public const string PointOfInitiationMethodId = "01";
        public const string MerchantAccountInformationId = "26";
        public const string MerchantAccountInformationGuiId = "00";
        public const string MerchantAccountInformationKeyId = "01";
        public const string MerchantAccountInformationDescriptionId = "02";
        public const string MerchantAccountInformationUrlId = "25";
        public const string MerchantCategoryCodeId = "52";
        public const string TransactionCurrencyId = "53";
        public const string TransactionAmountId = "54";
        public const string CountryCodeId = "58";
        public const string MerchantNameId = "59";
        public const string MerchantCityId = "60";
        public const string AdditionalFieldTemplateId = "62";
        public const string AdditionalFieldTemplateReferenceLabelId = "05";
        public const string CRC16Id = "63";
        /// <summary>
        /// Unlike the constants above, this is a field value, not an id: the content of the format
        /// indicator field (00).
        /// </summary>
        public const string EmvQRCpsVersion = "01";

        public enum PointOfInitiationMethod
        {
            Static = 11,
            Dynamic = 12
        }
    }
}
