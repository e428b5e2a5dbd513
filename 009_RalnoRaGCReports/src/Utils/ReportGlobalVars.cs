using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.GC.Reports.Utils
{
    /// <summary>Settings of the reports shared by the screens of the process.</summary>
    public static class ReportGlobalVars
    {
        /// <summary>The saved parameter values of the reports of scheduled tasks and dashboard widgets, by their key.</summary>
        public static Dictionary<string, IConfig> ParametersConfig { get; } = new Dictionary<string, IConfig>();
    }
}
