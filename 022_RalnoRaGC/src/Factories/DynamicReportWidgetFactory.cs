/*
 * Creates dashboard widgets for user-defined dynamic reports. For a new widget it fetches the
 * report definitions for the current user and their group, shows a warning and returns null when
 * none exist, and otherwise asks the user to choose one in a ChooseDynamicDash dialog. The
 * selected report's Guid is saved in a new configuration, and the dialog's report view model is
 * shown in a DashboardReportView. Other calls get a bare widget with no configuration or content.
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
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Factories
{
    [DisplayNameLocalized(32951)]
    public class DynamicReportWidgetFactory : WidgetFactory
    {
        public DynamicReportWidgetFactory() : base("DynamicReportWidgetFactory", WidgetTypeId.ReportDynamic)
        {
            Thumbnail = new Uri("32x32/database-query.png", UriKind.Relative);
        }

        public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
        {
            if (isNew)
            {
                var repo = new DynamicReportPresenter();
                // GetAll's result is cast straight to List<DynamicReportData>. A null result
                // passes the cast and takes the warning branch.
                List<DynamicReportData> charts = (List<DynamicReportData>)repo.GetAll(SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);
                if (charts != null && charts.Count > 0)
                {
                    ReportWithParamWidgetConfig config = new ReportWithParamWidgetConfig
                    {
                        Id = Guid.NewGuid(),
                        PermissionType = PermissionTypes.CurrenUser,
                        UserId = SystemSettings.CurrentUser.Id,
                        RefreshRate = 900000 * 2,
                        Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.ReportDynamic),
                        ReportType = (int)this.WidgetType
                    };
                    ReportWithParamWidget<DynamicReport> reportWidget = new ReportWithParamWidget<DynamicReport>(config);
                    ChooseDynamicDash dialog = new ChooseDynamicDash(charts);
                    // Only an explicit true from the nullable ShowDialog result keeps the widget.
                    // Otherwise the prebuilt widget is dropped and null is returned.
                    if (dialog.ShowDialog() == true)
                    {
                        config.DynamicReportDataGuid = dialog.SelectedDynamicReport.Guid;
                        reportWidget.Content = new DashboardReportView(dialog.ViewModelReport, true);
                        reportWidget.Configuration = config;
                        reportWidget.Id = config.Id;
                        reportWidget.WidgetType = (WidgetTypeId)config.ReportType;
                        reportWidget.SupportsConfig = true;
                        // Refresh stays off for dynamic report widgets in both branches.
                        reportWidget.SupportsRefresh = false;
                        reportWidget.WidgetFactoryKey = this.WidgetKeyId;
                        reportWidget.Thumbnail = new Uri("32x32/table.png", UriKind.Relative);
                        return reportWidget;
                    }
                    else
                        return null;

                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                    Language.Translate(36827), //"Warning"
                    Language.Translate(36829)
                    );
                    return null;
                }
            }
            // Without isNew, a bare widget with a null configuration, no Id and no content is
            // returned.
            ReportWithParamWidget<DynamicReport> w = new ReportWithParamWidget<DynamicReport>(null)
            {
                WidgetType = WidgetTypeId.ReportDynamic,
                SupportsConfig = true,
                SupportsRefresh = false,
                WidgetFactoryKey = this.WidgetKeyId,
                Thumbnail = new Uri("32x32/table.png", UriKind.Relative)
            };
            return w;
        }
    }
}
