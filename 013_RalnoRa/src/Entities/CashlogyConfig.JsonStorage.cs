using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Stored per terminal, as JSON.
    /// </summary>
    public partial class CashlogyConfig : IConfig
    {
        [JsonIgnore]
        public virtual string Id => "CashlogyConfig";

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
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
