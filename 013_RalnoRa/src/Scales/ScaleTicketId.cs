using System;

namespace RalnoRa.Scales
{
    /// <summary>
    /// Identifies a ticket of a scale: the scale, its shop, terminal and section, and the ticket number.
    /// </summary>
    public class ScaleTicketId
    {
        public string Type { get; set; }

        public Guid ScaleGuid { get; set; }

        public int IdShop { get; set; }

        public int Terminal { get; set; }

        public int Section { get; set; }

        public int TicketNumber { get; set; }
    }
}
