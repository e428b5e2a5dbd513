/*
 * Stores two cost-distribution preferences as a config entry under the fixed Id
 * "DistributeCostsSettings". Serialize writes the object with Newtonsoft.Json. Deserialize parses
 * a string and copies both values onto the current instance.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class DistributeCostsSettings : IConfig
    {
        public int DistributeCostsOption { get; set; }
        public bool UpdateItemPrice { get; set; }
        public string Id => "DistributeCostsSettings";
        public string SecondaryId => "";

        /// <summary>
        /// Returns false for malformed JSON or a null result, leaving the current values unchanged;
        /// true means both properties were overwritten.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            DistributeCostsSettings ds;
            try
            {
                ds = JsonConvert.DeserializeObject<DistributeCostsSettings>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (ds != null)
            {
                DistributeCostsOption = ds.DistributeCostsOption;
                UpdateItemPrice = ds.UpdateItemPrice;
                return true;
            }

            return false;
        }

        public string Serialize()
        {
            return this != null ? JsonConvert.SerializeObject(this) : "";
        }
    }
}
