using System;

namespace RalnoRa.Scales
{
    /// <summary>
    /// One line of a scale ticket: the item's PLU, its unit price and the weight (or quantity) sold.
    /// </summary>
    public class ScaleTicketDetail
    {
        public Guid Guid { get; set; }

        public int Plu { get; set; }

        public decimal Price { get; set; }

        public decimal Weight { get; set; }
    }
}
