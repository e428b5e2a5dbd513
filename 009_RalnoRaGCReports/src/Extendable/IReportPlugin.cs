using System;
using System.Collections.Generic;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Reports.Extendable
{
    /// <summary>A report that a plug-in brings (exported for MEF; the programs list it beside their own).</summary>
    public interface IReportPlugin
    {
        ReportBase GetReportBase();
    }

    /// <summary>The report plug-ins the program loaded.</summary>
    public static class ReportPlugins
    {
        public static IEnumerable<Lazy<IReportPlugin>> LoadedReports { get; set; }
    }
}
