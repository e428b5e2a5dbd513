namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Which page of a merchant's payments to list.
    /// </summary>
    public class GetPayments
    {
        public string UserId { get; set; }

        public int Page { get; set; }

        public int ItemsPerPage { get; set; }
    }
}
