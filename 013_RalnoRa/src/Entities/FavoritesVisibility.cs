using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Whether the favourite items show as a group of their own on the item navigation (Famix) and on
    /// the delivery screen. Stored as JSON under Id "FavoritesVisibility", one shared entry.
    /// </summary>
    public class FavoritesVisibility : IConfig
    {
        public string Id => "FavoritesVisibility";

        public string SecondaryId => String.Empty;

        public bool FamixVisibility { get; set; } = true;

        public bool DeliveryVisibility { get; set; } = true;

        public bool Deserialize(string objectString)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<FavoritesVisibility>(objectString);
                if (obj == null)
                    return false;
                FamixVisibility = obj.FamixVisibility;
                DeliveryVisibility = obj.DeliveryVisibility;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
