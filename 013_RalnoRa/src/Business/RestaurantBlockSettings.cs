/*
 * Holds a restaurant block period as start and end times, stored as JSON under the config id
 * RestaurantBlockSettings.
 */
namespace RalnoRa.Business
{
    using Newtonsoft.Json;
    using System;
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using NLog;

    public class RestaurantBlockSettings : IConfig
    {
        public DateTime BlockStart { get; set; }
        public DateTime BlockEnd { get; set; }

        public string Id => "RestaurantBlockSettings";
        public string SecondaryId => string.Empty;

        public bool Deserialize(string objectString)
        {
            try
            {
                // Parses into a separate instance and copies both times only on success; any
                // exception, including a null result, returns false and leaves the current values
                // unchanged.
                var decoder = JsonConvert.DeserializeObject<RestaurantBlockSettings>(objectString);

                BlockStart = decoder.BlockStart;
                BlockEnd = decoder.BlockEnd;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public string Serialize()
        {
            return this.ToJson();
        }
    }
}
