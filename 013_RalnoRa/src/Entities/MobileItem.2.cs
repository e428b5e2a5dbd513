namespace RalnoRa.Entities
{
    public partial class MobileItem
    {
        public bool GroupOnAccount { get; set; }

        public bool GroupOnOrders { get; set; }

        public string UnitOfSaleShortName { get; set; }
    }
}
