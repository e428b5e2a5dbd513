using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// Copies the dynamic reports, dynamic charts and extra table reports between databases as
    /// JSON: export writes every stored one (of a report type), import saves each one of the text,
    /// as new when its Guid is not stored yet, else over the stored one.
    /// </summary>
    public class ExportStuff
    {
        public string ExportDynamicReports(GCReportType reportType)
        {
            return JsonConvert.SerializeObject(new DynamicReportProvider<DynamicReportData>().GetAll((int)reportType), Formatting.Indented);
        }

        public void ImportDynamicReports(string json)
        {
            Import(new DynamicReportProvider<DynamicReportData>(), JsonConvert.DeserializeObject<List<DynamicReportData>>(json));
        }

        public string ExportDynamicCharts()
        {
            return JsonConvert.SerializeObject(new DynamicReportProvider<DynamicChartData>().GetAll((int)GCReportType.DynamicChart), Formatting.Indented);
        }

        public void ImportDynamicCharts(string json)
        {
            Import(new DynamicReportProvider<DynamicChartData>(), JsonConvert.DeserializeObject<List<DynamicChartData>>(json));
        }

        public string ExportExtraTablesReports()
        {
            return JsonConvert.SerializeObject(new ExtraTableReportConfigProvider().GetAll(), Formatting.Indented);
        }

        /// <summary>Saves each report and then its extra table configuration.</summary>
        public void ImportExtraTablesReports(string json)
        {
            var reports = JsonConvert.DeserializeObject<List<ExtraTablesDynamicReport>>(json);
            Import(new DynamicReportProvider<DynamicReportData>(), reports.Cast<DynamicReportData>().ToList());
            var configProvider = new ExtraTableReportConfigProvider();
            var stored = configProvider.GetAll();
            foreach (var report in reports)
                configProvider.Save(report, !stored.Any(x => x.Guid == report.Guid));
        }

        private static void Import<T>(DynamicReportProvider<T> provider, List<T> reports) where T : DynamicReportBase
        {
            foreach (var report in reports)
                provider.Save(report, provider.Get(report.Guid) == null);
        }
    }
}
