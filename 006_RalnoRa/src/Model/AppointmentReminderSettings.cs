using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Model
{
    /// <summary>
    /// Settings of the appointment reminders (AppointmentTask, form of TaskAppointmentReminder):
    /// the scheduler's category and status of the appointments, how long before them the reminder
    /// goes (NotificationInterval units of the NotifyOption NotificationDeadline), the e-mail sent
    /// (account, HTML layout, which of the entity's addresses) and the SMS sent (layout, phones).
    /// </summary>
    public class AppointmentReminderSettings : IConfig
    {
        public string Id => "AppointmentReminderSettings";

        public string SecondaryId => string.Empty;

        public int AppointmentCategory { get; set; }

        public int AppointmentStatus { get; set; }

        public int NotificationDeadline { get; set; }

        public int NotificationInterval { get; set; }

        public bool IsEmailNotificationEnabled { get; set; }

        public Guid SelectedEmail { get; set; }

        public Guid LayoutHtmlId { get; set; }

        public bool IsContactEmailEnabled { get; set; }

        public bool IsFirstEmailEnabled { get; set; }

        public bool IsSecondEmailEnabled { get; set; }

        public bool IsSmsNotificationEnabled { get; set; }

        public Guid LayoutSMSId { get; set; }

        public bool IsContactPhoneEnabled { get; set; }

        public bool IsFirstMobilPhoneEnabled { get; set; }

        public bool IsSecondMobilPhoneEnabled { get; set; }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
