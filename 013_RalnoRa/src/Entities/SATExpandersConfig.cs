using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Whether the service order screen's customer and equipment panels are open (a Config row,
    /// kept as the user leaves them).
    /// </summary>
    public class SATExpandersConfig : IConfig
    {
        public bool IsExpandedEntityInfo { get; set; } = true;

        public bool IsExpandedEquipmentInfo { get; set; } = true;

        [JsonIgnore]
        public string Id => "SATExpandersConfig";

        [JsonIgnore]
        public string SecondaryId => "";

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
