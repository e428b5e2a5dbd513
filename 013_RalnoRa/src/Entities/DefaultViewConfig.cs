using Newtonsoft.Json;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The default layout of a list (its Id ends in "DefaultView"), kept in Config per user: the
    /// SecondaryId is the Id of the user who was signed in when it was made.
    /// </summary>
    public class DefaultViewConfig : IConfig
    {
        private string _id;
        private readonly string _secondaryId;

        public DefaultViewConfig()
        {
            _secondaryId = (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id : 0).ToString();
        }

        public DefaultViewConfig(string id) : this()
        {
            _id = id;
        }

        [JsonIgnore]
        public string Id
        {
            get { return _id; }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get { return _secondaryId; }
        }

        /// <summary>
        /// The layout, as the JSON of the list's view.
        /// </summary>
        public string ViewData { get; set; }

        public void SetId(string id)
        {
            _id = id;
        }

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
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
