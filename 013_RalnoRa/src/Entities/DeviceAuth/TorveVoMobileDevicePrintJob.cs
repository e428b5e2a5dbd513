using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.DeviceAuth
{
    /// <summary>
    /// The print settings of a mobile device's credential (smart connection): how each kind of
    /// document it asks for is printed, and the device the credential is paired with. Kept with
    /// the other settings (Config) under the credential id.
    /// </summary>
    public class TorveVoMobileDevicePrintJob : IConfig
    {
        public string CredentialId { get; set; }

        /// <summary>The paired device (DeviceAuthentication.DeviceId).</summary>
        public string DeviceId { get; set; }

        public Dictionary<PrintJobDocumentType, MobileDevicePrintJobConfiguration> PrintJobs { get; set; } = new Dictionary<PrintJobDocumentType, MobileDevicePrintJobConfiguration>();

        [JsonIgnore]
        public string Id => "TORVEVOMOBILEPRINTJOBS";

        [JsonIgnore]
        public string SecondaryId => CredentialId ?? string.Empty;

        public Dictionary<PrintJobDocumentType, MobileDevicePrintJobConfiguration> GetPrintJobs()
        {
            return PrintJobs;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                TorveVoMobileDevicePrintJob stored = JsonConvert.DeserializeObject<TorveVoMobileDevicePrintJob>(objectString);
                if (stored == null)
                    return false;
                DeviceId = stored.DeviceId;
                PrintJobs = stored.PrintJobs ?? new Dictionary<PrintJobDocumentType, MobileDevicePrintJobConfiguration>();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
