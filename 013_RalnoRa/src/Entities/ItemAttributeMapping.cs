namespace RalnoRa.Entities
{
    /// <summary>
    /// One value of an attribute given to an item (a row of ItemAttributeMapping), with the
    /// item's stock control and ask-price settings for that attribute and the value's order.
    /// </summary>
    public class ItemAttributeMapping
    {
        public string ItemKeyId { get; set; }
        public int AttributeId { get; set; }
        public int AttributeValueId { get; set; }
        public int ValueOrder { get; set; }
        public bool StockControl { get; set; }
        public bool AskPrice { get; set; }
    }
}
