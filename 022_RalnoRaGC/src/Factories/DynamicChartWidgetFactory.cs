/*
 * Creates dashboard widgets for user-defined dynamic charts. For a new widget it loads the
 * available chart definitions, shows a warning and returns null when there are none, and otherwise
 * lets the user pick one in a ChooseDynamicDash dialog. The chosen chart's Guid goes into a new
 * configuration, and the dialog's chart view model becomes the widget's DashboardChartView. Any
 * other call returns a bare widget with no configuration or content.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Views;
using System.Resources;
using RalnoRa.GC.Widgets;
using RalnoRa.GC.Views.Widgets;
using RalnoRa.Presenter;
using System.Windows;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Model;
using DevExpress.Xpf.Charts;
using System.Windows.Media.TextFormatting;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Windows.Controls;

namespace RalnoRa.GC.Factories
{
    [DisplayNameLocalized(32948)]
    public class DynamicChartWidgetFactory : WidgetFactory
    {
        public DynamicChartWidgetFactory() : base("DynamicChartWidgetFactory", WidgetTypeId.ChartDynamic)
        {
            Thumbnail = new Uri("32x32/chart_config.png", UriKind.Relative);
        }

        /// <summary>
        /// Returns null both when no chart definitions exist and when the dialog is closed without
        /// confirming, so callers must handle a missing widget.
        /// </summary>
        public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
        {
            if (isNew)
            {
                var repo = new DynamicChartPresenter();
                // A null or empty result takes the warning branch below.
                List<DynamicChartData> charts = repo.GetEntityList(false);
                if (charts != null && charts.Count > 0)
                {
                    ChartWithParamWidgetConfig config = new ChartWithParamWidgetConfig
                    {
                        Id = Guid.NewGuid(),
                        PermissionType = PermissionTypes.CurrenUser,
                        UserId = SystemSettings.CurrentUser.Id,
                        RefreshRate = 900000 * 2,
                        Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.ChartDynamic),
                    };
                    // The widget is built around the configuration before the dialog opens. If the
                    // dialog is cancelled, the widget is discarded.
                    ChartWithParamWidget<DynamicChart> chartWidget = new ChartWithParamWidget<DynamicChart>(config);
                    ChooseDynamicDash dialog = new ChooseDynamicDash(charts);
                    // ShowDialog returns a nullable bool, so only an explicit true counts as
                    // confirmation. False or null returns null.
                    if (dialog.ShowDialog() == true)
                    {
                        config.DynamicChartDataGuid = dialog.SelectedDynamicChart.Guid;
                        chartWidget.Content = new DashboardChartView(dialog.ViewModelChart);
                        chartWidget.Configuration = config;
                        chartWidget.Id = config.Id;
                        chartWidget.Palette = config.ChartPalette;
                        chartWidget.WidgetType = WidgetTypeId.ChartDynamic;
                        chartWidget.SupportsConfig = true;
                        chartWidget.SupportsRefresh = true;
                        chartWidget.WidgetFactoryKey = this.WidgetKeyId;
                        chartWidget.Thumbnail = new Uri("charts/Pie.png", UriKind.Relative);
                        return chartWidget;
                    }
                    else
                        return null;

                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(36827), //"Warning"
                    Language.Translate(36828)
                    );
                    return null;
                }
            }
            // Without isNew, the widget comes back with a null configuration, no Id, no content
            // and refresh turned off. It identifies itself only by factory key and widget type.
            ChartWithParamWidget<DynamicChart> w = new ChartWithParamWidget<DynamicChart>(null)
            {
                WidgetType = WidgetTypeId.ChartDynamic,
                SupportsConfig = true,
                SupportsRefresh = false,
                WidgetFactoryKey = this.WidgetKeyId,
                Thumbnail = new Uri("32x32/table.png", UriKind.Relative)
            };
            return w;
        }
    }
}
