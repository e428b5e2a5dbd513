namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// An item exported to the AirMenu menu, with the price and tax it is sold at.
    /// </summary>
    public class AmJSONItem
    {
        public AmJSONItem()
        {
        }

        public AmJSONItem(string plu, int family, string description, string title, decimal price, string menuRelation, decimal tax, ItemBE item)
        {
            this.plu = plu;
            this.family = family;
            this.description = description;
            this.title = title;
            this.price = price;
            this.menuRelation = menuRelation;
            this.tax = tax;
            Item = item;
        }

        public ItemBE Item { get; set; }
        public string plu { get; set; }
        public int family { get; set; }
        public string description { get; set; }
        public string title { get; set; }
        public decimal price { get; set; }
        public decimal auxPrice { get; set; }
        public decimal referencePrice { get; set; }
        public string menuRelation { get; set; }
        public decimal tax { get; set; }
    }
}
