using RalnoRa.Entities;
using RalnoRa.Utils;
using System;
namespace RalnoRa.Framework
{
    public abstract class WidgetFactory
    {
        private bool _showValues;
        /// <summary>
        /// Legend is shown by default; values are hidden by default.
        /// </summary>
        private bool _showLegend = true;
        
        public WidgetFactory(Widget.WidgetTypeId type)
        {
            WidgetType = type;
            // With no explicit key the key is the category name, for example "Chart" for
            // WidgetTypeId.Chart, so two factories of one category share a key.
            WidgetKeyId = Enum.GetName(typeof(Widget.WidgetTypeId), type);
        }

        public WidgetFactory(string keyId, Widget.WidgetTypeId type)
        {
            WidgetKeyId = keyId;
            WidgetType = type;
        }

        public virtual string Title
        {
            get{ return null; }
        }

        public string WidgetKeyId { get; set; }
        public Widget.WidgetTypeId WidgetType{ get; set; }
        public object Thumbnail { get; set; }
        public bool ShowLegend { get => _showLegend; set => _showLegend = value; }
        public bool ShowValues { get => _showValues; set => _showValues = value; }

        /// <summary>
        /// Creates a new instance of the widget
        /// </summary>
        /// <returns></returns>
        public abstract Widget BuildWidget(int ChartPalette = 0, bool isNew = false);

        /// <summary>
        /// Creates a new instance of the widget
        /// </summary>
        /// <returns></returns>
        public virtual Widget BuildWidget(IConfigExtended config, int ChartPalette = 0, bool isNew = false)
        {
            // Both checks are independent, so a config matching both types gets the second set of
            // values; any other config keeps the ChartPalette argument and the current legend and
            // value settings.
            if (config is ChartWidgetConfig)
            {
                // Config values overwrite the argument and the factory's ShowLegend and
                // ShowValues, and the factory keeps them for later builds.
                ChartPalette = (config as ChartWidgetConfig).ChartPalette;
                ShowLegend = (config as ChartWidgetConfig).ShowLegend;
                ShowValues = (config as ChartWidgetConfig).ShowValues;
            }
            if (config is ChartWithParamWidgetConfig)
            {
                ChartPalette = (config as ChartWithParamWidgetConfig).ChartPalette;
                ShowLegend = (config as ChartWithParamWidgetConfig).ShowLegend;
                ShowValues = (config as ChartWithParamWidgetConfig).ShowValues;
            }
            // The config is assigned after the widget is built, so BuildWidget runs without it and
            // it replaces whatever configuration the build set.
            var widget = this.BuildWidget(ChartPalette, isNew); widget.Configuration = config; return widget;
        }

        /// <summary>
        /// Builds a widget with DEFAULT configuration for REPORTS
        /// </summary>
        /// <returns></returns>
        public virtual IConfigExtended BuildDefaultReportConfig()
        {
            // Defaults: a new id, write permission for the current user and refresh every 1800000
            // ms, which is 30 minutes.
            return new ReportWidgetConfig()
            {
                Id = System.Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = 1800000,
                Description = Enum.GetName(typeof(Widget.WidgetTypeId),Widget.WidgetTypeId.Report),
                ReportType = (int)this.WidgetType,
            };
        }

        /// <summary>
        /// Builds a widget with DEFAULT configuration for CHARTS
        /// </summary>
        /// <returns></returns>
        public virtual IConfigExtended BuildDefaultChartConfig(int chartPalette)
        {
            // Same defaults as reports; ChartType holds the category number and the palette comes
            // from the argument.
            return new ChartWidgetConfig()
            {
                Id = System.Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = 1800000,
                Description = Enum.GetName(typeof(Widget.WidgetTypeId), Widget.WidgetTypeId.Chart),
                ChartType = (int)this.WidgetType,
                ChartPalette = chartPalette
            };
        }
         
    }
}
