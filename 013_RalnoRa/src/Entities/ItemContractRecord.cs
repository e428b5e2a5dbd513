using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A contract item sold to a customer (table ItemContractRecord): the sale line that bought
    /// it, its term, and what the customer has used of it. Its lines (Details) are the item's
    /// contract lines, each with what is left to use.
    /// </summary>
    public class ItemContractRecord
    {
        public Guid Guid { get; set; }
        public Guid DocumentGuid { get; set; }
        public Guid DocumentBodyGuid { get; set; }
        public string ItemKeyId { get; set; }
        public string EntityKeyId { get; set; }
        public DateTime RecordDate { get; set; }
        /// <summary>Null when the item has no term (ExpireTime 0).</summary>
        public DateTime? ExpirationDate { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>The value the contract allows in all (0 = no limit).</summary>
        public decimal MaxValue { get; set; }
        /// <summary>The value used so far: the sum of the lines' TotalValue.</summary>
        public decimal TotalValue { get; set; }
        /// <summary>The used value counts the lines' gross totals (else their net totals).</summary>
        public bool TaxInclude { get; set; }
        public bool CloseOnFirstUse { get; set; }
        public bool FullyCharged { get; set; }
        public bool Credited { get; set; }
        public bool Active { get; set; } = true;
        public List<ItemContractDetailRecord> Details { get; set; } = new List<ItemContractDetailRecord>();

        public ItemContractRecord()
        {
        }

        /// <summary>
        /// The record of a contract item bought on a document line: the limits of the item and of
        /// its contract lines are multiplied by the quantity bought, and the term runs from the
        /// record date.
        /// </summary>
        public ItemContractRecord(Guid documentGuid, Guid documentBodyGuid, ItemBE item, string entityKeyId, DateTime recordDate, decimal quantity)
        {
            decimal factor = quantity > 0 ? quantity : 1;
            Guid = Guid.NewGuid();
            DocumentGuid = documentGuid;
            DocumentBodyGuid = documentBodyGuid;
            ItemKeyId = item.KeyId;
            EntityKeyId = entityKeyId;
            RecordDate = recordDate;
            Quantity = quantity;
            MaxValue = item.MaxValue * factor;
            TaxInclude = item.TaxInclude;
            if (item.ExpireTime > 0)
            {
                ExpirationDate = item.ExpireTimeUnit == PeriodicityUnity.Yearly ? recordDate.AddYears(item.ExpireTime)
                    : item.ExpireTimeUnit == PeriodicityUnity.Monthly ? recordDate.AddMonths(item.ExpireTime)
                    : recordDate.AddDays(item.ExpireTime);
            }

            foreach (ItemContractDetail detail in item.ItemContractDetails ?? new List<ItemContractDetail>())
            {
                Details.Add(new ItemContractDetailRecord
                {
                    Guid = Guid.NewGuid(),
                    RecordGuid = Guid,
                    ItemKeyId = item.KeyId,
                    DetailType = detail.DetailType,
                    ComponentKeyId = detail.ComponentKeyId,
                    MaxQuantity = detail.MaxQuantity * factor,
                    MaxValue = detail.MaxValue * factor
                });
            }
        }

        public ItemContractState State
        {
            get
            {
                if (!Active)
                    return ItemContractState.Inactive;
                if (FullyCharged || (MaxValue > 0 && TotalValue >= MaxValue))
                    return ItemContractState.ExpiredAmount;
                if (ExpirationDate.HasValue && ExpirationDate.Value < DateTime.Now)
                    return ItemContractState.Expired;
                return ItemContractState.Valid;
            }
        }
    }
}
