using System;
using System.Collections.Generic;

namespace RalnoRa.Scales
{
    /// <summary>
    /// A ticket issued by a scale, read by its driver, kept until it is brought into a sale.
    /// </summary>
    public class ScaleTicket
    {
        public ScaleTicket()
        {
            Details = new List<ScaleTicketDetail>();
        }

        public Guid Guid { get; set; }

        public ScaleTicketId Id { get; set; }

        public int SalesmanId { get; set; }

        public DateTime IssueDate { get; set; }

        public decimal Total { get; set; }

        /// <summary>
        /// The name of the scale that issued it, as its printed list shows (not stored).
        /// </summary>
        public string ScaleName { get; set; }

        /// <summary>
        /// True once the ticket has been brought into a document.
        /// </summary>
        public bool Processed { get; set; }

        public List<ScaleTicketDetail> Details { get; set; }
    }
}
