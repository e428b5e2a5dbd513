namespace RalnoRa.Entities.Brazil.IFood
{
    /// <summary>
    /// Which payment type here an iFood payment becomes, by its type (ONLINE/OFFLINE), method and
    /// card brand; an empty method or brand matches any.
    /// </summary>
    public class IFoodPaymentMatch
    {
        public int PaymentId { get; set; }
        public string IFoodPaymentType { get; set; }
        public string IFoodPaymentMethod { get; set; }
        public string IFoodPaymentBrand { get; set; }
    }
}
