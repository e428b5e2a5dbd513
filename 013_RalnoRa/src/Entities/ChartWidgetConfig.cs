using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of a dashboard chart widget (stored per widget through IConfig): who owns it, how
    /// often it refreshes, the chart kind and palette, and whether legend and values show.
    /// </summary>
    public class ChartWidgetConfig : IConfig, IConfigExtended
    {
        string IConfig.Id => "ChartWidgetConfig";

        public string SecondaryId => Id.ToString();

        public Guid Id { get; set; } = Guid.Empty;

        public PermissionTypes PermissionType { get; set; }

        public int UserId { get; set; }

        /// <summary>Refresh interval in milliseconds.</summary>
        public int RefreshRate { get; set; }

        public int RefreshDivider { get; set; } = 60;

        public bool ShowLegend { get; set; }

        public bool ShowValues { get; set; } = true;

        public int ChartPalette { get; set; }

        /// <summary>Which chart (the widget type number).</summary>
        public int ChartType { get; set; }

        public string Description { get; set; }

        public string DynamicChartDataGuid { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                var stored = JsonConvert.DeserializeObject<ChartWidgetConfig>(objectString);
                if (stored == null)
                    return false;
                Id = stored.Id;
                UserId = stored.UserId;
                PermissionType = stored.PermissionType;
                RefreshRate = stored.RefreshRate;
                RefreshDivider = stored.RefreshDivider;
                ShowLegend = stored.ShowLegend;
                ShowValues = stored.ShowValues;
                ChartPalette = stored.ChartPalette;
                ChartType = stored.ChartType;
                Description = stored.Description;
                DynamicChartDataGuid = stored.DynamicChartDataGuid;
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
