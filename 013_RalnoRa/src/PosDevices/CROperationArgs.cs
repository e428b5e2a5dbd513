/*
 * Event data carrying a BusinessAccountLedgerBE through the settable Operation property.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.PosDevices
{
    public class CROperationArgs : EventArgs
    {
        public BusinessAccountLedgerBE Operation { get; set; }
    }
}
