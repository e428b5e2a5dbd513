namespace RalnoRa.Entities
{
    public partial class PlafondVerification
    {
        public string CardNo { get; set; }

        public string EstablishmentCode { get; set; }

        public string RequestNo { get; set; }
    }
}
