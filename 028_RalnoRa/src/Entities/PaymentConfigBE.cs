/*
 * A config record that holds one flag, AccumulateValue, under the fixed Id PAYMENTCONFIG and an
 * empty SecondaryId, stored as JSON through Newtonsoft.Json.
 */
using System;
using RalnoRa.Utils;
using Newtonsoft.Json;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class PaymentConfigBE : IConfig
    {
        private bool _accumulateValue;

        public PaymentConfigBE()
        {
        }

        public PaymentConfigBE(bool accumulateValue)
        {
            AccumulateValue = accumulateValue;
        }

        #region IConfig Members
        public string Id
        {
            get { return "PAYMENTCONFIG"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }
        public bool AccumulateValue
        {
            get { return _accumulateValue; }
            set { _accumulateValue = value; }
        }

        public string Serialize()
        {
            // Writes the public properties as JSON, so the fixed Id and SecondaryId appear next to
            // AccumulateValue.
            return this != null ? JsonConvert.SerializeObject(this) : "";
        }

        /// <summary>
        /// Parses into a temporary object and copies only AccumulateValue into this one. Malformed
        /// JSON is caught and returns false; text that parses to null also returns false. In both
        /// cases the current value is kept.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            PaymentConfigBE paymentSettings;
            try
            {
                paymentSettings = JsonConvert.DeserializeObject<PaymentConfigBE>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (paymentSettings != null)
            {
                AccumulateValue = paymentSettings.AccumulateValue;
                return true;
            }
            return false;
        }
         #endregion
    }
}
