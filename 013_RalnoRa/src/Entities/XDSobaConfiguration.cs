/*
 * Holds the XDSoba connection settings as a SmartConnection that is also stored as an IConfig JSON
 * string. Serialize writes the object with Newtonsoft and skips the JsonIgnore members.
 * Deserialize reads JSON into a temporary instance and copies it over this one through CopyFrom,
 * which uses the same set of fields that IsEqual compares. Id and IConfigId hold the same string,
 * which XDSobaConfigurationProvider uses to find the single stored entry.
 */
using Newtonsoft.Json;
using RalnoRa.DataSync.Syncers;
using System;

namespace RalnoRa.Entities
{
    [DataSyncProvider(typeof(XDSobaSettingsSynchronizer))]
    public class XDSobaConfiguration : SmartConnection, IConfig
    {
        public XDSobaConfiguration()
        {
        }

        public XDSobaConfiguration(bool isNew)
        {
            IsNew = isNew;
        }

        /// <summary>
        /// Runtime flag only. It is never serialized, and a Deserialize that reads a model clears
        /// it.
        /// </summary>
        [JsonIgnore]
        public bool IsNew { get; set; }

        public string TenantId { get; set; } = string.Empty;

        public string TenantName { get; set; } = string.Empty;

        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public int Terminal { get; set; } = 1;

        public bool AutoAcceptOrders { get; set; } = true;

        public bool PlayAlertSoundOnNewOrder { get; set; } = false;

        public string Id => "XDSobaConfiguration";

        /// <summary>
        /// Empty, so there is one XDSoba configuration per Id and no per-terminal key.
        /// </summary>
        public string SecondaryId => string.Empty;

        public bool Deserialize(string objectString)
        {
            try
            {
                XDSobaConfiguration serializedModel = JsonConvert.DeserializeObject<XDSobaConfiguration>(objectString);

                if (serializedModel != null)
                {
                    CopyFrom(serializedModel);
                    IsNew = false;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Copies all relevant properties from another instance.
        /// </summary>
        public void CopyFrom(XDSobaConfiguration temp)
        {
            TenantId = temp.TenantId;
            TenantName = temp.TenantName;
            Username = temp.Username;
            Password = temp.Password;
            Terminal = temp.Terminal;
            PlayAlertSoundOnNewOrder = temp.PlayAlertSoundOnNewOrder;
            AutoAcceptOrders = temp.AutoAcceptOrders;
            Active = temp.Active;
        }

        public string Serialize() => JsonConvert.SerializeObject(this);

        [JsonIgnore]
        public override SmartConnectionType Type { get => SmartConnectionType.XDSoba; set { } }

        [JsonIgnore]
        public override string CredentialDescription => TenantName;

        [JsonIgnore]
        public override string CredentialExtraDescription => CredentialDescription;

        [JsonIgnore]
        public override bool IsExpired { get; set; }

        /// <summary>
        /// Unlike the other overrides it is not JsonIgnore, so Active is written to and restored
        /// from the JSON.
        /// </summary>
        public override bool Active { get; set; }

        [JsonIgnore]
        public override Type ModelType => GetType();

        /// <summary>
        /// Shallow copy through MemberwiseClone. The fields declared here are strings, numbers and
        /// flags.
        /// </summary>
        public override SmartConnection Clone() => (XDSobaConfiguration)MemberwiseClone();

        /// <summary>
        /// Compares the same fields that CopyFrom copies, so two instances compare equal after one
        /// copies from the other, leaving IsNew and IsExpired aside.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            if (!(obj is XDSobaConfiguration))
            {
                return false;
            }

            XDSobaConfiguration temp = (XDSobaConfiguration)obj;
            return (TenantId == temp.TenantId) && (TenantName == temp.TenantName) && (Username == temp.Username) && (Password == temp.Password) && (Terminal == temp.Terminal) && (PlayAlertSoundOnNewOrder == temp.PlayAlertSoundOnNewOrder) && (AutoAcceptOrders == temp.AutoAcceptOrders) && (Active == temp.Active);
        }

        public static string IConfigId { get; private set; } = "XDSobaConfiguration";
    }
}
