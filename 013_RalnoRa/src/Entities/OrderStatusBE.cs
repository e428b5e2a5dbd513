using System;

namespace RalnoRa.Entities
{
    /// <summary>Where an order line is in the kitchen.</summary>
    public enum OrderStatus
    {
        Sent = 0,
        Preparing = 1,
        Completed = 2
    }

    /// <summary>
    /// The kitchen status of one order line (by its guid), with the time it was set; the line's
    /// Id is kept as it was when the status started.
    /// </summary>
    public class OrderStatusBE
    {
        public int Id { get; set; }
        public string DocBodyGuid { get; set; }
        public DateTime Time { get; set; }
        public OrderStatus Status { get; set; }
    }
}
