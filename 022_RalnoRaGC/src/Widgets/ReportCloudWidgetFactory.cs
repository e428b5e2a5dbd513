using System;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Widgets
{
    /// <summary>The cloud dashboard widget kind of one report: a widget of this kind shows a new report of that type.</summary>
    public class ReportCloudWidgetFactory : ICloudWidgetFactory
    {
        private readonly Type _reportType;

        public ReportCloudWidgetFactory(Type reportType)
        {
            _reportType = reportType;
        }

        public object CreateWidgetData(ICloudWidget record)
        {
            return new CloudWidgetBase { Record = record, Report = (ReportBase)Activator.CreateInstance(_reportType) };
        }
    }
}
