using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// How this terminal reaches its CashArmour machine (address and the credentials of its service). Stored per terminal.
    /// </summary>
    public class CasharmourConfig : IConfig
    {
        public string IP { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 8080;

        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public int TerminalId { get; set; }

        public int KioskId { get; set; }

        public int UserId { get; set; }

        [JsonIgnore]
        public string Id => "CasharmourConfig";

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
            CasharmourConfig stored;
            try
            {
                stored = JsonConvert.DeserializeObject<CasharmourConfig>(objectString);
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
            TerminalId = stored.TerminalId;
            KioskId = stored.KioskId;
            UserId = stored.UserId;
            return true;
        }
    }
}
