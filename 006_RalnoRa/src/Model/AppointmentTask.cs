using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Business.SMS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Model
{
    /// <summary>
    /// Scheduled task that reminds the entities of their appointments (of the chosen category and
    /// status) the chosen time before they start. A run reminds the appointments whose reminder
    /// time falls after the previous run's slot (one interval of a recurrent task, else one day)
    /// and up to its own, so each appointment is reminded once: by the e-mail layout at the
    /// entity's chosen addresses and the SMS layout at its chosen phones, filled with the
    /// appointment (AppointmentData, the appointments report's row).
    /// </summary>
    public class AppointmentTask : ScheduledTask
    {
        private readonly AppointmentReminderSettings _settings;

        public AppointmentTask() : base()
        {
        }

        public AppointmentTask(IConfig settings) : base(settings)
        {
            _settings = (AppointmentReminderSettings)settings;
        }

        public override Guid TaskSchedulerId => TaskAppointmentReminder.SchedulerId;

        public override ScheduledTask Clone()
        {
            var settings = new AppointmentReminderSettings();
            settings.Deserialize(_settings.Serialize());
            var task = new AppointmentTask(settings);
            task.CopyFrom(this);
            return task;
        }

        public override FunctionResponse Execute(DateTime executionContextDate)
        {
            var response = new FunctionResponse(true);
            TimeSpan advance = RalnoRa.Model.NotifyOption.ToTimeSpan(_settings.NotificationDeadline, _settings.NotificationInterval);
            TimeSpan period = Frequency == Frequency.Recurrent && MinutesInterval > 0 ? TimeSpan.FromMinutes(MinutesInterval) : TimeSpan.FromDays(1);
            var layouts = new LayoutProvider();
            Layout emailLayout = _settings.IsEmailNotificationEnabled ? layouts.Get(_settings.LayoutHtmlId) : null;
            Layout smsLayout = _settings.IsSmsNotificationEnabled ? layouts.Get(_settings.LayoutSMSId) : null;
            HtmlMailingEngine mailing = null;
            if (emailLayout != null)
            {
                mailing = new HtmlMailingEngine();
                if (!mailing.SetEmailConfiguration(new EmailConfigurationProvider().Get(_settings.SelectedEmail)))
                {
                    response.AppendError(Localization.Language.Translate(46326));
                    mailing = null;
                }
            }
            SmsManager sms = smsLayout != null ? new SmsManager() : null;
            if (sms != null && !sms.CheckAccount())
            {
                response.AppendError(Localization.Language.Translate(41630));
                sms = null;
            }

            DbUniversal db = Db.CurrentDatabase;
            DataTable appointments = db.GetDataTable("SELECT a.EntityKeyID, e.Name, a.Subject, a.StartTime, a.EndTime, c.DisplayName AS Category, s.DisplayName AS Status, " +
                "e.ContactEmail, e.Email1, e.Email2, e.ContactPhone, e.MobilePhone1, e.MobilePhone2 FROM Appointment a INNER JOIN Entities e ON e.KeyId = a.EntityKeyID " +
                "LEFT JOIN scheduler_crm_categories c ON c.SchedulerId = a.Label LEFT JOIN scheduler_crm_statuses s ON s.SchedulerId = a.Status " +
                "WHERE a.Label = @p_category AND a.Status = @p_status AND a.StartTime > @p_from AND a.StartTime <= @p_to",
                db.CreateParameter("@p_category", _settings.AppointmentCategory), db.CreateParameter("@p_status", _settings.AppointmentStatus),
                db.CreateParameter("@p_from", executionContextDate - period + advance), db.CreateParameter("@p_to", executionContextDate + advance));
            foreach (DataRow row in appointments.Rows)
            {
                var appointment = new AppointmentData
                {
                    EntityKeyId = row["EntityKeyID"].ToString(),
                    EntityName = row["Name"].ToString(),
                    Subject = row["Subject"].ToString(),
                    StartTime = Convert.ToDateTime(row["StartTime"]),
                    EndTime = row.IsNull("EndTime") ? DateTime.MinValue : Convert.ToDateTime(row["EndTime"]),
                    Category = row["Category"].ToString(),
                    Status = row["Status"].ToString()
                };
                string[] emails = Recipients(row, "ContactEmail", _settings.IsContactEmailEnabled, "Email1", _settings.IsFirstEmailEnabled, "Email2", _settings.IsSecondEmailEnabled);
                if (mailing != null && emails.Length > 0)
                {
                    EngineLayout layout = Engine.Process(appointment, emailLayout).Values.FirstOrDefault();
                    if (layout != null && !mailing.Send(layout, emails))
                        response.AppendError(appointment.EntityName + ": " + string.Join(" ", mailing.GetLog()));
                }

                string[] phones = Recipients(row, "ContactPhone", _settings.IsContactPhoneEnabled, "MobilePhone1", _settings.IsFirstMobilPhoneEnabled, "MobilePhone2", _settings.IsSecondMobilPhoneEnabled);
                if (sms != null && phones.Length > 0)
                {
                    EngineLayout layout = Engine.Process(appointment, smsLayout).Values.FirstOrDefault();
                    if (layout != null)
                    {
                        SmsSendResponse sent = sms.SendSms(new QuameVel { AlfaSender = GlobalVars.GlobalSMSConfig?.AlfaSender, MessageText = layout.Content, PhoneNumbers = phones.ToList() });
                        if (sent == null || !sent.Success)
                            response.AppendError(appointment.EntityName + ": " + sent?.GetErrorMessage());
                    }
                }
            }

            response.Success = response.ErrorList == null || response.ErrorList.Count == 0;
            return response;
        }

        /// <summary>The row's columns whose use is on (column, use, column, use...), once each.</summary>
        private static string[] Recipients(DataRow row, params object[] columnAndUse)
        {
            var list = new List<string>();
            for (int i = 0; i + 1 < columnAndUse.Length; i += 2)
            {
                string value = row[(string)columnAndUse[i]].ToString();
                if (!string.IsNullOrWhiteSpace(value) && (bool)columnAndUse[i + 1])
                    list.Add(value.Trim());
            }
            return list.Distinct().ToArray();
        }
    }
}
