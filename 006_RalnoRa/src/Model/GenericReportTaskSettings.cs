using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.Model
{
    /// <summary>
    /// Settings for Generic Report task execution.
    /// This configuration is used by ReportTask to automatically generate
    /// and send a report by email.
    /// </summary>
    public class GenericReportTaskSettings : IConfig
    {
        /// <inheritdoc />
        public string Id => "GenericReportTaskSettings";

        /// <inheritdoc />
        public string SecondaryId => string.Empty;

        /// <summary>
        /// Gets or sets the selected report type (Full type name).
        /// This is the report that will be generated.
        /// </summary>
        public string SelectedReport {  get; set; }

        /// <summary>
        /// Gets or sets the email configuration identifier.
        /// This email account will be used to send the generated report.
        /// </summary>
        public Guid SelectedEmail { get; set; }

        /// <summary>
        /// Gets or sets the report parameters configuration.
        /// Contains all user-selected parameters for the report.
        /// </summary>
        public Dictionary<string, ReportParameterConfig> ParametersConfig { get; set; }

        /// <summary>
        /// Gets or sets the export configuration
        /// </summary>
        public Guid ExportLayoutId { get; set; }
        
        /// <summary>
        /// Email layout configuration (uuid).
        /// </summary>
        public Guid EmailLayoutId { get; set; }

        /// <summary>
        /// The single address the report is mailed to, added as the only To recipient.
        /// </summary>
        public string RecipientEmail { get; set; }

        /// <inheritdoc />
        public bool Deserialize(string objectString)
        {
            try
            {
                // Parses into a separate instance and copies afterwards, so a parse error leaves
                // this instance unchanged. A JSON "null" yields null, which throws on the next
                // line and is reported as false.
                GenericReportTaskSettings settings = JsonConvert.DeserializeObject<GenericReportTaskSettings>(objectString);

                SelectedReport = settings.SelectedReport;
                SelectedEmail = settings.SelectedEmail;
                ExportLayoutId = settings.ExportLayoutId;
                EmailLayoutId = settings.EmailLayoutId;
                RecipientEmail = settings.RecipientEmail;
                // Taken by reference as parsed. Stays null when the JSON has no ParametersConfig.
                ParametersConfig = settings.ParametersConfig;

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public string Serialize()
        {
            // The output also holds Id and SecondaryId. They have no setters, so Deserialize never
            // reads them back.
            return JsonConvert.SerializeObject(this);
        }
    }
}
