using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// The preview step of the bulk payments wizard: one payment (a receipt of the setup's type,
    /// series, date and payment type) per supplier, paying the lines chosen for it. The payments
    /// are built again each time the lines are given (SetDetails); the process step saves them.
    /// </summary>
    public class BulkPaymentPreviewObject : IWizardObject
    {
        private BulkPaymentPreviewArgs _args;

        public BulkPaymentPreviewObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        /// <summary>The payments to save, one per supplier.</summary>
        public List<ReceiptDocument> ReceiptDocuments { get; private set; } = new List<ReceiptDocument>();

        public void SetArgs(BulkPaymentPreviewArgs args)
        {
            _args = args;
        }

        /// <summary>
        /// Groups the lines by supplier (suppliers not in the entities list are left out) into a
        /// payment each, totalled from what its lines pay.
        /// </summary>
        public void SetDetails(List<ReceiptDocumentDetail> details)
        {
            ReceiptDocuments = new List<ReceiptDocument>();
            if (details == null || _args == null)
                return;
            foreach (IGrouping<string, ReceiptDocumentDetail> group in details.GroupBy(x => x.EntityKeyId))
            {
                if (group.Key == null || !GlobalVars.GlobalDictionaryEntities.ContainsKey(group.Key))
                    continue;
                var receipt = new ReceiptDocument
                {
                    Guid = Guid.NewGuid(),
                    Entity = GlobalVars.GlobalDictionaryEntities[group.Key],
                    TypeEntity = _args.DocumentType,
                    Type = _args.DocumentType?.Id ?? 0,
                    SeriesEntity = _args.Series,
                    Series = _args.Series?.Id ?? 0,
                    CreateDate = _args.CreateDate,
                    OsDate = _args.CreateDate,
                    PaymentType = _args.PaymentType,
                    Currency = GlobalVars.GlobalActualCurrency,
                    Details = group.ToList()
                };
                receipt.TotalAmount = receipt.Details.Sum(x => x.PaidAmount);
                receipt.PaidAmount = receipt.TotalAmount;
                ReceiptDocuments.Add(receipt);
            }
        }

        public IWizardSlide CreateNew()
        {
            return new BulkPaymentPreviewView(KeyId, this);
        }

        public Type GetSlideType()
        {
            return typeof(BulkPaymentPreviewView);
        }
    }
}
