/*
 * Builds the software identification block that every request carries. SoftwareInfoDetail fills a
 * fixed product id and version plus the validation number from AgtConstants. SoftwareInfo signs
 * that detail with RS256 through XDCrypt as soon as it is constructed, so changing the detail
 * afterwards leaves the stored signature describing the old values.
 */
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class SoftwareInfo
    {
        [JsonProperty("softwareInfoDetail")]
        public SoftwareInfoDetail SoftwareInfoDetail { get; set; }
        [JsonProperty("jwsSoftwareSignature")]
        public string JwsSoftwareSignature { get; set; }

        public SoftwareInfo()
        {
            this.SoftwareInfoDetail = new SoftwareInfoDetail();
            this.JwsSoftwareSignature = XDCrypt.GetInstance().SignWithRS256(this.SoftwareInfoDetail, "");
        }
    }

    public class SoftwareInfoDetail
    {
        [JsonProperty("productId")]
        public string ProductId { get; set; }
        [JsonProperty("productVersion")]
        public string ProductVersion { get; set; }
        [JsonProperty("softwareValidationNumber")]
        public string SoftwareValidationNumber { get; set; }

        public SoftwareInfoDetail()
        {
            this.ProductId = "Contoso Invoicing";
            this.ProductVersion = "2026";
            this.SoftwareValidationNumber = AgtConstants.FeAoCertificateNumber;
        }
    }
}
