using System;

namespace RalnoRa.Entities.DataProtectionService
{
    /// <summary>
    /// A customer's consent answer collected by the data protection service (by SMS or its web page).
    /// </summary>
    public class CustomerReply
    {
        public string DatabaseID { get; set; }

        public string BatchID { get; set; }

        public string CustomerID { get; set; }

        /// <summary>Sum of the bits of the questions agreed to.</summary>
        public int Answers { get; set; }

        public DateTime ReplyDate { get; set; }

        /// <summary>How the answer came (SMS, site).</summary>
        public string Channel { get; set; }

        public bool Synced { get; set; }
    }
}
