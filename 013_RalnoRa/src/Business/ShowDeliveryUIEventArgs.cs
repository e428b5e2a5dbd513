/*
 * EventArgs that carries a delivery tab id.
 */
using RalnoRa.Entities;
using System;

namespace RalnoRa.Business
{
    public class ShowDeliveryUIEventArgs : EventArgs
    {
        public ShowDeliveryUIEventArgs(int deliveryTabId)
        {
            this.DeliveryTabId = deliveryTabId;
        }

        /// <summary>
        /// The initializer value 3 never survives, because the only constructor always assigns this
        /// property.
        /// </summary>
        public int DeliveryTabId { get; } = 3;
    }
}
