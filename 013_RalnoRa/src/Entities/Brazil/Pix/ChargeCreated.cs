using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// A charge as the bank answers it once created: the request fields plus its transaction id
    /// (txid), revision, payload location and status.
    /// </summary>
    public class ChargeCreated : Charge
    {
        public string Txid { get; set; }

        public int Revisao { get; set; }

        /// <summary>
        /// Address of the charge's payload (without scheme), written into the dynamic QR code.
        /// </summary>
        public string Location { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ChargeStatus Status { get; set; }
    }
}
