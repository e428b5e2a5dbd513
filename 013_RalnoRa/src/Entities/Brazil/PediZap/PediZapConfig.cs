using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// PediZap link settings of a terminal: the shop's address (protocol and domain) and authorization, payment matches, price line, alerts and acceptance.
    /// </summary>
    public class PediZapConfig : IConfig
    {
        public string Id => "PediZapConfig";

        [JsonIgnore]
        public string SecondaryId { get; set; } = IniFile.Terminal.ToString();

        public bool Active { get; set; }
        public string Protocol { get; set; } = "https";
        public string Domain { get; set; }
        public string Authorization { get; set; }
        public int PriceLine { get; set; } = 1;
        public List<PediZapPaymentMatch> PaymentsMatch { get; set; } = new List<PediZapPaymentMatch>();
        public bool BeepOnNewOrder { get; set; }
        public bool AutoAccept { get; set; }
        public bool PrintScontaInAutoAccept { get; set; }
        public bool RequireConfirmationForQrCodeOrders { get; set; }
        public MediaProcessInfo CustomSoundInfo { get; set; }

        /// <summary>
        /// Base address of the shop's API, from Protocol and Domain.
        /// </summary>
        [JsonIgnore]
        public string Url => string.IsNullOrWhiteSpace(Domain) ? null : $"{Protocol}://{Domain}";

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                if (PaymentsMatch == null)
                {
                    PaymentsMatch = new List<PediZapPaymentMatch>();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
