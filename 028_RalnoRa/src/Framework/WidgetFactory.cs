/*
 * Abstract base for objects that build widgets of one category. Each factory carries a string key,
 * a category, a thumbnail and chart display flags. Callers either build a widget directly or pass
 * a configuration. The configuration overload first copies chart settings from the configuration
 * into the factory, then delegates to the subclass builder, then attaches the configuration.
 * Default report and chart configurations are stamped with a new id, the current user and the
 * factory's category.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    public abstract class WidgetFactory
    {
        /// <summary>
        /// Implemented by subclasses to create the widget. It receives the colour palette and
        /// whether the widget is new, and reads ShowLegend and ShowValues from the factory.
        /// </summary>
        public abstract Widget BuildWidget(int ChartPalette = 0, bool isNew = false);

        private bool _showLegend = true;
        private bool _showValues = false;
        

        /// <summary>
        /// The key defaults to the enum member name, so WidgetTypeId.Report gives the key "Report".
        /// </summary>
        public WidgetFactory(Widget.WidgetTypeId type)
        {
            WidgetType = type;
            WidgetKeyId = Enum.GetName(typeof(Widget.WidgetTypeId), type);

        }

        public WidgetFactory(string keyId , Widget.WidgetTypeId type)
        {
            WidgetKeyId = keyId;
            WidgetType = type;
        }
        
        public virtual string Title { get { return null; } }
        /// <summary>
        /// the current widget factory key id
        /// each widget factory needs to have a unique id any widget must implement this method and return a unique id (string) 
        /// </summary>
        public string WidgetKeyId { get; set; }
        public Widget.WidgetTypeId WidgetType { get; set; }
        public object Thumbnail { get; set; }

        public bool ShowLegend
        {
            get { return _showLegend; }
            set { _showLegend = value; }
        }

        public bool ShowValues
        {
            get { return _showValues; }
            set { _showValues = value; }
        }

        /// <summary>
        /// For ChartWidgetConfig or ChartWithParamWidgetConfig, the configuration's palette
        /// replaces the ChartPalette argument, and its legend and value flags are written onto the
        /// factory. Those flag values persist into later builds that use a non-chart configuration.
        /// For other configurations, the factory's current flags and the given palette are used.
        /// The configuration is assigned after the subclass builds, so it is not visible during
        /// construction.
        /// </summary>
        public virtual Widget BuildWidget( IConfigExtended config , int ChartPalette = 0, bool isNew = false)
        {
            if (config is ChartWidgetConfig)
            {
                ChartPalette = (config as ChartWidgetConfig).ChartPalette;
                ShowLegend = (config as ChartWidgetConfig).ShowLegend;
                ShowValues = (config as ChartWidgetConfig).ShowValues;
            }

            if (config is ChartWithParamWidgetConfig)
            {
                ChartPalette = (config as ChartWithParamWidgetConfig).ChartPalette; ;
                ShowLegend = (config as ChartWithParamWidgetConfig).ShowLegend;
                ShowValues = (config as ChartWithParamWidgetConfig).ShowValues;
            }
            
            var widget = this.BuildWidget(ChartPalette, isNew);
            widget.Configuration = config;

            return widget;
        }

        /// <summary>
        /// Defines a generic configuration for this type of widget
        /// </summary>        
        public virtual IConfigExtended BuildDefaultReportConfig()
        {
            var config = new ReportWidgetConfig();
            config.Id = Guid.NewGuid();            
            config.PermissionType = PermissionTypes.CurrenUser;
            config.UserId = SystemSettings.CurrentUser.Id;
            config.RefreshRate = 1800000; //30 minutes
            config.Description = Enum.GetName(typeof(Widget.WidgetTypeId), Widget.WidgetTypeId.Report);
            config.ReportType = (int)this.WidgetType;
            return config;
        }

        /// <summary>
        /// Defines a generic configuration for this type of widget
        /// </summary>        
        public virtual IConfigExtended BuildDefaultChartConfig(int chartPalette)
        {
            var config = new ChartWidgetConfig();
            config.Id = Guid.NewGuid();
            config.PermissionType = PermissionTypes.CurrenUser;
            config.UserId = SystemSettings.CurrentUser.Id;
            config.RefreshRate = 1800000; //30 minutes
            config.Description = Enum.GetName(typeof(Widget.WidgetTypeId), Widget.WidgetTypeId.Chart); 
            config.ChartType = (int)this.WidgetType;
            config.ChartPalette = chartPalette;
            return config;
        }
        
    }
}
