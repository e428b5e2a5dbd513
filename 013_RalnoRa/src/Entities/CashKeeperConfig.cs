using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// How this terminal reaches its CashKeeper machine (through the generic cash machine pipe). Stored per terminal.
    /// </summary>
    public class CashKeeperConfig : IConfig
    {
        public string IP { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 8000;

        [JsonIgnore]
        public string Id => "CashKeeperConfig";

        [JsonIgnore]
        public string SecondaryId => IniFile.Terminal.ToString();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrWhiteSpace(objectString))
                return false;
            CashKeeperConfig stored;
            try
            {
                stored = JsonConvert.DeserializeObject<CashKeeperConfig>(objectString);
            }
            catch (JsonException)
            {
                return false;
            }
            if (stored == null)
                return false;
            IP = stored.IP;
            Port = stored.Port;
            return true;
        }
    }
}
