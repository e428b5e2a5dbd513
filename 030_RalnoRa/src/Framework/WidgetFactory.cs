/*
 * A widget factory is identified by a key and a widget type, and builds widgets either from a
 * chart palette alone or from a stored configuration. Building from a configuration copies the
 * chart palette, legend and value settings from chart configs onto the factory. It then builds the
 * widget and attaches the config. Two helpers produce default report and chart configurations for
 * the current user.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using System;
namespace RalnoRa.Framework
{
    /// <summary>
    /// What the dashboards ask of a widget factory (WidgetService) to list and build its widgets.
    /// </summary>
    public interface IWidgetFactory
    {
        string Title { get; }
        string WidgetKeyId { get; set; }
        WidgetTypeId WidgetType { get; set; }
        object Thumbnail { get; set; }
        IWidget BuildWidget(int ChartPalette = 0, bool isNew = false);
        IWidget BuildWidget(IConfigExtended config, int ChartPalette = 0, bool isNew = false);
    }

    public abstract class WidgetFactory : IWidgetFactory
    {
        private bool _showValues;
        /// <summary>
        /// The legend is shown and values are hidden until a chart config or a caller changes these
        /// flags.
        /// </summary>
        private bool _showLegend = true;
        
        public WidgetFactory(WidgetTypeId type)
        {
            WidgetType = type;
            // The key defaults to the enum name. Several names share a value (Chart, ChartReport,
            // ChartWithParams, ReportWidget and Charts are all 1), and Enum.GetName then returns
            // one of them without guaranteeing which.
            WidgetKeyId = Enum.GetName(typeof(WidgetTypeId), type);
        }

        public WidgetFactory(string keyId, WidgetTypeId type)
        {
            WidgetKeyId = keyId;
            WidgetType = type;
        }

        /// <summary>
        /// This is null unless a derived factory overrides it.
        /// </summary>
        public virtual string Title
        {
            get{ return null; }
        }

        public string WidgetKeyId { get; set; }
        public WidgetTypeId WidgetType{ get; set; }
        public object Thumbnail { get; set; }
        public bool ShowLegend { get => _showLegend; set => _showLegend = value; }
        public bool ShowValues { get => _showValues; set => _showValues = value; }

        /// <summary>
        /// Creates a new instance of the widget
        /// </summary>
        /// <returns></returns>
        public abstract IWidget BuildWidget(int ChartPalette = 0, bool isNew = false);

        /// <summary>
        /// Creates a new instance of the widget
        /// </summary>
        /// <returns></returns>
        public virtual IWidget BuildWidget(IConfigExtended config, int ChartPalette = 0, bool isNew = false)
        {
            // Both type checks run in turn, so a config matching both ends with the second one's
            // values. The legend and value flags are stored on the factory itself, so they carry
            // over into later builds that pass a non-chart config.
            if (config is ChartWidgetConfig)
            {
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
            // The config is attached only after the widget is built, so BuildWidget(int, bool)
            // runs without it and sees only the palette and the factory flags. A null config is
            // attached as well, and a null widget makes this line throw.
            var widget = this.BuildWidget(ChartPalette, isNew); widget.Configuration = config; return widget;
        }

        /// <summary>
        /// Builds a widget with DEFAULT configuration for REPORTS
        /// </summary>
        /// <returns></returns>
        public virtual IConfigExtended BuildDefaultReportConfig()
        {
            // ReportType stores the factory's WidgetType as an integer; for example, a factory of
            // WidgetTypeId.Report stores 2. The Description is the GetName of value 2, which may
            // be any of Report, ReportWithParams, GridWidget or Reports.
            // SystemSettings.CurrentUser must be set, or reading its Id throws.
            return new ReportWidgetConfig()
            {
                Id = System.Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = 1800000,
                Description = Enum.GetName(typeof(WidgetTypeId),WidgetTypeId.Report),
                ReportType = (int)this.WidgetType,
            };
        }

        /// <summary>
        /// Builds a widget with DEFAULT configuration for CHARTS
        /// </summary>
        /// <returns></returns>
        public virtual IConfigExtended BuildDefaultChartConfig(int chartPalette)
        {
            // ChartType stores the factory's type as an integer; for example, BarChart gives 9.
            // The palette is passed in by the caller, and the Description is whichever name
            // GetName returns for value 1.
            return new ChartWidgetConfig()
            {
                Id = System.Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = 1800000,
                Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.Chart),
                ChartType = (int)this.WidgetType,
                ChartPalette = chartPalette
            };
        }
         
    }
}
