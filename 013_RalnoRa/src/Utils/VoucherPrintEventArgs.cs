/*
 * Event data holding one voucher and an entity, both read-only after construction.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class VoucherPrintEventArgs : EventArgs
    {
        public Voucher Voucher { get; private set; }
        public Entity Entity { get; private set; }
        /// <summary>
        /// Null arguments are stored as given.
        /// </summary>
        public VoucherPrintEventArgs(Voucher vouchers, Entity entity)
        {
            Voucher = vouchers;
            Entity = entity;
        }
    }
}
