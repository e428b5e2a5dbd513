namespace RalnoRa.Entities
{
    /// <summary>
    /// A serial number with what is in stock of it in one warehouse, and the batch it belongs to.
    /// </summary>
    public class ItemSerialNumberStock : ItemSerialNumber
    {
        public string WarehouseDescription { get; set; }

        public string BatchKeyId { get; set; }

        public int BatchTypeId { get; set; }

        /// <summary>
        /// A copy for another warehouse; the serial number type is shared.
        /// </summary>
        public new ItemSerialNumberStock Clone()
        {
            return (ItemSerialNumberStock)MemberwiseClone();
        }
    }
}
