/*
 * Runs as a scheduled job that emails due-notice documents, with PDF export, to customers in a
 * configured key range, looking back AnalysisDays from the moment it runs. Clone rebuilds the
 * settings object field by field and then copies the base task state. Execute builds the sending
 * helper, picks the HTML layout named in the settings, runs the helper's validations and stops at
 * the first failure. Otherwise it assembles the mailing arguments, gives the engine the chosen
 * email account configuration and sends. Any exception is logged and returned as an error in the
 * response instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Model
{
    public class DueNoticesTask : ScheduledTask
    {
        /// <summary>
        /// Set only by the settings constructor; the parameterless constructor leaves it null, and
        /// both Clone and Execute read it.
        /// </summary>
        private readonly DueNoticesTaskSettings _settings;
        public DueNoticesTask() { }
        public DueNoticesTask(IConfig settings) : base(settings)
        {
            // The cast throws InvalidCastException for any other IConfig type; a null settings
            // passes the cast.
            _settings = (DueNoticesTaskSettings)settings;
        }
        public override Guid TaskSchedulerId => TaskSchedulerDueNotices.SchedulerId;
        public override ScheduledTask Clone()
        {
            DueNoticesTask temp = new DueNoticesTask(new DueNoticesTaskSettings
            {
                InitialCustomerKeyId = _settings.InitialCustomerKeyId,
                FinalCustomerKeyId = _settings.FinalCustomerKeyId,
                GenerateMBreference = _settings.GenerateMBreference,
                OnlyIncludeWithDueValues = _settings.OnlyIncludeWithDueValues,
                SendCustomerExtract = _settings.SendCustomerExtract,
                SendLiquidationWarning = _settings.SendLiquidationWarning,
                AnalysisDays = _settings.AnalysisDays,
                IdSelectedLayout = _settings.IdSelectedLayout,
                ContactEmail = _settings.ContactEmail,
                GeneralEmail = _settings.GeneralEmail,
                SecondaryEmail = _settings.SecondaryEmail,
                ConfiguredEmail = _settings.ConfiguredEmail
            });

            // The settings copy above holds only the due-notice fields; CopyFrom brings over the
            // state kept by the ScheduledTask base.
            temp.CopyFrom(this);

            return temp;
        }
        public override FunctionResponse Execute(DateTime executionContextDate)
        {
            FunctionResponse response = new FunctionResponse(true);

            // The window ends at the current clock time, e.g. AnalysisDays 30 run on the 31st at
            // 10:00 starts on the 1st at 10:00.
            DateTime startDate = DateTime.Now.AddDays(-_settings.AnalysisDays);

            try
            {
                HelperSendDueNotices helperSendDueNotices = new HelperSendDueNotices
                {
                    ExportPdf = true,
                    StartDate = startDate,
                    EndDate = DateTime.Now,
                    ExportDirectory = TaskSchedulerManager.GetServiceTempPath(),
                    GenerateMBReference = _settings.GenerateMBreference,
                    ConfiguredEmailId = _settings.ConfiguredEmail
                };

                // Layouts from both report layout paths are pooled, so the stored IdSelectedLayout
                // may point at either kind; a Guid that matches none gives a null layout.
                var listLayouts = new List<Layout>();
                LayoutProvider layoutProvider = new LayoutProvider();
                listLayouts.AddRange(layoutProvider.GetLayoutsForPath(typeof(CustomerAccountReport).GetReportsLayoutPath(), LayoutTypes.Html));
                listLayouts.AddRange(layoutProvider.GetLayoutsForPath(typeof(CustomerDueDocumentsData).GetReportsLayoutPath(), LayoutTypes.Html));
                Layout layout = new ObservableCollection<Layout>(listLayouts).FirstOrDefault(x => x.Guid == _settings.IdSelectedLayout);

                // The range check result replaces the initial response and the sending check is
                // merged into it, so both are evaluated before the early return below.
                response = helperSendDueNotices.CommonValidations(_settings.InitialCustomerKeyId, _settings.FinalCustomerKeyId);
                response.Merge(helperSendDueNotices.ValidateSending(_settings.SendCustomerExtract, _settings.SendLiquidationWarning, layout, _settings.ConfiguredEmail));

                if (!response.Success)
                {
                    return response;
                }

                // Flags are combined bitwise, e.g. ContactEmail and SecondaryEmail both on give
                // ContactEmail | Email2; with none on the value stays 0.
                Utils.SendEmailContacts contactEmailsToSend = 0;
                if (_settings.ContactEmail)
                {
                    contactEmailsToSend |= Utils.SendEmailContacts.ContactEmail;
                }
                if (_settings.GeneralEmail)
                {
                    contactEmailsToSend |= Utils.SendEmailContacts.Email1;
                }
                if (_settings.SecondaryEmail)
                {
                    contactEmailsToSend |= Utils.SendEmailContacts.Email2;
                }

                CustomerMailingViewModel.CustomerMalingProcessArgs args = new CustomerMailingViewModel.CustomerMalingProcessArgs
                {
                    SendEmails = true,
                    ExportPdfs = true,
                    Engine = new HtmlMailingEngine(),
                    SelectedLayout = layout,
                    InitialCustomerKeyId = _settings.InitialCustomerKeyId ?? string.Empty,
                    FinalCustomerKeyId = _settings.FinalCustomerKeyId,
                    StartDate = startDate,
                    EndDate = DateTime.Now,
                    SendCustomerExtract = _settings.SendCustomerExtract,
                    SendLiquidationWarning = _settings.SendLiquidationWarning,
                    GenerateMBreference = _settings.GenerateMBreference,
                    OnlyIncludeWithDueValues = _settings.OnlyIncludeWithDueValues,
                    Contacts = contactEmailsToSend,
                    ExporDirectory = TaskSchedulerManager.GetServiceTempPath()
                };
                // The engine needs the email account loaded from ConfiguredEmail before
                // SendExecute uses it.
                args.Engine.SetEmailConfiguration(GetEmailConfiguration(_settings.ConfiguredEmail));

                helperSendDueNotices.SendExecute(args);

                response.Success = true;

                return response;
            }
            catch (Exception ex)
            {
                // Only the message text is logged and returned; the stack trace is not kept.
                Log.Write(ex.Message);
                response.AppendError(ex.Message);

                return response;
            }
        }
        private static EmailConfiguration GetEmailConfiguration(Guid emailConfigurationId)
        {
            EmailConfigurationProvider emailConfigurationProvider = new EmailConfigurationProvider();
            return emailConfigurationProvider.Get(emailConfigurationId);
        }
    }
}
