using RalnoRa.Entities.SMS;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The SMS service account (XD SMS) as the smart connections list shows it: its key and sender
    /// (SmsConfig, stored) and the billing contact the account is registered with; Active when the
    /// service knows the account.
    /// </summary>
    public class SmsSettings : SmartConnection
    {
        public SmsConfig SmsConfig { get; set; } = new SmsConfig();

        public BillingData BillingData { get; set; } = new BillingData();

        public override SmartConnectionType Type
        {
            get { return SmartConnectionType.QUAMEVEL; }
            set { }
        }

        public string Password
        {
            get { return SmsConfig.Password; }
            set { SmsConfig.Password = value; }
        }

        public string AlfaSender
        {
            get { return SmsConfig.AlfaSender; }
            set { SmsConfig.AlfaSender = value; }
        }

        public string Email
        {
            get { return BillingData.Email; }
            set { BillingData.Email = value; }
        }

        public string PhoneNumber
        {
            get { return BillingData.PhoneNumber; }
            set { BillingData.PhoneNumber = value; }
        }

        public override string CredentialDescription
        {
            get { return "XD SMS"; }
        }

        public override string CredentialExtraDescription
        {
            get { return string.IsNullOrEmpty(AlfaSender) ? string.Empty : Language.Translate("Remetente") + ": " + AlfaSender; }
        }

        public override SmartConnection Clone()
        {
            var copy = (SmsSettings)MemberwiseClone();
            copy.SmsConfig = SmsConfig.Clone();
            copy.BillingData = BillingData.Clone();
            return copy;
        }

        public override bool IsEqual(object obj)
        {
            var other = obj as SmsSettings;
            return other != null && Password == other.Password && AlfaSender == other.AlfaSender && BillingData.IsEquals(other.BillingData);
        }
    }
}
