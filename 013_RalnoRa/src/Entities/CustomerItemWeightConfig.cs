using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What the customer's weighing screen of a terminal shows (XRest CustomerItemWeightUI): its
    /// waiting message, the message's font and colours (red, green, blue, 0 to 65535). One
    /// configuration record a terminal (Id "CustomerItemWeightConfig", the terminal as the
    /// secondary id).
    /// </summary>
    public class CustomerItemWeightConfig : IConfig
    {
        public int Terminal { get; set; }

        public string WaitMessage { get; set; } = string.Empty;

        public string FontDefinition { get; set; } = "Sans Bold 24";

        public ushort[] MessageForegroundColor { get; set; }

        public ushort[] MessageBackgroundColor { get; set; }

        [JsonIgnore]
        public string Id => "CustomerItemWeightConfig";

        [JsonIgnore]
        public string SecondaryId => Terminal.ToString();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                if (string.IsNullOrEmpty(objectString))
                    return false;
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
