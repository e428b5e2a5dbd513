using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of a dashboard web-page widget (stored per widget through IConfig, like ChartWidgetConfig): who
    /// owns it and the address the widget shows.
    /// </summary>
    public class WebPageWidgetConfig : IConfig, IConfigExtended
    {
        string IConfig.Id => "WebPageWidgetConfig";

        public string SecondaryId => Id.ToString();

        public Guid Id { get; set; } = Guid.Empty;

        public PermissionTypes PermissionType { get; set; }

        public int UserId { get; set; }

        public string Description { get; set; }

        public string URL { get; set; } = string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                var stored = JsonConvert.DeserializeObject<WebPageWidgetConfig>(objectString);
                if (stored == null)
                    return false;
                Id = stored.Id;
                UserId = stored.UserId;
                PermissionType = stored.PermissionType;
                Description = stored.Description;
                URL = stored.URL;
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
