using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Where this terminal reaches the shared Cashlogy server (several terminals, one machine), and whether the machine may start from the back office. Stored per terminal.
    /// </summary>
    public class CashlogyMultiTerminalConfig : IConfig
    {
        public string IP { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 8092;

        public bool ActivateCashlogyOnBackOffice { get; set; }

        [JsonIgnore]
        public string Id => "CashlogyMultiTerminalConfig";

        [JsonIgnore]
        public string SecondaryId => IniFile.Terminal.ToString();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>The settings as JSON (what the server is sent).</summary>
        public string ToJson()
        {
            return Serialize();
        }

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrWhiteSpace(objectString))
                return false;
            CashlogyMultiTerminalConfig stored;
            try
            {
                stored = JsonConvert.DeserializeObject<CashlogyMultiTerminalConfig>(objectString);
            }
            catch (JsonException)
            {
                return false;
            }
            if (stored == null)
                return false;
            IP = stored.IP;
            Port = stored.Port;
            ActivateCashlogyOnBackOffice = stored.ActivateCashlogyOnBackOffice;
            return true;
        }
    }
}
