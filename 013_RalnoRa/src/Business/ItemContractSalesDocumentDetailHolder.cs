using System;
using System.ComponentModel;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// A part of a document line that a customer's item contract can cover: the line (DetailGuid),
    /// the quantity the contract line still allows of it (DetailQuantiy) and that quantity's
    /// amount. The selection screens list these and the operator ticks the ones to consume
    /// (IsChecked); ItemContractManager.SetItemContractsDetailsFromSelection then marks the ticked
    /// ones on the document.
    /// </summary>
    public class ItemContractSalesDocumentDetailHolder
    {
        public bool IsChecked { get; set; }

        /// <summary>The document that sold the contract, e.g. "FT 1/23".</summary>
        public string DocumentIdentifier { get; set; }

        /// <summary>The description of the contract item.</summary>
        public string ContractDescription { get; set; }

        public string ItemKeyId { get; set; }

        public string ItemDescription { get; set; }

        /// <summary>The quantity of the line the contract covers.</summary>
        public decimal DetailQuantiy { get; set; }

        /// <summary>The line's amount for that quantity (tax included).</summary>
        public decimal DetailTotalAmount { get; set; }

        public Guid DetailGuid { get; set; }

        /// <summary>The customer's contract (ItemContractRecord.Guid).</summary>
        [Browsable(false)]
        public Guid RecordGuid { get; set; }

        /// <summary>The contract line used (ItemContractDetailRecord.Guid).</summary>
        [Browsable(false)]
        public Guid DetailRecordGuid { get; set; }

        /// <summary>The value the covered quantity uses of the contract (gross or net, as the contract counts).</summary>
        [Browsable(false)]
        public decimal ContractValue { get; set; }

        [Browsable(false)]
        public ItemTransactionDocument Document { get; set; }

        [Browsable(false)]
        public SalesDocumentDetail Detail { get; set; }
    }
}
