using System;

namespace RalnoRa.Entities
{
    public partial class DeliveryItemBE
    {
        /// <summary>
        /// Document line the delivered item comes from.
        /// </summary>
        public Guid DetailGuid { get; set; }
    }
}
