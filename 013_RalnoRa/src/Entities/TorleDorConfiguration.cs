using Newtonsoft.Json;
using RalnoRa.DataSync.Syncers;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The card payment service settings, kept as JSON in Config under IConfigId: the account
    /// (user, password, business), the terminal and employee that take the payments, the payment
    /// types they are booked under and the fees charged on them.
    /// </summary>
    [DataSyncProvider(typeof(TorleDorSettingsSynchronizer))]
    public class TorleDorConfiguration : IConfig
    {
        public static string IConfigId = "TorleDorConfiguration";

        public TorleDorConfiguration()
        {
        }

        /// <param name="isNew">True for settings not yet stored.</param>
        public TorleDorConfiguration(bool isNew)
        {
            IsNew = isNew;
        }

        [JsonIgnore]
        public string Id
        {
            get { return IConfigId; }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get { return IConfigId; }
        }

        [JsonIgnore]
        public bool IsNew { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
        public string BusinessId { get; set; }
        public string BusinessName { get; set; }
        public int Terminal { get; set; }
        public int EmployeeId { get; set; }
        public int StandardPaymentTypeId { get; set; }
        public int CheckingAccountPaymentTypeId { get; set; }
        public TorleDorPaymentFeesConfiguration PaymentFeesConfiguration { get; set; } = new TorleDorPaymentFeesConfiguration();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            var stored = JsonConvert.DeserializeObject<TorleDorConfiguration>(objectString);
            if (stored == null)
            {
                return false;
            }
            CopyFrom(stored);
            return true;
        }

        /// <summary>
        /// Takes every setting of the other object (nothing when it is null); the fees object is
        /// shared.
        /// </summary>
        public void CopyFrom(TorleDorConfiguration other)
        {
            if (other == null)
            {
                return;
            }
            Username = other.Username;
            Password = other.Password;
            BusinessId = other.BusinessId;
            BusinessName = other.BusinessName;
            Terminal = other.Terminal;
            EmployeeId = other.EmployeeId;
            StandardPaymentTypeId = other.StandardPaymentTypeId;
            CheckingAccountPaymentTypeId = other.CheckingAccountPaymentTypeId;
            PaymentFeesConfiguration = other.PaymentFeesConfiguration ?? new TorleDorPaymentFeesConfiguration();
        }

        /// <summary>
        /// A copy whose fees can be edited without touching this object's.
        /// </summary>
        public object Clone()
        {
            var copy = (TorleDorConfiguration)MemberwiseClone();
            copy.PaymentFeesConfiguration = JsonConvert.DeserializeObject<TorleDorPaymentFeesConfiguration>(JsonConvert.SerializeObject(PaymentFeesConfiguration));
            return copy;
        }
    }
}
