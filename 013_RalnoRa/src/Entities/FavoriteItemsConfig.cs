using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The items marked as favourite (their KeyIds), shown in their own group at the head of the
    /// item groups. Stored as JSON in Config under "FavoriteItems".
    /// </summary>
    public class FavoriteItemsConfig : IConfig
    {
        public List<string> FavoriteItemList { get; set; } = new List<string>();

        public string Id { get { return "FavoriteItems"; } }

        public string SecondaryId { get { return ""; } }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                FavoriteItemList = new List<string>();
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
