using System.Collections.Generic;

namespace RalnoRa.GC.Widgets
{
    /// <summary>A widget of a cloud dashboard: its kind, its settings and the values it shows.</summary>
    public interface ICloudWidget
    {
        string Id { get; }

        string Name { get; }

        /// <summary>Widget kind (the factory that draws it).</summary>
        string WidgetTypeName { get; }

        IWidgetConfiguration Configuration { get; }

        IList<IWidgetValueConfiguration> Values { get; }
    }
}
