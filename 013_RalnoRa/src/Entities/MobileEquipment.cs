namespace RalnoRa.Entities
{
    /// <summary>
    /// A serviced device (equipment) as the mobile devices receive it.
    /// </summary>
    public class MobileEquipment
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string SerialNumber { get; set; }
        public string Imei { get; set; }
        public Address Address { get; set; }
    }
}
