namespace RalnoRa.Entities
{
    public partial class DeliveryConfigBE
    {
        /// <summary>
        /// Address type given to addresses created from delivery orders.
        /// </summary>
        public int IdAddressType { get; set; }

        /// <summary>
        /// More than one delivery region may be chosen for an order.
        /// </summary>
        public bool AllowMultiSelection { get; set; }

        /// <summary>
        /// Orders must carry a delivery region.
        /// </summary>
        public bool ForceUseDeliveryRegion { get; set; }

        /// <summary>
        /// Region proposed for new orders.
        /// </summary>
        public int DefaultDeliveryRegion { get; set; }
    }
}
