using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>A dashboard on screen: its widgets, its charts' palette and its picture in the dashboards' list.</summary>
    public class Dashboard
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public int ChartPalette { get; set; }

        public object Thumbnail { get; set; }

        public ObservableCollection<IWidget> Widgets { get; set; } = new ObservableCollection<IWidget>();

        /// <summary>What a dashboard layout prints: the reports its widgets show.</summary>
        public DashboardData GenerateDashboardData()
        {
            return new DashboardData
            {
                Name = Name,
                ReportWidgets = Widgets.Select(w => (w.Content as IView)?.ViewModel?.BaseModel as ReportBase).Where(r => r != null).ToList()
            };
        }
    }

    /// <summary>The widgets of a stored dashboard: for each widget's id, its factory's key (WidgetService) and its configuration; and the panels' layout.</summary>
    public class DynamicDashboardConfig
    {
        public string LayoutSettings { get; set; }

        public Dictionary<Guid, Tuple<string, IConfigExtended>> Configs { get; set; } = new Dictionary<Guid, Tuple<string, IConfigExtended>>();
    }

    /// <summary>Reads and writes a DynamicDashboardConfig, each widget's configuration with its own type.</summary>
    public class DynamicDashboardConfigsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DynamicDashboardConfig);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var config = (DynamicDashboardConfig)value;
            new JObject
            {
                ["LayoutSettings"] = config.LayoutSettings,
                ["Configs"] = new JArray(config.Configs.Select(c => new JObject
                {
                    ["Id"] = c.Key,
                    ["Service"] = c.Value.Item1,
                    ["Type"] = c.Value.Item2?.GetType().AssemblyQualifiedName,
                    ["Config"] = c.Value.Item2 == null ? null : JToken.FromObject(c.Value.Item2)
                }))
            }.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject stored = JObject.Load(reader);
            var result = new DynamicDashboardConfig { LayoutSettings = (string)stored["LayoutSettings"] };
            foreach (JObject item in stored["Configs"] ?? new JArray())
            {
                Type type = item["Type"]?.Type == JTokenType.String ? Type.GetType((string)item["Type"]) : null;
                var config = type == null ? null : (IConfigExtended)item["Config"].ToObject(type);
                result.Configs[(Guid)item["Id"]] = Tuple.Create((string)item["Service"], config);
            }
            return result;
        }
    }

    /// <summary>A dashboard as it is stored (table dynamicdashboard): who sees it, whether the ribbon lists it, and its widgets (DashboardConfig, as JSON).</summary>
    public class DynamicDashboardData : RalnoRa.Data.IDynamicDashboardProviderData
    {
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();

        public string Name { get; set; }

        public string Description { get; set; }

        public string DashboardConfig { get; set; }

        public int UserId { get; set; }

        public bool AddToRibbon { get; set; }

        public int PermissionType { get; set; }

        /// <summary>The table keeps none.</summary>
        [JsonIgnore]
        public string Thumbnail { get; set; }

        [JsonIgnore]
        public DynamicDashboardConfig Config { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
