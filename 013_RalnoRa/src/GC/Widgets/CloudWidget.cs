using System.Collections.Generic;

namespace RalnoRa.GC.Widgets
{
    /// <summary>
    /// A widget of a cloud dashboard as the dashboard's screen edits and keeps it (ConfigHelper,
    /// under its Id): its kind (the name of the widget factory that draws it) and the values saved
    /// for its report's parameters, by parameter name.
    /// </summary>
    public class CloudWidget : ICloudWidget
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string WidgetTypeName { get; set; }

        public Dictionary<string, WidgetReportParameter> ParametersConfig { get; set; }

        public IWidgetConfiguration Configuration { get; set; }

        public IList<IWidgetValueConfiguration> Values { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
