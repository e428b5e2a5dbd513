using System;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Utils
{
    /// <summary>
    /// A report shown in an entity's screen (its reports panel): the report's view model, the screen's view model it
    /// follows, how it is named and the panel it is shown in.
    /// </summary>
    public class ReportGeneratorArguments
    {
        public ViewModelBase ReportViewModel { get; set; }

        public ViewModelBase ParentViewModel { get; set; }

        /// <summary>The report's name among the screen's reports (the report type's name, or the dynamic report's guid).</summary>
        public string ReportId { get; set; }

        public string ReportGuid { get; set; }

        public GCReportType ReportType { get; set; }

        public string ReportCaption { get; set; }

        /// <summary>The panel group the report is shown in (the program's; null: not shown).</summary>
        public object Container { get; set; }

        /// <summary>Takes the report off the screen's report settings (its panel was closed).</summary>
        public void RemoveReport(string reportGuid, GCReportType reportType)
        {
            ParentViewModel?.ReportSettings?.EntityReports?.RemoveAll(r => r.GCReportType == reportType &&
                (reportType == GCReportType.DynamicReport || reportType == GCReportType.DynamicChart ? r.ReportGuid == reportGuid : r.ReportType?.GUID.ToString() == reportGuid));
        }
    }

    /// <summary>
    /// Makes the reports an entity's screen shows beside the entity (its report settings): each report is bound to the
    /// screen's entity (BindingObject), its parameters follow the entity when the screen's model changes and it is
    /// refreshed when the screen asks; the program shows it (CreateReportView, set by the main window).
    /// </summary>
    public class EntityReportFactory
    {
        private readonly ViewModelBase _viewModel;
        private readonly Func<ReportBase, ViewModelBase> _createReportViewModel;
        private readonly object _container;

        public EntityReportFactory(ViewModelBase viewModel, Func<ReportBase, ViewModelBase> createReportViewModel, object container)
        {
            _viewModel = viewModel;
            _createReportViewModel = createReportViewModel;
            _container = container;
        }

        /// <summary>Shows a report view for the arguments (the program's panel); none set: the report is made and not shown.</summary>
        public static Action<ReportGeneratorArguments> CreateReportView { get; set; }

        /// <summary>A report of the framework by its type.</summary>
        public ViewModelBase GenerateReport(ViewModelBase parent, Type reportType, GCReportType gcReportType, ReportCreationMode creationMode)
        {
            var report = (ReportBase)Activator.CreateInstance(reportType);
            return Generate(parent, report, reportType.Name, reportType.GUID.ToString(), gcReportType);
        }

        /// <summary>A dynamic report (DynamicReport table) by its guid.</summary>
        public ViewModelBase GenerateReport(ViewModelBase parent, string reportGuid, GCReportType gcReportType, ReportCreationMode creationMode)
        {
            DynamicReportData data = new DynamicReportProvider<DynamicReportData>().Get(reportGuid);
            if (data == null)
                throw new ArgumentException("No dynamic report " + reportGuid, nameof(reportGuid));
            return Generate(parent, new DynamicReport(data), reportGuid, reportGuid, gcReportType);
        }

        private ViewModelBase Generate(ViewModelBase parent, ReportBase report, string reportId, string reportGuid, GCReportType gcReportType)
        {
            parent = parent ?? _viewModel;
            report.BindingObject = parent?.BaseModel;
            if (parent != null)
            {
                foreach (ReportParameter parameter in report.ParameterGroups.SelectMany(g => g.Parameters))
                    parent.BaseModelUpdated += parameter.UpdateParameter;
                parent.RefreshReport += report.RefreshRequest;
            }
            ViewModelBase reportViewModel = _createReportViewModel(report);
            CreateReportView?.Invoke(new ReportGeneratorArguments
            {
                ReportViewModel = reportViewModel,
                ParentViewModel = parent,
                ReportId = reportId,
                ReportGuid = reportGuid,
                ReportType = gcReportType,
                ReportCaption = report.Title,
                Container = _container
            });
            return reportViewModel;
        }
    }
}
