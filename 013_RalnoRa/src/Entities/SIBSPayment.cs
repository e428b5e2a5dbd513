using System;
using Newtonsoft.Json;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The company's SIBS payments connection (card, MB WAY and Multibanco references through the
    /// SIBS gateway): the account the application registered (Name/Password, the main account,
    /// the session Token and RowKey), the gateway credentials (ClientId, TerminalId, SibsToken,
    /// SecretKey, Entity) and the webhook the payments are reported to. Stored as JSON through
    /// IConfig; the card flags only steer the set-up screens.
    /// </summary>
    public class SIBSPayment : SmartConnection, IConfig
    {
        public string Name { get; set; }

        public string Password { get; set; }

        /// <summary>The main (company) account the user account hangs from.</summary>
        public string MainName { get; set; }

        public string MainPassword { get; set; }

        /// <summary>Session token of the logged account; empty when logged out.</summary>
        public string Token { get; set; }

        /// <summary>The account's id at the service.</summary>
        public string RowKey { get; set; }

        public string Vat { get; set; }

        public string Nif { get; set; }

        public string ClientId { get; set; }

        public string TerminalId { get; set; }

        /// <summary>The gateway's bearer token.</summary>
        public string SibsToken { get; set; }

        public string SecretKey { get; set; }

        /// <summary>Multibanco entity the references are issued under.</summary>
        public string Entity { get; set; }

        public string WebhookUserId { get; set; }

        /// <summary>Address the gateway posts payment notifications to.</summary>
        public string EndPointWebhook { get; set; }

        public bool IsMBWayActive { get; set; }

        /// <summary>Days a Multibanco reference stays payable.</summary>
        public int MinimumExpirationDays { get; set; } = 1;

        /// <summary>An account is linked: its access token was kept (the SIBS wizard's SaveConfiguration).</summary>
        [JsonIgnore] public bool HasConfiguration => !string.IsNullOrEmpty(Token);

        [JsonIgnore] public bool LoginCard { get; set; }
        [JsonIgnore] public bool ConfigurationCard { get; set; }
        [JsonIgnore] public bool ResetPassword { get; set; }
        [JsonIgnore] public bool RegistrationCard { get; set; }
        [JsonIgnore] public bool ForgotPassword { get; set; }
        [JsonIgnore] public bool LoginCardEdit { get; set; }
        [JsonIgnore] public bool SettingCardEdit { get; set; }
        [JsonIgnore] public bool IsUpdateSettings { get; set; }

        [JsonIgnore]
        public string Id => "SIBSPayment";

        [JsonIgnore]
        public string IConfigId => Id;

        [JsonIgnore]
        public string SecondaryId => string.Empty;

        [JsonIgnore]
        public override SmartConnectionType Type { get => SmartConnectionType.SIBS; set { } }

        [JsonIgnore]
        public override string CredentialDescription => Name;

        [JsonIgnore]
        public override string CredentialExtraDescription => string.IsNullOrEmpty(TerminalId) ? Name : Name + " (" + TerminalId + ")";

        public override bool Active { get; set; }

        /// <summary>Loads the stored settings onto this instance; false when there are none.</summary>
        public bool Fill()
        {
            return new ConfigProvider().Get(this);
        }

        public string Serialize() => JsonConvert.SerializeObject(this);

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrWhiteSpace(objectString))
                return false;
            SIBSPayment stored;
            try
            {
                stored = JsonConvert.DeserializeObject<SIBSPayment>(objectString);
            }
            catch (JsonException)
            {
                return false;
            }
            if (stored == null)
                return false;
            CopyFrom(stored);
            return true;
        }

        private void CopyFrom(SIBSPayment other)
        {
            Name = other.Name;
            Password = other.Password;
            MainName = other.MainName;
            MainPassword = other.MainPassword;
            Token = other.Token;
            RowKey = other.RowKey;
            Vat = other.Vat;
            Nif = other.Nif;
            ClientId = other.ClientId;
            TerminalId = other.TerminalId;
            SibsToken = other.SibsToken;
            SecretKey = other.SecretKey;
            Entity = other.Entity;
            WebhookUserId = other.WebhookUserId;
            EndPointWebhook = other.EndPointWebhook;
            IsMBWayActive = other.IsMBWayActive;
            MinimumExpirationDays = other.MinimumExpirationDays;
            Active = other.Active;
        }

        public override SmartConnection Clone()
        {
            var copy = new SIBSPayment();
            copy.CopyFrom(this);
            return copy;
        }

        public override bool IsEqual(object obj)
        {
            var other = obj as SIBSPayment;
            return other != null && other.Name == Name && other.ClientId == ClientId && other.TerminalId == TerminalId
                && other.SibsToken == SibsToken && other.SecretKey == SecretKey && other.Entity == Entity
                && other.WebhookUserId == WebhookUserId && other.IsMBWayActive == IsMBWayActive && other.Active == Active;
        }
    }
}
