/*
 * EventArgs that carries one delivery order, set at construction and read-only afterwards.
 */
using RalnoRa.Entities;
using System;

namespace RalnoRa.Business
{
    public class OrderReceivedEventArgs : EventArgs
    {
        public OrderReceivedEventArgs(IDeliveryOrder order)
        {
            Order = order;
        }

        public IDeliveryOrder Order { get; }
    }
}
