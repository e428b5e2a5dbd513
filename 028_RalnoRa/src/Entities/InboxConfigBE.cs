/*
 * A config record that holds one inbox on/off flag under the fixed Id INBOXCONFIG and an empty
 * SecondaryId, moved to and from JSON with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class InboxConfigBE : IConfig
    {
        #region IConfig Members

        private bool _activateInbox;

        public string Id
        {
            get { return "INBOXCONFIG"; }
        }

        public string SecondaryId
        {
            get { return ""; }
        }

        public bool ActivateInbox
        {
            get { return _activateInbox; }
            set { _activateInbox = value; }
        }

        public InboxConfigBE()
        {
        }

        public InboxConfigBE(bool activate)
        {
            ActivateInbox = activate;
        }

         #endregion

        public string Serialize()
        {
            // Writes the public properties as JSON, including the fixed Id and SecondaryId next to
            // ActivateInbox.
            return this != null ? JsonConvert.SerializeObject(this) : "";
        }

        /// <summary>
        /// Copies only ActivateInbox from the parsed object into this instance. Bad JSON, or text
        /// that parses to null, returns false and leaves the current value unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            InboxConfigBE result;
            try
            {
                result = JsonConvert.DeserializeObject<InboxConfigBE>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (result != null)
            {
                ActivateInbox = result.ActivateInbox;
                return true;
            }
            return false;
        }

    }
}
