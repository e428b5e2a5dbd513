using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Sensitive data by level, as the POS (036) uses it: each field of a type has a level (1 to
    /// SensitiveData.MaxSensitiveLevel); a user sees the levels of its mask
    /// (UserBE.SensitiveDataLevel); a field of a level the user does not see is masked. With the
    /// entity type check, a customer's types can narrow the levels that apply to it
    /// (EntityTypes.SensitiveLevel; no levels set means all apply). Also the GDPR jobs on people
    /// (IPersonalDataHolder): their data shown or forgotten, their consent asked, answered and kept
    /// (EntityConsentments).
    /// </summary>
    public static partial class SensitiveDataManager
    {
        /// <summary>
        /// The levels mask of the current user (SystemSettings.CurrentUser); every level without a
        /// user (nothing is masked before a login).
        /// </summary>
        public static int CurrentUserSensitiveDataLevel
        {
            get
            {
                UserBE user = SystemSettings.CurrentUser;
                return user == null ? SensitiveData.MaxUserSensitiveLevel : user.SensitiveDataLevel;
            }
        }

        /// <summary>
        /// Loads the types' settings (the first time) and the people's consent; with reload, the
        /// settings are read again first (another terminal may have changed them).
        /// </summary>
        public static void Load(bool reload)
        {
            if (reload && _isLoaded)
            {
                foreach (SensitiveData data in _dictionary.Values)
                {
                    data.LoadSavedData();
                    data.VerifyLoadedData();
                }
            }
            Load();
            try
            {
                LoadConsentmentStatuses();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// The settings of every type with sensitive data (loaded first when they are not yet).
        /// </summary>
        public static List<SensitiveData> SensitiveDataTypes
        {
            get
            {
                Load();
                return _dictionary.Values.ToList();
            }
        }

        /// <summary>
        /// Saves the settings of every type and refreshes the masks bound to them.
        /// </summary>
        public static void SaveAll()
        {
            foreach (SensitiveData data in _dictionary.Values)
                data.Save(true);
        }

        /// <summary>
        /// Whether the field is masked for the current user: it has a level, the user's mask lacks
        /// it, and (with useEntityTypeLevels and a customer as value) the level applies to the
        /// customer's types.
        /// </summary>
        public static bool IsPropertySensitiveData(Type t, string prop, object value = null, bool useEntityTypeLevels = false)
        {
            if (t == null || string.IsNullOrEmpty(prop))
                return false;

            SensitiveData data = GetData(t);
            if (data == null)
                return false;

            int level = data.GetSensitiveLevel(prop);
            if (level <= 0)
                return false;

            int bit = SensitiveData.LevelBit(level);
            if (useEntityTypeLevels && value is Entity entity && entity.Types != null)
            {
                int typesMask = entity.Types.Values.Where(x => x != null).Aggregate(0, (mask, type) => mask | (int)type.SensitiveLevel);
                if (typesMask != 0 && (typesMask & bit) == 0)
                    return false;
            }

            return (CurrentUserSensitiveDataLevel & bit) == 0;
        }

        /// <summary>
        /// Everything the program keeps about the person: each field its type can hold as personal
        /// data (whether masked or not), with its caption and value; then its consent and answers.
        /// </summary>
        public static PersonalDataFile GetSensitiveDataToShow(object person)
        {
            var file = new PersonalDataFile();
            if (person == null)
                return file;

            if (person is IPersonalDataHolder holder)
                file.Title = holder.ContactName;

            SensitiveData data = GetData(person.GetType());
            Dictionary<string, string> fields = data != null ? data.GetAllPropsWithDescription() : new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> field in fields)
            {
                object value = ReadPath(person, field.Key);
                if (value != null && !(value is System.Collections.ICollection))
                    file.Add(field.Value, Convert.ToString(value));
            }

            if (person is IPersonalDataHolder consent)
            {
                file.Add("Consentment", consent.EntityConsentmentStatus.ToString());
                foreach (GDPREntityConsentmentResponse response in consent.Responses ?? new List<GDPREntityConsentmentResponse>())
                    file.Add("Response " + response.ResponseDate.ToString("yyyy-MM-dd HH:mm"), response.Answers.ToString());
            }
            return file;
        }

        /// <summary>A person no consent request can reach: without an e-mail and without a mobile number.</summary>
        public static bool HasAnyException(IPersonalDataHolder person)
        {
            return string.IsNullOrWhiteSpace(person.ContactEmail) && string.IsNullOrWhiteSpace(person.ContactMobilePhoneNumber);
        }

        /// <summary>
        /// The same for a list row: a row that holds no personal data has an exception only when
        /// noPersonalDataIsException.
        /// </summary>
        public static bool HasAnyException(object row, bool noPersonalDataIsException)
        {
            return row is IPersonalDataHolder person ? HasAnyException(person) : noPersonalDataIsException;
        }

        /// <summary>
        /// Forgets the person's personal data in memory (the caller saves it): every text field its
        /// type marks with a level is emptied, and its consent becomes "forgotten".
        /// </summary>
        public static void ClearSensitiveDataToForget(object person)
        {
            if (person == null)
                return;

            SensitiveData data = GetData(person.GetType());
            if (data != null)
            {
                foreach (string prop in data.SensitiveProps.Where(x => x.Value > 0).Select(x => x.Key))
                {
                    if (prop.Contains("."))
                        continue;
                    PropertyInfo info = person.GetType().GetProperty(prop, BindingFlags.Public | BindingFlags.Instance);
                    if (info != null && info.CanWrite && info.PropertyType == typeof(string))
                        info.SetValue(person, string.Empty, null);
                }
            }

            if (person is IPersonalDataHolder holder)
                holder.EntityConsentmentStatus = EntityConsentmentState.Forgetness;
        }

        /// <summary>
        /// The consent batch of this month (GDPRSettings.GenerateBatchId), made with the questions
        /// when it is not stored yet; null when it cannot be stored.
        /// </summary>
        public static string CreateNewConsentmentBatchId(Dictionary<int, string> questions, string description)
        {
            try
            {
                GDPRSettings settings = GlobalVars.GDPR ?? new GDPRSettings();
                string batchId = settings.GenerateBatchId();
                var batches = new GDPREntityConsentmentBatchProvider(Db.CurrentDatabase);
                if (!batches.Exists(batchId))
                {
                    var batch = new GDPREntityConsentmentBatch
                    {
                        BatchId = batchId,
                        CreationDate = DateTime.Now,
                        Description = description ?? string.Empty,
                        Questions = questions != null ? new Dictionary<int, string>(questions) : new Dictionary<int, string>()
                    };
                    if (!batches.Save(batch, true))
                        return null;
                }
                return batchId;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Stores the person's consent state (one row per person in EntityConsentments, by
        /// IPersonalDataHolder.EntityId) with the path of its latest answer. False on a database
        /// error.
        /// </summary>
        public static bool UpdateEntityConsentmentStatus(IPersonalDataHolder holder)
        {
            if (holder == null || string.IsNullOrEmpty(holder.EntityId))
                return false;

            try
            {
                DbUniversal db = Db.CurrentDatabase;
                GDPREntityConsentmentResponse latest = (holder.Responses ?? new List<GDPREntityConsentmentResponse>()).OrderByDescending(x => x.ResponseDate).FirstOrDefault();
                var parameters = new IDbDataParameter[]
                {
                    db.CreateParameter("@p_guid", holder.EntityId),
                    db.CreateParameter("@p_response", (int)holder.EntityConsentmentStatus),
                    db.CreateParameter("@p_path", latest != null ? (int)latest.Type : 0),
                    db.CreateParameter("@p_date", latest != null ? latest.ResponseDate : DateTime.Now)
                };
                if (db.GetDataRow("SELECT EntityGuid FROM EntityConsentments WHERE EntityGuid = @p_guid;", parameters) != null)
                    db.ExecuteCommand("UPDATE EntityConsentments SET Response = @p_response, ConsentmentPath = @p_path, ResponseDate = @p_date WHERE EntityGuid = @p_guid;", parameters);
                else
                    db.ExecuteCommand("INSERT INTO EntityConsentments (EntityGuid, Response, ConsentmentPath, ResponseDate) VALUES (@p_guid, @p_response, @p_path, @p_date);", parameters);
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// The stored consent of a person (Undefined when none is stored).
        /// </summary>
        public static EntityConsentmentState GetEntityConsentmentStatus(string entityId)
        {
            if (string.IsNullOrEmpty(entityId) || Db.CurrentDatabase == null)
                return EntityConsentmentState.Undefined;
            DataRow row = Db.CurrentDatabase.GetDataRow("SELECT Response FROM EntityConsentments WHERE EntityGuid = @p_guid;",
                new IDbDataParameter[] { Db.CurrentDatabase.CreateParameter("@p_guid", entityId) });
            return row == null || row.IsNull("Response") ? EntityConsentmentState.Undefined : (EntityConsentmentState)Convert.ToInt32(row["Response"]);
        }

        /// <summary>
        /// Puts the stored consent on the loaded customers and contacts.
        /// </summary>
        public static void LoadConsentmentStatuses()
        {
            if (Db.CurrentDatabase == null)
                return;

            DataTable table = Db.CurrentDatabase.GetDataTable("SELECT EntityGuid, Response FROM EntityConsentments;");
            var states = new Dictionary<string, EntityConsentmentState>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in (table ?? new DataTable()).Rows)
            {
                if (!row.IsNull("EntityGuid") && !row.IsNull("Response"))
                    states[row["EntityGuid"].ToString()] = (EntityConsentmentState)Convert.ToInt32(row["Response"]);
            }

            foreach (IPersonalDataHolder holder in PeopleInMemory())
            {
                holder.EntityConsentmentStatus = states.TryGetValue(holder.EntityId, out EntityConsentmentState state) ? state : EntityConsentmentState.Undefined;
            }
        }

        private static IEnumerable<IPersonalDataHolder> PeopleInMemory()
        {
            foreach (Entity entity in GlobalVars.GlobalListEntity ?? new List<Entity>())
                yield return entity;
            foreach (EntityContactsBE contact in GlobalVars.GlobalListAllEntityContacts ?? new List<EntityContactsBE>())
                yield return contact;
        }

        /// <summary>
        /// Asks each person with an e-mail for its consent by e-mail (the questions of the current
        /// batch, to be answered to the business), through the e-mail settings of mailings. A person
        /// asked becomes "sent, not answered". True when every person with an address was sent to.
        /// </summary>
        public static bool SendConsentmentEmails(List<IPersonalDataHolder> people)
        {
            List<IPersonalDataHolder> withEmail = (people ?? new List<IPersonalDataHolder>()).Where(x => x != null && !string.IsNullOrWhiteSpace(x.ContactEmail)).ToList();
            if (withEmail.Count == 0)
                return false;

            GDPRSettings settings = GlobalVars.GDPR ?? new GDPRSettings();
            string subject = string.IsNullOrEmpty(settings.BusinessName) ? "Consent" : settings.BusinessName;
            bool all = true;
            try
            {
                var mailing = new HtmlMailingEngine(FunctionsMailling.Mailing);
                foreach (IPersonalDataHolder person in withEmail)
                {
                    var message = new MessageEntity
                    {
                        Entity = person,
                        Layout = new EngineLayout(subject, ConsentText(settings, person, "<br/>"), true)
                    };
                    message.AddRecipient(person.ContactEmail, RecipientType.To);
                    if (mailing.Send(message))
                        MarkAsked(person);
                    else
                        all = false;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
            return all;
        }

        /// <summary>
        /// Asks each person with a mobile phone for its consent by text message (the SMS account of
        /// the installation). A person asked becomes "sent, not answered". True when every person
        /// with a number was sent to.
        /// </summary>
        public static bool SendConsentmentTextMessage(List<IPersonalDataHolder> people)
        {
            List<IPersonalDataHolder> withPhone = (people ?? new List<IPersonalDataHolder>()).Where(x => x != null && !string.IsNullOrWhiteSpace(x.ContactMobilePhoneNumber)).ToList();
            if (withPhone.Count == 0)
                return false;

            GDPRSettings settings = GlobalVars.GDPR ?? new GDPRSettings();
            bool all = true;
            try
            {
                var sms = new RalnoRa.Business.SMS.SmsManager();
                foreach (IPersonalDataHolder person in withPhone)
                {
                    var text = new QuameVel { MessageText = ConsentText(settings, person, "\n"), PhoneNumbers = new List<string> { person.ContactMobilePhoneNumber } };
                    SmsSendResponse response = sms.SendSms(text);
                    if (response != null && response.Success)
                        MarkAsked(person);
                    else
                        all = false;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
            return all;
        }

        /// <summary>
        /// The consent request by text message; the program keeps no consent page of its own, so
        /// the message carries the questions themselves (as SendConsentmentTextMessage).
        /// </summary>
        public static bool SendLinkTextMessage(List<IPersonalDataHolder> people)
        {
            return SendConsentmentTextMessage(people);
        }

        /// <summary>
        /// Brings the people's consent up to their stored answers (GDPRConsentmentResponses): a
        /// person whose latest answer agrees to any question is "agreed", to none "refused"; each
        /// change is stored. True when the answers could be read.
        /// </summary>
        public static bool SyncEntityResponse()
        {
            try
            {
                var responses = new GDPREntityConsentmentResponseProvider(Db.CurrentDatabase);
                foreach (IPersonalDataHolder person in PeopleInMemory())
                {
                    if (person.EntityConsentmentStatus == EntityConsentmentState.Forgetness)
                        continue;
                    List<GDPREntityConsentmentResponse> answers = responses.GetByEntity(person.EntityId);
                    if (answers.Count == 0)
                        continue;

                    person.Responses = answers;
                    EntityConsentmentState state = answers[0].Answers != 0 ? EntityConsentmentState.Agreed : EntityConsentmentState.Refused;
                    if (state != person.EntityConsentmentStatus)
                    {
                        person.EntityConsentmentStatus = state;
                        UpdateEntityConsentmentStatus(person);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        private static void MarkAsked(IPersonalDataHolder person)
        {
            if (person.EntityConsentmentStatus == EntityConsentmentState.Undefined)
            {
                person.EntityConsentmentStatus = EntityConsentmentState.Sended;
                UpdateEntityConsentmentStatus(person);
            }
        }

        private static string ConsentText(GDPRSettings settings, IPersonalDataHolder person, string newLine)
        {
            var text = new StringBuilder();
            text.Append(person.ContactName).Append(',').Append(newLine);
            foreach (KeyValuePair<int, string> question in settings.Questions ?? new Dictionary<int, string>())
                text.Append("- ").Append(question.Value).Append(newLine);
            if (!string.IsNullOrEmpty(settings.FooterMessage))
                text.Append(settings.FooterMessage);
            return text.ToString();
        }

        private static object ReadPath(object source, string path)
        {
            object current = source;
            foreach (string part in path.Split('.'))
            {
                if (current == null)
                    return null;
                PropertyInfo info = current.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (info == null || info.GetIndexParameters().Length > 0)
                    return null;
                try
                {
                    current = info.GetValue(current, null);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return current;
        }
    }
}
