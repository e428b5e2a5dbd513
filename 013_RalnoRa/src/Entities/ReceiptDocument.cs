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

        /// <summary>Not saved yet: a receipt is numbered when it is saved.</summary>
        public bool IsNew => Number == 0;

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

        public ReceiptDocument()
        {
            Guid = Guid.NewGuid();
            CreateDate = DateTime.Now;
        }
    }
}
