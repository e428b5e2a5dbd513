/*
 * Holds SMS gateway settings (sender name, password, password hash and delivery-report mode) and
 * turns them to and from JSON to satisfy IConfig. Serialize writes every public property, so the
 * JSON also carries Id and the resolved SecondaryId. Deserialize reads that JSON into a temporary
 * instance and copies only the four settings onto this one.
 */
namespace RalnoRa.Entities.SMS
{
    using Newtonsoft.Json;
    using System;
    using RalnoRa.Utils;

    /// <summary>
    /// Stored as JSON under the fixed Id "SMS_APIKey", with SecondaryId taken from SolroMex.Number.
    /// </summary>
    public class SmsConfig : IConfig
    {

        public SmsConfig()
        {
        }

        #region attributes

        private string _alfaSender;

        private string _passwordHash;

        private SmsDeliveryReport _reportMode;

        private string _password;

        #endregion
        #region properties

        public string AlfaSender
        {
            get { return this._alfaSender; }
            set { this._alfaSender = value; }
        }

        public string PasswordHash
        {
            get { return this._passwordHash; }
            set { this._passwordHash = value; }
        }

        public SmsDeliveryReport ReportMode
        {
            get { return this._reportMode; }
            set { this._reportMode = value; }
        }

        public string Password
        {
            get { return this._password; }
            set { this._password = value; }
        }
        #endregion

        public string Id { get { return "SMS_APIKey"; } }

        /// <summary>
        /// Null until set, so SecondaryId falls back to SolroMex.Number on each read rather than to
        /// a value fixed at construction.
        /// </summary>
        private string _secondaryId;

        /// <summary>The licence number the settings are kept under; this licence's unless set.</summary>
        public string SecondaryId { get { return _secondaryId ?? SolroMex.Number; } set { _secondaryId = value; } }

        /// <summary>
        /// Shallow copy; every field is a string or an enum, so assigning new values on the copy
        /// leaves the original untouched.
        /// </summary>
        public SmsConfig Clone()
        {
            return (SmsConfig)MemberwiseClone();
        }

        public string Serialize()
        {
            if (this == null)
                return "";
            else
                return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                // Malformed or null input throws here, and a null result throws on the next line;
                // each case reaches the catch and returns false before any field of this instance
                // changes.
                var config = JsonConvert.DeserializeObject<SmsConfig>(objectString);

                // Id is read-only and SecondaryId is not copied, so this instance keeps its own
                // key values.
                this.PasswordHash = config.PasswordHash;
                this.AlfaSender = config.AlfaSender;
                this.ReportMode = config.ReportMode;
                this.Password = config.Password;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
