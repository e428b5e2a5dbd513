using Newtonsoft.Json;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The view a list opens with (its Id ends in "InitialView"), kept in Config per user: the
    /// SecondaryId is the Id of the user who was signed in when it was chosen, and the data is the
    /// view's Id as a JSON string.
    /// </summary>
    public class InitialViewConfig : IConfig
    {
        private string _id;
        private readonly string _secondaryId;

        public InitialViewConfig()
        {
            _secondaryId = (SystemSettings.CurrentUser != null ? SystemSettings.CurrentUser.Id : 0).ToString();
        }

        public InitialViewConfig(string id) : this()
        {
            _id = id;
        }

        public string Id
        {
            get { return _id; }
        }

        public string SecondaryId
        {
            get { return _secondaryId; }
        }

        public string InitialViewId { get; set; }

        public void SetId(string id)
        {
            _id = id;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(InitialViewId);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                InitialViewId = JsonConvert.DeserializeObject<string>(objectString);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
