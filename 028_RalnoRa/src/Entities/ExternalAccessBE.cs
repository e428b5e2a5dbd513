using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The access that outside services (smart connections) are given to this store's database:
    /// the licence and user it is known by, and the database server to reach. Kept in Config.
    /// </summary>
    public class ExternalAccessBE : IConfig
    {
        public string Lic { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string DB { get; set; }
        public string UserServer { get; set; }
        public string PassServer { get; set; }

        [JsonIgnore]
        public string Id => "EXTERNALACCESS";

        [JsonIgnore]
        public string SecondaryId => string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrEmpty(objectString))
                return false;
            JsonConvert.PopulateObject(objectString, this);
            return true;
        }
    }
}
