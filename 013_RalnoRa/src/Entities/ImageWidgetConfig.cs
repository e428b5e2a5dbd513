using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of an image widget (the picture itself is kept by its ImageView under Id) on a dashboard, stored per widget like WebPageWidgetConfig: who owns it.
    /// </summary>
    public class ImageWidgetConfig : IConfig, IConfigExtended
    {
        string IConfig.Id => "ImageWidgetConfig";

        public string SecondaryId => Id.ToString();

        public Guid Id { get; set; } = Guid.Empty;

        public PermissionTypes PermissionType { get; set; }

        public int UserId { get; set; }

        public string Description { get; set; }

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
