using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A delivery region and the delivery fee (Value) charged for it.
    /// </summary>
    public class DeliveryRegionBE
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public decimal Value { get; set; }
        public int Type { get; set; }
    }
}
