using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Business.SMS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Model
{
    /// <summary>
    /// Scheduled task that greets the entities (and, when asked, their contacts) whose birthday is
    /// the run's day plus the notice days: each one gets the e-mail layout at the chosen addresses
    /// and the SMS layout at the chosen phones, filled with its data (an EntityContactsBE).
    /// </summary>
    public class BirthdayTask : ScheduledTask
    {
        private readonly BirthdayTaskSettings _settings;

        public BirthdayTask() : base()
        {
        }

        public BirthdayTask(IConfig settings) : base(settings)
        {
            _settings = (BirthdayTaskSettings)settings;
        }

        public override Guid TaskSchedulerId => TaskSchedulerBirthdays.SchedulerId;

        public override ScheduledTask Clone()
        {
            var settings = new BirthdayTaskSettings();
            settings.Deserialize(_settings.Serialize());
            var task = new BirthdayTask(settings);
            task.CopyFrom(this);
            return task;
        }

        public override FunctionResponse Execute(DateTime executionContextDate)
        {
            var response = new FunctionResponse(true);
            DateTime day = executionContextDate.Date.AddDays(_settings.NotificationAdvanceDays);
            var layouts = new LayoutProvider();
            Layout emailLayout = _settings.SendEmail ? layouts.Get(_settings.EmailLayoutId) : null;
            Layout smsLayout = _settings.SendSms ? layouts.Get(_settings.SmsLayoutId) : null;
            HtmlMailingEngine mailing = null;
            if (emailLayout != null)
            {
                mailing = new HtmlMailingEngine();
                if (!mailing.SetEmailConfiguration(new EmailConfigurationProvider().Get(_settings.EmailAccountId)))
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

            foreach (var person in GetBirthdays(day))
            {
                EntityContactsBE contact = person.Item1;
                string[] emails = Recipients(person.Item2, _settings.UseContactMail, contact.Email1, _settings.UseGeneralMail, contact.Email2, _settings.UseSecondaryMail);
                if (mailing != null && emails.Length > 0)
                {
                    EngineLayout layout = Engine.Process(contact, emailLayout).Values.FirstOrDefault();
                    if (layout != null && !mailing.Send(layout, emails))
                        response.AppendError(contact.Name + ": " + string.Join(" ", mailing.GetLog()));
                }

                string[] phones = Recipients(person.Item3, _settings.UseContactPhone, contact.MobilePhone1, _settings.UseMobilePhone1, contact.MobilePhone2, _settings.UseMobilePhone2);
                if (sms != null && phones.Length > 0)
                {
                    EngineLayout layout = Engine.Process(contact, smsLayout).Values.FirstOrDefault();
                    if (layout != null)
                    {
                        SmsSendResponse sent = sms.SendSms(new QuameVel { AlfaSender = GlobalVars.GlobalSMSConfig?.AlfaSender, MessageText = layout.Content, PhoneNumbers = phones.ToList() });
                        if (sent == null || !sent.Success)
                            response.AppendError(contact.Name + ": " + sent?.GetErrorMessage());
                    }
                }
            }

            response.Success = response.ErrorList == null || response.ErrorList.Count == 0;
            return response;
        }

        /// <summary>The values whose use is on (value, use, value, use...), once each.</summary>
        private static string[] Recipients(params object[] valueAndUse)
        {
            var list = new List<string>();
            for (int i = 0; i + 1 < valueAndUse.Length; i += 2)
            {
                if (valueAndUse[i] is string value && !string.IsNullOrWhiteSpace(value) && (bool)valueAndUse[i + 1])
                    list.Add(value.Trim());
            }
            return list.Distinct().ToArray();
        }

        /// <summary>
        /// Who is born on the day's month and day: the active entities of the chosen type, and their
        /// contacts when asked; each with its contact address and contact phone.
        /// </summary>
        private List<Tuple<EntityContactsBE, string, string>> GetBirthdays(DateTime day)
        {
            DbUniversal db = Db.CurrentDatabase;
            var people = new List<Tuple<EntityContactsBE, string, string>>();
            DataTable entities = db.GetDataTable("SELECT KeyId, Name, DateOfBirth, ContactEmail, ContactPhone, Email1, Email2, MobilePhone1, MobilePhone2 FROM Entities " +
                "WHERE DateOfBirth IS NOT NULL AND (Inactive IS NULL OR Inactive = 0) AND (@p_type = -1 OR EntityType = @p_type)",
                db.CreateParameter("@p_type", _settings.EntityTypes));
            var keys = new List<string>();
            foreach (DataRow row in entities.Rows)
            {
                keys.Add(row["KeyId"].ToString());
                DateTime born = Convert.ToDateTime(row["DateOfBirth"]);
                if (born.Month != day.Month || born.Day != day.Day)
                    continue;
                var contact = new EntityContactsBE
                {
                    EntityKeyId = row["KeyId"].ToString(),
                    Name = row["Name"].ToString(),
                    BirthDate = born,
                    Email1 = row["Email1"].ToString(),
                    Email2 = row["Email2"].ToString(),
                    MobilePhone1 = row["MobilePhone1"].ToString(),
                    MobilePhone2 = row["MobilePhone2"].ToString()
                };
                people.Add(Tuple.Create(contact, row["ContactEmail"].ToString(), row["ContactPhone"].ToString()));
            }

            if (_settings.IncludeExtraContacts)
            {
                var contacts = new EntityContactsProvider(db);
                foreach (string key in keys)
                {
                    foreach (EntityContactsBE contact in contacts.GetEntityContactsByEntityKeyId(key))
                    {
                        if (contact.BirthDate.Month == day.Month && contact.BirthDate.Day == day.Day && contact.BirthDate.Year > 1)
                            people.Add(Tuple.Create(contact, contact.Email3, contact.Phone1));
                    }
                }
            }
            return people;
        }
    }
}
