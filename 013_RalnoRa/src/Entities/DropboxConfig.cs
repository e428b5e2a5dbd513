using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The Dropbox link of the installation: the access token given when the user authorized it
    /// (empty while not linked).
    /// </summary>
    public class DropboxConfig : IConfig
    {
        public string Id => "DropboxConfig";

        public string SecondaryId { get; set; } = "";

        public string AccessToken { get; set; }

        public bool Deserialize(string objectString)
        {
            var config = JsonConvert.DeserializeObject<DropboxConfig>(objectString ?? "");
            if (config == null)
                return false;
            AccessToken = config.AccessToken;
            return true;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
