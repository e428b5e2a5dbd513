/*
 * Builds dashboard chart widgets for a chart report type T, each with a new configuration owned by
 * the current user. BuildWidget fills the configuration first, copies its id, palette and chart
 * type into a ChartWithParamWidget, and uses a generic diagram built from T as the chart view. It
 * then reaches through that view's view model to the underlying ChartReport and adds a title
 * parameter group to it. Title gives the name shown for this factory, taken from T's attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Views;
using System.Resources;
using System.Reflection;
using RalnoRa.GC.Widgets;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Model;
using DevExpress.Xpf.Charts;
using System.Windows.Media.TextFormatting;

namespace RalnoRa.GC.Factories
{
    public class ChartReportWidgetFactory<T> : WidgetFactory where T : ChartReport
    {
        /// <summary>
        /// Uses the pie chart image as the factory thumbnail when no other is given.
        /// </summary>
        public ChartReportWidgetFactory(string factoryKeyID) : base(factoryKeyID, WidgetTypeId.ChartReport)
        {
            Thumbnail = new Uri("charts/Pie.png",UriKind.Relative);
        }

        public ChartReportWidgetFactory(string factoryKeyID, string thumbnail) : base(factoryKeyID, WidgetTypeId.ChartReport)
        {
            Thumbnail = new Uri(thumbnail, UriKind.Relative);
        }

        public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
        {
            // Each call gets its own Guid, and RefreshRate evaluates to 1,800,000. The widget type
            // is stored as the int ChartType and cast back to WidgetID when the widget is filled
            // in below.
            ChartWithParamWidgetConfig config = new ChartWithParamWidgetConfig
            {
                Id = Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = 900000*2,
                Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.ChartReport),
                ChartType = (int)this.WidgetType,
                ChartPalette = ChartPalette,
                ShowLegend = this.ShowLegend,
                ShowValues = this.ShowValues

            };

            ChartWithParamWidget<T> w = new ChartWithParamWidget<T>(config)
            {
                Configuration = config,
                Id = config.Id,
                Palette = config.ChartPalette,
                Content = Views.Diagrams.CreateGenericChartDiagram(typeof(T)),
                Type = (WidgetID)config.ChartType,
                WidgetType = WidgetTypeId.ChartReport,
                SupportsConfig = true,
                SupportsRefresh = true,
                WidgetFactoryKey = this.WidgetKeyId,
                Thumbnail = new Uri("charts/Pie.png", UriKind.Relative)
            };

            // Expects the generic diagram to be a DashboardChartView. If its BaseModel is not a
            // ChartReport, the as-cast gives null and LoadTitleParameter does nothing.
            LoadTitleParameter((w.Content as DashboardChartView).ViewModel.BaseModel as ChartReport);

            return w;
        }

        /// <summary>
        /// Adds a parameter group that holds one visible, enabled string parameter named Title,
        /// starting with the report's Name. It does this only when no existing group already has
        /// the same translated caption, so repeated calls add nothing more. When the report or its
        /// ParameterGroups list is null, nothing happens.
        /// </summary>
        private void LoadTitleParameter(ChartReport report)
        {
            if (report == null)
                return;
            if (report.ParameterGroups != null)
            {
                if (!report.ParameterGroups.Any(x => x.Caption == Language.Translate(34644)))
                {
                    var paramList = new List<ReportParameter>();
                    var param = new ReportParameter<String>()
                    {
                        Caption = Language.Translate(34644),
                        Description = Language.Translate(34644),
                        ShowOnWidget = true,
                        IsVisible = true,
                        Value = report.Name,
                        Name = "Title",
                        IsEnabled = true
                    };
                    paramList.Add(param);
                    report.ParameterGroups.Add(new ReportParameterGroup()
                    {
                        Caption = Language.Translate(34644),
                        IsVisible = true,
                        Parameters = paramList
                    });
                }
            }
        }


        public override string Title
        {
            get
            {
                // Only an attribute whose runtime type is exactly ClassTranslation is taken.
                // Without one, the factory key is used as the title.
                ClassTranslation translation = (ClassTranslation)typeof(T).GetCustomAttributes(true).FirstOrDefault(x => x.GetType() == typeof(ClassTranslation));
                if (translation != null)
                    return translation.SingularName;
                return this.WidgetKeyId;
            }
        }
    }
}
