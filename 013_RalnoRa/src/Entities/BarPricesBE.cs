using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of BarPrices: the price line a bar (counter) sells at.
    /// </summary>
    public class BarPricesBE
    {
        public int Id { get; set; }
        public int PriceId { get; set; }
    }
}
