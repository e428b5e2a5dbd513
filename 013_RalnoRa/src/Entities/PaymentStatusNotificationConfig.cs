using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The settings of the notices sent about a payment's status (the bank receipts screen keeps
    /// them through ConfigProvider), edited by PaymentStatusNotificationConfigView with the e-mail
    /// and SMS layouts it offers. One setting for the installation.
    /// </summary>
    public class PaymentStatusNotificationConfig : IConfig
    {
        public string Id => "PaymentStatusNotificationConfig";

        public string SecondaryId => string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>False for text that is no such setting.</summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                return JsonConvert.DeserializeObject<PaymentStatusNotificationConfig>(objectString) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
