/*
 * Builds table report widgets for a report type T derived from ReportBase. BuildWidget makes a new
 * configuration for the current user, wraps it in a ReportWithParamWidget, and uses a generic
 * report diagram built from T as the widget's DashboardReportView content. The report model behind
 * that view is kept in _report and given a title parameter group. Title names the factory from T's
 * ClassTranslation attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using RalnoRa.Entities;

namespace RalnoRa.GC.Factories
{
    public class ReportWidgetFactory<T> : WidgetFactory where T : ReportBase
    {
        /// <summary>
        /// Holds the report model of the most recently built widget. Each BuildWidget call
        /// overwrites it.
        /// </summary>
        private ReportBase _report;
        public ReportWidgetFactory(string factoryKeyId) : base(factoryKeyId, WidgetTypeId.Report)
        {
            Thumbnail = new Uri("32x32/table.png", UriKind.Relative);
        }

        public ReportWidgetFactory(string factoryKeyId, string thumbnail) : base(factoryKeyId, WidgetTypeId.Report)
        {
            Thumbnail = new Uri(thumbnail, UriKind.Relative);
        }

        public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
        {
            ReportWithParamWidgetConfig config = new ReportWithParamWidgetConfig
            {
                Id = Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = 900000 * 2,
                Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.Report)
            };
            ReportWithParamWidget<T> w = new ReportWithParamWidget<T>(config);
            w.Configuration = config;
            w.Id = config.Id;
            w.Content = Views.Diagrams.CreateGenericReportDiagram(typeof(T), true);
            w.WidgetType = this.WidgetType;
            w.SupportsConfig = true;
            w.SupportsRefresh = true;
            w.WidgetFactoryKey = this.WidgetKeyId;
            w.Thumbnail = new Uri("32x32/table.png",UriKind.Relative);

            // Content must be a DashboardReportView. If its BaseModel is not a ReportBase, _report
            // becomes null and LoadTitleParameter returns without changes.
            _report = (w.Content as DashboardReportView).ViewModel.BaseModel as ReportBase;

            LoadTitleParameter(_report);

            return w;
        }

        /// <summary>
        /// Appends one parameter group captioned with translated text 34644. The group holds a
        /// single string parameter named Title, starts with the report's Name and is shown on the
        /// widget. The Any check makes repeated calls harmless: a report that already has a group
        /// with that caption is left alone, as is one whose ParameterGroups is null.
        /// </summary>
        private void LoadTitleParameter(ReportBase report)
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
                // GetCustomAttributes(true) also searches T's base classes, but only an attribute
                // whose runtime type is exactly ClassTranslation is taken. Without one, the
                // factory key becomes the title.
                ClassTranslation translation = (ClassTranslation)typeof(T).GetCustomAttributes(true).FirstOrDefault(x => x.GetType() == typeof(ClassTranslation));
                if (translation != null)
                    return translation.SingularName;
                return this.WidgetKeyId;
            }
        }
    }
}
