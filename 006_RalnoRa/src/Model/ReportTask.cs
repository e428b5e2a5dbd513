using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Model
{
    /// <summary>
    /// Scheduled task that generates and sends Generic Reports by email.
    /// This task executes a report with its saved parameters,
    /// exports it as PDF, and emails it to a configured recipient.
    /// </summary>
    /// <remarks>
    /// Uses TaskGenericReport.TaskSchedulerId for task registration.
    /// </remarks>
    public class ReportTask : ScheduledTask
    {
        /// <summary>
        /// Global configuration for this task (selected report, filters, recipient email, etc.)
        /// </summary>
        private readonly GenericReportTaskSettings _settings;

        /// <inheritdoc />
        public ReportTask(IConfig settings) : base(settings)
        {
            // Throws InvalidCastException when given any other IConfig type.
            _settings = (GenericReportTaskSettings)settings;
        }

        /// <inheritdoc />
        /// <summary>
        /// Unique identifier for this task type.
        /// Defined in TaskGenericReport class.
        /// </summary>
        public override Guid TaskSchedulerId => TaskGenericReport.TaskSchedulerId;

        /// <summary>
        /// Clones the current task instance, copying all settings and configuration.
        /// </summary>
        /// <returns>A new ReportTask instance with the same configuration</returns>
        public override ScheduledTask Clone()
        {
            // The clone gets the same settings object, not a copy, so a change through either task
            // is seen by both.
            var newTask = new ReportTask(_settings);
            newTask.CopyFrom(this);
            return newTask;
        }

        /// <summary>
        /// Executes the report task by generating and sending the report via email.
        /// </summary>
        /// <param name="executionContextDate">The date/time when this task execution context was created (for reference)</param>
        /// <returns>FunctionResponse indicating success or failure with error details</returns>
        public override FunctionResponse Execute(DateTime executionContextDate)
        {
            return ExecutePdfSend();
        }

        /// <summary>
        /// Generates the report and sends it via email with PDF attachment.
        /// </summary>
        /// <returns>FunctionResponse indicating success or failure</returns>
        private FunctionResponse ExecutePdfSend()
        {
            FunctionResponse response = GenerateAndSendReport();

            try
            {
                return response;
            }
            catch (InvalidOperationException ex)
            {
                response.AppendError(ex.Message);

                return response;
            }
        }

        /// <summary>
        /// Generates a report and sends it via email with PDF attachment.
        /// </summary>
        /// <returns>FunctionResponse indicating success or failure</returns>
        public FunctionResponse GenerateAndSendReport()
        {
            // Starts as success. Each failing step appends an error and returns at once, so later
            // steps never run.
            FunctionResponse response = new FunctionResponse(true);

            try
            {
                // Find report type
                Type? reportType = ReportManager.FindAllReports()?.Find(x => x.FullName == _settings.SelectedReport);
                // SelectedReport must equal the type's full name exactly. A null report list also
                // ends here.
                if (reportType is null)
                {
                    response.AppendError(Language.Translate(43102));

                    return response;
                }

                if (!TaskGenericReport.TryGetReportInstance(reportType, out ReportBase? report))
                {
                    response.AppendError("Invalid report type");

                    return response;
                }

                // Update parameters from saved configuration
                ReportParametersConfig reportParametersConfig = new ReportParametersConfig(Id.ToString())
                {
                    Configs = _settings.ParametersConfig
                };
                // Must run before Refresh so the data is built from the saved parameters rather
                // than the defaults.
                ReportManager.UpdateParametersFromConfig(reportParametersConfig, report.ParameterGroups);

                // Refresh data
                report.Refresh();

                // Find layout
                LayoutProvider layoutProvider = new LayoutProvider();
                // Both layouts are resolved before anything is exported, so no PDF is written when
                // either one is missing.
                Layout? layout = layoutProvider.Get(_settings.ExportLayoutId);
                if (layout is null)
                {
                    response.AppendError(Language.Translate(47020)); // Invalid layout

                    return response;
                }

                // Email layout
                Layout? emailLayoutConfig = layoutProvider.Get(_settings.EmailLayoutId);
                if (emailLayoutConfig is null)
                {
                    response.AppendError(Language.Translate(47318)); // Invalid email layout

                    return response;
                }
                return ExportAndSendReport(report, layout, emailLayoutConfig);
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed response instead of propagating to the scheduler.
                response.AppendError(ex);
                return response;
            }
        }

        #region Private - Export and Sending

        /// <summary>
        /// Exports the report to PDF and attempts to send it via email.
        /// </summary>
        /// <param name="report">The report instance</param>
        /// <param name="layout">The layout configuration</param>
        /// <param name="emailLayout">The email layout configuration</param>
        /// <returns>FunctionResponse indicating success or failure</returns>
        private FunctionResponse ExportAndSendReport(ReportBase report, Layout? layout, Layout? emailLayout)
        {
            FunctionResponse response = new FunctionResponse(true);

            try
            {
                // Generate PDF file path
                string fileName = (layout?.Name ?? "Report").RemoveInvalidFileNameAndPathChars();
                // The path depends only on the layout name, so runs using the same layout write to
                // the same file.
                string exportPath = Path.Combine(TaskSchedulerManager.GetServiceTempPath(), fileName + ".pdf");

                if (File.Exists(exportPath))
                {
                    // Clears the file an earlier run left at this path before the new export
                    // writes there.
                    File.Delete(exportPath);
                }

                object reportData = ReportManager.GetReportDataInstance(report, report.Values, out Type reportDataType);

                // LayoutName carries the output file path here, not a layout name.
                if (!PrintEngine.Export(reportData, layout, new PrintingSetting()
                {
                    LayoutName = exportPath
                }))
                {
                    response.AppendError(Language.Translate(41736, new[] { exportPath }));
                    return response;
                }

                return SendEmailWithAttachment(report, exportPath, emailLayout);
            }
            catch (Exception ex)
            {
                response.AppendError(ex);
                return response;
            }
        }

        /// <summary>
        /// Sends the email with the PDF attachment to the configured recipient.
        /// </summary>
        private FunctionResponse SendEmailWithAttachment(ReportBase report, string filePath, Layout? emailLayout)
        {
            FunctionResponse response = new FunctionResponse(true);

            HtmlMailingEngine hme = new HtmlMailingEngine();

            EmailConfigurationProvider emailConfigProvider = new EmailConfigurationProvider();
            // Looked up only after the PDF has been exported. The same message (36265) is used
            // here and when sending fails.
            EmailConfiguration? emailConfiguration = emailConfigProvider.Get(_settings.SelectedEmail);
            if (emailConfiguration is null)
            {
                response.AppendError(Language.Translate(36265));

                return response;
            }

            hme.SetEmailConfiguration(emailConfiguration);

            // Process email layout
            Dictionary<object, EngineLayout> emailLayouts = Engine.Process(report, emailLayout);
            // Indexing throws KeyNotFoundException if the processing result has no entry for this
            // report. ExportAndSendReport's catch turns that into a failed response.
            MessageEntity messageEntity = new MessageEntity() { Layout = emailLayouts[report] };
            // Exactly one recipient is added, with no CC or BCC.
            messageEntity.AddRecipient(_settings.RecipientEmail, RecipientType.To);

            // Add PDF attachment
            messageEntity.AddFileAttachment(filePath);

            // A false result is reported as an error. Exceptions thrown by Send reach the caller's
            // catch instead.
            if (!hme.Send(messageEntity))
            {
                response.AppendError(Language.Translate(36265));

                return response;
            }


            return response;
        }
        #endregion
    }
}
