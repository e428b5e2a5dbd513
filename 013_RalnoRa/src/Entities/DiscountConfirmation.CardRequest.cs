namespace RalnoRa.Entities
{
    public partial class DiscountConfirmation
    {
        public string CardNo { get; set; }

        public string RequestNo { get; set; }

        public string DocumentNo { get; set; }

        public decimal Value { get; set; }
    }
}
