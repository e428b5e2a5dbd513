using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// How this terminal reaches its Cashmatic machine (address and the credentials of its service). Stored per terminal.
    /// </summary>
    public class CashmaticConfig : IConfig
    {
        public string IP { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 50301;

        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        [JsonIgnore]
        public string Id => "CashmaticConfig";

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
            CashmaticConfig stored;
            try
            {
                stored = JsonConvert.DeserializeObject<CashmaticConfig>(objectString);
            }
            catch (JsonException)
            {
                return false;
            }
            if (stored == null)
                return false;
            IP = stored.IP;
            Port = stored.Port;
            Username = stored.Username;
            Password = stored.Password;
            return true;
        }
    }
}
