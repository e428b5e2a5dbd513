using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>Which cash machine driver a terminal uses (by driver class name), stored per terminal through IConfig.</summary>
    public class CashMachineConfig : IConfig
    {
        public string SelectedDriver { get; set; } = string.Empty;

        /// <summary>The terminal the choice belongs to; by default this one.</summary>
        [JsonIgnore]
        public int Terminal { get; set; } = IniFile.Terminal;

        [JsonIgnore]
        public string Id => "CashMachineConfig";

        [JsonIgnore]
        public string SecondaryId => Terminal.ToString();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrWhiteSpace(objectString))
                return false;
            try
            {
                var stored = JsonConvert.DeserializeObject<CashMachineConfig>(objectString);
                if (stored == null)
                    return false;
                SelectedDriver = stored.SelectedDriver ?? string.Empty;
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
