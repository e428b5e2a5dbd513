using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A line of an item contract: an item or item category (ComponentKeyId) the contract covers, up
    /// to a quantity or value.
    /// </summary>
    public class ItemContractDetail
    {
        public string ItemKeyId { get; set; }
        public ItemContractDetailType DetailType { get; set; }
        public string ComponentKeyId { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal MaxValue { get; set; }
    }
}
