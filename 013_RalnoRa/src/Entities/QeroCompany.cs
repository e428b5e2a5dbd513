using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The installation's Qero loyalty account as a smart connection: the store's account (or the
    /// group's main account with MainConnect, or a corporate connection with CorporateConnect), the
    /// keys the Qero service gave it, where the service and its back office are, and how the POS
    /// uses the points. One configuration record (Id "QeroCompany").
    /// </summary>
    public class QeroCompany : SmartConnection, IConfig
    {
        public QeroCompany()
        {
            IsNew = true;
        }

        /// <summary>The store's user at Qero.</summary>
        public string Name { get; set; }

        public string Password { get; set; }

        /// <summary>The group's main account (MainConnect).</summary>
        public string MainName { get; set; }

        public string MainPassword { get; set; }

        public string StoreName { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        /// <summary>The address of the billing data the account was made with.</summary>
        public string Address { get; set; }

        /// <summary>The credential id the connection service gave the account.</summary>
        public string ExternalApiKey { get; set; }

        /// <summary>The key the Qero service is called with.</summary>
        public string QeroApiKey { get; set; }

        public string ApiUrl { get; set; }

        public string BackofficeUrl { get; set; }

        /// <summary>The Qero back office site opened when the account names none.</summary>
        public static string DefaultQeroBackofficeURL { get; set; } = "http://localhost:8449/qero/backoffice";

        /// <summary>The device the corporate connection was registered as.</summary>
        public string CorporateDeviceId { get; set; }

        /// <summary>Local loyalty points are also sent to Qero.</summary>
        public bool IntegrateLocalPoints { get; set; }

        /// <summary>Qero points are taken as a payment (not as a discount).</summary>
        public bool UsePointsAsPaymentType { get; set; }

        /// <summary>The account is being made through the group's main account.</summary>
        [JsonIgnore]
        public bool MainConnect { get; set; }

        /// <summary>The account is a corporate connection.</summary>
        [JsonIgnore]
        public bool CorporateConnect { get; set; }

        /// <summary>Not stored yet.</summary>
        [JsonIgnore]
        public bool IsNew { get; set; }

        /// <summary>Takes the contact of the licence's billing data (e-mail, phone, address).</summary>
        public void Fill(BillingData billingData)
        {
            if (billingData == null)
                return;
            Email = billingData.Email;
            Mobile = billingData.PhoneNumber;
            Address = billingData.Address;
        }

        /// <summary>Keeps the device the corporate connection is known by.</summary>
        public void FillCorporateConnectInfo(string deviceId)
        {
            CorporateDeviceId = deviceId;
            CorporateConnect = !string.IsNullOrEmpty(deviceId);
        }

        #region SmartConnection

        [JsonIgnore]
        public override SmartConnectionType Type { get => SmartConnectionType.Qero; set { } }

        [JsonIgnore]
        public override string CredentialDescription => string.IsNullOrEmpty(StoreName) ? "Qero" : StoreName;

        [JsonIgnore]
        public override string CredentialExtraDescription => Email ?? string.Empty;

        public override SmartConnection Clone()
        {
            return (QeroCompany)MemberwiseClone();
        }

        public override bool IsEqual(object obj)
        {
            return obj is QeroCompany other && other.ExternalApiKey == ExternalApiKey && other.QeroApiKey == QeroApiKey && other.StoreName == StoreName;
        }

        #endregion

        #region IConfig

        [JsonIgnore]
        public string Id => "QeroCompany";

        [JsonIgnore]
        public string SecondaryId => string.Empty;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                if (string.IsNullOrEmpty(objectString))
                    return false;
                JsonConvert.PopulateObject(objectString, this);
                IsNew = false;
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        #endregion
    }
}
