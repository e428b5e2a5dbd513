using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One line of a customer's contract (table ItemContractDetailRecord): what it allows of an
    /// item or family (quantity and value, 0 = no limit) and what has been used of it.
    /// </summary>
    public class ItemContractDetailRecord
    {
        public Guid Guid { get; set; }
        public Guid RecordGuid { get; set; }
        public string ItemKeyId { get; set; }
        public ItemContractDetailType DetailType { get; set; }
        public string ComponentKeyId { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal MaxValue { get; set; }
        public decimal TotalQuantity { get; set; }
        public decimal TotalValue { get; set; }

        /// <summary>Quantity or value still to use, when the line limits it.</summary>
        public decimal AvailableQuantity => MaxQuantity > 0 ? Math.Max(0, MaxQuantity - TotalQuantity) : decimal.MaxValue;

        public decimal AvailableValue => MaxValue > 0 ? Math.Max(0, MaxValue - TotalValue) : decimal.MaxValue;

        public ItemContractDetailState State
        {
            get
            {
                if (MaxQuantity > 0 && TotalQuantity >= MaxQuantity)
                    return ItemContractDetailState.ExpiredQuantity;
                if (MaxValue > 0 && TotalValue >= MaxValue)
                    return ItemContractDetailState.ExpiredValue;
                return ItemContractDetailState.Valid;
            }
        }
    }
}
