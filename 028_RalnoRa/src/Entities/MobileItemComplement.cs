/*
 * Plain data holder that links an item Id to a complement Id, with a Type number and a Quantity.
 */
namespace RalnoRa.Entities
{
    public class MobileItemComplement
    {
        public MobileItemComplement()
        {
        }
        public string ItemId { get; set; }
        public string ComplementId { get; set; }
        public int Type { get; set; }
        public double Quantity { get; set; }
    }
}
