using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The content of a board (table) sent to the mobile POS: its lines as orders, the service
    /// tax and header discount ratios, and, for the order screen, its total, global discount and
    /// location.
    /// </summary>
    public class BoardInfo
    {
        public int Id { get; set; }
        public List<MobileOrder> Content { get; set; }
        public decimal ServiceTaxRatio { get; set; }
        public decimal HeaderDiscountRatio { get; set; }
        public decimal Total { get; set; }
        public decimal GlobalDiscount { get; set; }
        public int[] TableLocation { get; set; }
    }
}
