using System.Globalization;
using System.Text;
using RalnoRa.Entities.Brazil.Pix;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.Pix
{
    /// <summary>
    /// Builds the "copia e cola" text of a Pix QR code (BR Code, EMV merchant-presented layout) for
    /// the receiver of the given configuration.
    /// </summary>
    public class PixQRCodeGenerator
    {
        private const string PixGui = "br.gov.bcb.pix";
        private const string MerchantCategoryCode = "0000";
        private const string CurrencyReal = "986";
        private const string CountryBrazil = "BR";
        /// <summary>
        /// Reference label of a dynamic code: the charge is found through its location.
        /// </summary>
        private const string DynamicReferenceLabel = "***";

        private readonly PixConfig _config;

        public PixQRCodeGenerator(PixConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// The dynamic code of a created charge: it points at the charge's location (written without
        /// scheme) and carries the amount; the CRC16 closes it.
        /// </summary>
        public string GenerateDynamicQRCodeString(PixTransactionBE transaction)
        {
            var merchantAccount = new StringBuilder()
                .AppendFormatTlv(PayloadEspec.MerchantAccountInformationGuiId, PixGui)
                .AppendFormatTlv(PayloadEspec.MerchantAccountInformationUrlId, StripScheme(transaction.Location), 77);

            var additionalData = new StringBuilder()
                .AppendFormatTlv(PayloadEspec.AdditionalFieldTemplateReferenceLabelId, DynamicReferenceLabel);

            var payload = new StringBuilder()
                .AppendFormatTlv(PayloadEspec.FormatIndicatorId, PayloadEspec.EmvQRCpsVersion)
                .AppendFormatTlv(PayloadEspec.PointOfInitiationMethodId, ((int)PayloadEspec.PointOfInitiationMethod.Dynamic).ToString())
                .AppendFormatTlv(PayloadEspec.MerchantAccountInformationId, merchantAccount.ToString())
                .AppendFormatTlv(PayloadEspec.MerchantCategoryCodeId, MerchantCategoryCode)
                .AppendFormatTlv(PayloadEspec.TransactionCurrencyId, CurrencyReal)
                .AppendFormatTlv(PayloadEspec.TransactionAmountId, transaction.Amount > 0 ? transaction.Amount.ToString("0.00", CultureInfo.InvariantCulture) : null)
                .AppendFormatTlv(PayloadEspec.CountryCodeId, CountryBrazil)
                .AppendFormatTlv(PayloadEspec.MerchantNameId, PlainText(_config.MerchantName), 25)
                .AppendFormatTlv(PayloadEspec.MerchantCityId, PlainText(GetMerchantCity()), 15)
                .AppendFormatTlv(PayloadEspec.AdditionalFieldTemplateId, additionalData.ToString());

            payload.Append(PayloadEspec.CRC16Id).Append("04");
            payload.Append(Crc16(payload.ToString()).ToString("X4"));
            return payload.ToString();
        }

        private string GetMerchantCity()
        {
            if (!string.IsNullOrWhiteSpace(_config.MerchantCity))
                return _config.MerchantCity;
            return GlobalVars.GlobalBrazilFiscalConfig?.XMun;
        }

        private static string StripScheme(string location)
        {
            if (string.IsNullOrEmpty(location))
                return location;
            int scheme = location.IndexOf("://");
            return scheme >= 0 ? location.Substring(scheme + 3) : location;
        }

        /// <summary>
        /// Names in the code go without accents (the layout allows plain ASCII only).
        /// </summary>
        private static string PlainText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return text;
            var decomposed = text.Trim().Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();
            foreach (char c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && c < 128)
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE (polynomial 0x1021, start 0xFFFF) of the payload's ASCII bytes.
        /// </summary>
        private static ushort Crc16(string payload)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in Encoding.ASCII.GetBytes(payload))
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
