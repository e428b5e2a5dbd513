using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A receipt (the settlement of one or more invoices of a customer or supplier): its lines are
    /// the documents paid, its payments how; it carries the fiscal data the receipt is printed
    /// and signed with (taxes, ATCUD, signature).
    /// </summary>
    public class ReceiptDocument : Document
    {
        private Account _account;
        private Entity _entity;

        public Entity Entity
        {
            get => _entity;
            set
            {
                _entity = value;
                if (_account is null)
                    _account = value;
            }
        }

        public override Account Account
        {
            get => _account;
            set
            {
                _account = value;
                if (value is Entity e)
                    _entity = e;
            }
        }

        /// <summary>Key of the customer or supplier the receipt is for.</summary>
        public string EntityId => Account?.KeyId;

        public bool Deleted { get; set; }

        /// <summary>Not saved yet: a receipt is numbered when it is saved (unless told otherwise).</summary>
        public bool IsNew
        {
            get => _isNew ?? Number == 0;
            set => _isNew = value;
        }

        private bool? _isNew;

        /// <summary>The documents paid.</summary>
        public List<ReceiptDocumentDetail> Details { get; set; } = new List<ReceiptDocumentDetail>();

        public List<InvoicePaymentDetailsBE> PaymentDetails { get; set; } = new List<InvoicePaymentDetailsBE>();

        /// <summary>Taxes settled by the receipt (cash VAT regime), by rate.</summary>
        public List<TaxValue> Taxes { get; set; } = new List<TaxValue>();

        /// <summary>The document's unique code (series validation code and number).</summary>
        public string ATCUD { get; set; }

        /// <summary>The characters of the signature printed on the receipt.</summary>
        public string SignatureStampPT { get; set; }

        public string Obs { get; set; }

        /// <summary>The observation printed on the receipt (the same text as Obs).</summary>
        public string Observation { get => Obs; set => Obs = value; }

        /// <summary>The customer's own reference of the receipt.</summary>
        public string ExtraDocReference { get; set; }

        /// <summary>The address printed on the receipt (the entity's, unless set).</summary>
        public Address Address { get; set; }

        /// <summary>How the receipt is paid when it has no payment lines of its own.</summary>
        public PaymentTypeBE PaymentType { get; set; }

        public PaymentModeBE PaymentMode { get; set; }

        public int SalesManId { get; set; }

        public UserBE Salesman { get; set; }

        /// <summary>A discount on the whole receipt (taken off what the documents are paid with).</summary>
        public decimal DiscountValue { get; set; }

        public bool DiscountOnNetAmount { get; set; }

        /// <summary>Other amounts charged with the receipt (added to what is paid).</summary>
        public decimal OtherValues { get; set; }

        /// <summary>What is actually paid: the documents' paid amounts less the discount plus the other values.</summary>
        public decimal VirtualTotalAmount { get; set; }

        public ReceiptDocument()
        {
            Guid = Guid.NewGuid();
            CreateDate = DateTime.Now;
        }
    }
}
