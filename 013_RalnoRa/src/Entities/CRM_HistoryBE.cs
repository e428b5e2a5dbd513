using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A CRM task done or planned for a customer: who is in charge, its state, priority and dates.
    /// </summary>
    public class CRM_HistoryBE
    {
        public int Id { get; set; }
        public string CustomerKeyId { get; set; }
        public string CustomerName { get; set; }
        public int Task_Id { get; set; }
        public string TaskDescription { get; set; }
        public int User { get; set; }
        public string UserName { get; set; }
        public int InChargeUserId { get; set; }
        public string InChargeUserName { get; set; }
        public int StateId { get; set; }
        public string StateDescription { get; set; }
        public int PriorityId { get; set; }
        public string PriorityDescription { get; set; }
        public string Obs { get; set; }
        public DateTime Date { get; set; }
        /// <summary>The day as the customer screen's history shows and enters it.</summary>
        public string GetDate => Date.ToString("yyyy-MM-dd");
        public DateTime Time { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The task is done and checked (an entry the program logs itself, such as a document
        /// mailed to the customer); not a column of CRM_History.
        /// </summary>
        public bool Verified { get; set; }
    }
}
