/*
 * Holds the B2B connection settings as a credential that writes itself to JSON and reloads from
 * JSON into the same instance. Deserialize parses into a temporary B2BConfig and copies its fields
 * across, so callers keep their own reference. It returns false on a null result or a parse
 * exception, and logs the exception. The Vat setter passes non-null values through
 * StringUtils.GetAlphaNumeric.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.DataSync.Syncers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities.B2B
{
    [DataSyncProvider(typeof(B2BSettingsSynchronizer))]
    public class B2BConfig : TorveVoCredentials, IConfig
    {
        private string _vat;
        public string Vat { get => _vat; set => _vat = value != null ? StringUtils.GetAlphaNumeric(value) : null; }
        public B2BBusinessAccessType BusinessAccess { get; set; }
        public string ShareableAuthCode { get; set; }
        public B2BGeneralSettings GeneralSettings { get; set; }
        public B2BDocumentMappingSettings DocumentMappingSettings { get; set; }

        /// <summary>
        /// Both Id and SecondaryId return this one constant, so every instance reports the same
        /// pair.
        /// </summary>
        private const string _id = "ZENSALIA";

        public string Id => _id;
        public string SecondaryId => _id;

        /// <summary>
        /// Inherited public credential properties are written as well; only the JsonIgnore members
        /// below are left out.
        /// </summary>
        public string Serialize() => JsonConvert.SerializeObject(this);

        public bool Deserialize(string objectString)
        {
            try
            {
                var config = JsonConvert.DeserializeObject<B2BConfig>(objectString);
                if (config is null)
                    return false;

                // IsNew is cleared only after a non-null parse result has been obtained.
                IsNew = false;
                Active = config.Active;
                Vat = config.Vat;
                BusinessAccess = config.BusinessAccess;
                ShareableAuthCode = config.ShareableAuthCode;
                CredentialId = config.CredentialId;
                Username = config.Username;
                Password = config.Password;
                Terminal = config.Terminal;
                Device = config.Device;
                // Missing settings objects become fresh defaults, so after a successful load
                // neither property is null.
                DocumentMappingSettings = config.DocumentMappingSettings ?? new B2BDocumentMappingSettings();
                GeneralSettings = config.GeneralSettings ?? new B2BGeneralSettings();

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
        
        /// <summary>
        /// These values are computed from the other fields and are kept out of the JSON.
        /// </summary>
        [JsonIgnore] public override SmartConnectionType Type => SmartConnectionType.ZENSALIA;
        [JsonIgnore] public override string CredentialDescription => Language.Translate(46601, Vat);
        [JsonIgnore] public override string CredentialExtraDescription => Language.Translate(46600, new EnumTypeConverter(typeof(B2BBusinessAccessType)).GetDisplayName(BusinessAccess));
        
        public override SmartConnection Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the same GeneralSettings and
            // DocumentMappingSettings objects.
            return (B2BConfig)MemberwiseClone();
        }

        /// <summary>
        /// Only Password, Vat, BusinessAccess and ShareableAuthCode are compared, so configs that
        /// differ in Username, Active or settings still count as equal.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            return obj is B2BConfig b2bConfig &&
                   Password == b2bConfig.Password &&
                   Vat == b2bConfig.Vat &&
                   BusinessAccess == b2bConfig.BusinessAccess && 
                   ShareableAuthCode == b2bConfig.ShareableAuthCode;
        }
    }
}
