using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Model
{
    /// <summary>
    /// Settings of the birthday greetings (BirthdayTask, form of TaskSchedulerBirthdays): whose
    /// birthdays (the entity type, -1 for every type, and how many days ahead), the e-mail sent
    /// (account, HTML layout, which of the entity's addresses) and the SMS sent (SMS layout, which
    /// of its phones), and whether the entities' contacts born that day are greeted too.
    /// </summary>
    public class BirthdayTaskSettings : IConfig
    {
        public string Id => "BirthdayTaskSettings";

        public string SecondaryId => string.Empty;

        public int EntityTypes { get; set; }

        public int NotificationAdvanceDays { get; set; }

        public bool SendEmail { get; set; }

        public Guid EmailAccountId { get; set; }

        public Guid EmailLayoutId { get; set; }

        public bool UseContactMail { get; set; }

        public bool UseGeneralMail { get; set; }

        public bool UseSecondaryMail { get; set; }

        public bool SendSms { get; set; }

        public Guid SmsLayoutId { get; set; }

        public bool UseContactPhone { get; set; }

        public bool UseMobilePhone1 { get; set; }

        public bool UseMobilePhone2 { get; set; }

        public bool IncludeExtraContacts { get; set; }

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
