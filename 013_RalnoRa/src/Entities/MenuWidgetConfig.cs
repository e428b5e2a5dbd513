using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of the menu widget (its buttons are kept by MenuWidgetConfigViewModel) on a dashboard, stored per widget like WebPageWidgetConfig: who owns it.
    /// </summary>
    public class MenuWidgetConfig : IConfig, IConfigExtended
    {
        string IConfig.Id => "MenuWidgetConfig";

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
