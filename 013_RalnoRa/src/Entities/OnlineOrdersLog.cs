using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What happened to an order received from an online delivery platform (table
    /// OnlineOrdersLog): its details, and when it was acknowledged, accepted or rejected
    /// (1900-01-01 or earlier: not yet).
    /// </summary>
    public class OnlineOrdersLog
    {
        public string OrderId { get; set; }

        public string DeliveryExtenderId { get; set; }

        public string OrderDetails { get; set; }

        public DateTime AcknowledgeData { get; set; }

        public DateTime AcceptDate { get; set; }

        public DateTime RejectDate { get; set; }

        public bool Discarded { get; set; }
    }
}
