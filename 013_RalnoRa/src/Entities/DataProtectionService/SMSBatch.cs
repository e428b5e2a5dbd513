using System.Collections.Generic;

namespace RalnoRa.Entities.DataProtectionService
{
    /// <summary>
    /// A batch of consent requests the data protection service sends by SMS.
    /// </summary>
    public class SMSBatch
    {
        public string AccountLicense { get; set; }

        public string BatchID { get; set; }

        /// <summary>Sender name shown on the phones.</summary>
        public string AlfaSender { get; set; }

        public string APIKey { get; set; }

        public string DatabaseID { get; set; }

        public List<SMSInfo> RecipientList { get; set; }
    }
}
