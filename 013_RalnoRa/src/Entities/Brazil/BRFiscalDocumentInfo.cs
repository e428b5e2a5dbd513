/*
 * Holds the shared identity and status of a Brazilian fiscal document and turns its access key
 * into the spaced form shown to users.
 */
using RalnoRa.Utils;
using System.Linq;

namespace RalnoRa.Entities.Brazil
{
    public abstract class BRFiscalDocumentInfo
    {
        private string _accessKey;

        public string DocumentGuid { get; set; }
        public BRDocumentType DocumentType { get; set; }
        public string AccessKey
        {
            get => _accessKey;
            // Removes "CFe" and "NFe" wherever they occur, so a key given with either marker is
            // stored without it.
            set => _accessKey = value.Replace("CFe", "").Replace("NFe", "");
        }
        public int Number { get; set; }
        public BRFiscalDocumentStatus Status { get; set; }
        /// <summary>
        /// True for either contingency status, whether or not the document is still pending
        /// transmission.
        /// </summary>
        public bool IssuedInContingency => Status is BRFiscalDocumentStatus.ProcessedInContingency or BRFiscalDocumentStatus.ProcessedInContingencyPendingTransmission;
        public string QRCodeFileName { get; set; }

        public string GetFormattedAccessKey() => FormatAccessKey(AccessKey);

        public static string FormatAccessKey(string accessKey)
        {
            accessKey = StringUtils.GetDigitsFromString(accessKey);
            // Only the digits are kept, then grouped in fours and joined with spaces: "12345678"
            // becomes "1234 5678".
            return string.Join(" ", Enumerable.Range(0, accessKey.Length / 4).Select(i => accessKey.Substring(i * 4, System.Math.Min(4, accessKey.Length - i * 4))));
        }
    }
}
