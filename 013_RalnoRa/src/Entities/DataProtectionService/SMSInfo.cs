namespace RalnoRa.Entities.DataProtectionService
{
    /// <summary>
    /// One recipient of a consent SMS batch.
    /// </summary>
    public class SMSInfo
    {
        public string CustomerID { get; set; }

        public string PhoneNumber { get; set; }
    }
}
