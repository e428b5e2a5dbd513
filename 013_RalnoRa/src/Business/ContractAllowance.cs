using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// What a customer's item contracts still allow while a document is worked out: the quantity
    /// and value left on each contract line and the value left on each contract (no limit when
    /// the limit is 0). Taking a part of a line off leaves less for the next lines.
    /// </summary>
    public class ContractAllowance
    {
        private readonly Dictionary<Guid, decimal> _lineQuantity = new Dictionary<Guid, decimal>();
        private readonly Dictionary<Guid, decimal> _lineValue = new Dictionary<Guid, decimal>();
        private readonly Dictionary<Guid, decimal> _recordValue = new Dictionary<Guid, decimal>();

        public ContractAllowance(IEnumerable<ItemContractRecord> contracts)
        {
            foreach (ItemContractRecord record in contracts)
            {
                _recordValue[record.Guid] = record.MaxValue > 0 ? Math.Max(0, record.MaxValue - record.TotalValue) : decimal.MaxValue;
                foreach (ItemContractDetailRecord line in record.Details)
                {
                    bool valid = line.State == ItemContractDetailState.Valid;
                    _lineQuantity[line.Guid] = valid ? line.AvailableQuantity : 0;
                    _lineValue[line.Guid] = valid ? line.AvailableValue : 0;
                }
            }
        }

        /// <summary>Takes off what the contract marks of lines not saved yet use.</summary>
        public void Use(IEnumerable<SalesDocumentDetail> details, IEnumerable<ItemContractRecord> contracts)
        {
            foreach (SalesDocumentDetail detail in details)
            {
                foreach (DocumentReferenceBE reference in detail.DetailReferences.Where(x => x.RelationType == DocumentRelationType.ItemContract))
                {
                    ItemContractRecord record = contracts.FirstOrDefault(x => x.Guid == reference.OriginDocumentGuid);
                    ItemContractDetailRecord line = record?.Details.FirstOrDefault(x => x.Guid == reference.OriginBodyGuid);
                    if (line != null)
                        Take(record, line, reference.Quantity, record.TaxInclude ? detail.TotalAmount : detail.TotalNetAmount);
                }
            }
        }

        /// <summary>
        /// How much of the wanted quantity the contract line can still take at that unit value:
        /// whole units when the wanted quantity is whole, else to the thousandth.
        /// </summary>
        public decimal Fit(ItemContractRecord record, ItemContractDetailRecord line, decimal wanted, decimal unitValue)
        {
            if (wanted <= 0)
                return 0;
            decimal quantity = Math.Min(wanted, Left(_lineQuantity, line.Guid));
            quantity = Math.Min(quantity, ByValue(Left(_lineValue, line.Guid), unitValue));
            quantity = Math.Min(quantity, ByValue(Left(_recordValue, record.Guid), unitValue));
            return wanted == Math.Floor(wanted) ? Math.Floor(quantity) : Math.Floor(quantity * 1000) / 1000;
        }

        public void Take(ItemContractRecord record, ItemContractDetailRecord line, decimal quantity, decimal value)
        {
            Reduce(_lineQuantity, line.Guid, quantity);
            Reduce(_lineValue, line.Guid, value);
            Reduce(_recordValue, record.Guid, value);
        }

        private static decimal Left(Dictionary<Guid, decimal> left, Guid key)
        {
            return left.TryGetValue(key, out decimal value) ? value : 0;
        }

        private static decimal ByValue(decimal valueLeft, decimal unitValue)
        {
            return valueLeft == decimal.MaxValue || unitValue <= 0 ? decimal.MaxValue : valueLeft / unitValue;
        }

        private static void Reduce(Dictionary<Guid, decimal> left, Guid key, decimal amount)
        {
            if (left.TryGetValue(key, out decimal value) && value != decimal.MaxValue)
                left[key] = Math.Max(0, value - amount);
        }
    }
}
