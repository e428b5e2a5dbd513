/*
 * Document types for mobile use: Count 0, Sale 1, Purchase 2, WarehouseTransfer 3.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public enum MobileDocumentType
    {
        Count = 0,
        Sale = 1,
        Purchase = 2,
        WarehouseTransfer = 3
    }
}
