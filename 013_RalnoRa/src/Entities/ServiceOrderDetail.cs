namespace RalnoRa.Entities
{
    /// <summary>
    /// A line of a service order or an intervention (a row of ServiceOrderDetails, under the
    /// order's or intervention's Guid): the item with its family, the serial number and IMEI of the
    /// serviced device, and the tax of the line.
    /// </summary>
    public class ServiceOrderDetail : DocumentDetail
    {
        public ItemGroupBE ItemGroup { get; set; } = new ItemGroupBE();

        public string SerialNumber { get; set; }

        public string Imei { get; set; }

        /// <summary>
        /// The tax id stored with the line when the tax list no longer holds it.
        /// </summary>
        public override int DefaultTaxId { get; set; }

        public TaxValue TaxValue { get; set; } = new TaxValue();

        public DetailStateType State { get; set; }

        /// <summary>The line's unit price as the intervention grid shows and checks it (its net price).</summary>
        public decimal UnitPrice => Price.NetPrice;
    }
}
