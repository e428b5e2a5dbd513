using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Utils
{
    /// <summary>Settings of the reports shared by the screens of the process.</summary>
    public static class ReportGlobalVars
    {
        /// <summary>The key of a dashboard widget's report parameters starts with this (then the widget's id and the report's guid).</summary>
        private const string WidgetParametersPrefix = "ReportParamConfig_widget_";

        /// <summary>The saved parameter values of the reports of scheduled tasks and dashboard widgets, by their key.</summary>
        public static Dictionary<string, IConfig> ParametersConfig { get; } = new Dictionary<string, IConfig>();

        /// <summary>
        /// Loads the type builder that the reports' dynamic data rows are made with (DynamicObjectBuilder, Reflection.Emit)
        /// while the back office starts, in the background, so the first report opened does not wait for it.
        /// </summary>
        public static void AddTypeBuilder()
        {
            new DynamicObjectBuilder(new List<KeyValuePair<string, Type>> { new KeyValuePair<string, Type>("Value", typeof(string)) }, "ReportRow").GetNewInstance();
        }

        /// <summary>
        /// Reads the saved parameter values of the dashboard widgets' reports (at the start of the back office), so the
        /// widgets find them without a query each; a key not read here is still read when first asked for.
        /// </summary>
        public static void LoadParametersConfig()
        {
            DbUniversal db = Db.CurrentDatabase;
            DataTable table = db.GetDataTable("SELECT Id, Data FROM Config WHERE Id LIKE @p_id;",
                new IDbDataParameter[] { db.CreateParameter("@p_id", WidgetParametersPrefix + "%") });
            if (table == null)
                return;

            foreach (DataRow row in table.Rows)
            {
                if (row.IsNull("Data"))
                    continue;
                try
                {
                    var config = new ReportParametersConfig(row["Id"].ToString());
                    config.Deserialize(row["Data"].ToString());
                    lock (ParametersConfig)
                        ParametersConfig[config.Id] = config;
                }
                catch (Exception ex)
                {
                    // One unreadable record leaves the others loaded.
                    Log.Write(ex);
                }
            }
        }
    }
}
