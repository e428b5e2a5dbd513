using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Identification of the terminal at the Auttar CTF card server (company, shop, point of sale)
    /// and the server's address. Stored as JSON in Config under "AuttarConfig".
    /// </summary>
    public class AuttarConfig : IConfig
    {
        public string Company { get; set; } = string.Empty;
        public string Shop { get; set; } = string.Empty;
        public string POS { get; set; } = string.Empty;
        public string IP { get; set; } = string.Empty;
        public string Port { get; set; } = string.Empty;

        public string Id { get { return "AuttarConfig"; } }

        public string SecondaryId { get { return ""; } }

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
