/*
 * Carries one payment made against a document, which is found by its type, series and number. It
 * also holds the payment type, deferred date, amount, identification text, and merchant and
 * customer receipt texts. DocumentIdentifier has no field of its own: it is rebuilt from the three
 * document numbers on every read, so it always follows their current values. HaveMerchantReceipt
 * reports whether merchant receipt text is present, and Clone gives a field-by-field copy.
 */
using System;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class TPAPaymentDetail
    {
        Guid _guid;
        int _documentTypeId;
        int _documentSerieId;
        int _documentNumber;
        int _paymentTypeId;
        DateTime _deferredDate;
        decimal _amount;
        string _paymentIdentification;
        string _merchantReceipt;
        string _customerReceipt;

        public TPAPaymentDetail()
        {
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public String DocumentIdentifier
        {
            get
            {
                // A new DocumentIdentifier is built on each read, so setting DocumentNumber
                // afterwards changes the string the next read returns.
                DocumentIdentifier di = new DocumentIdentifier(_documentTypeId, _documentSerieId, _documentNumber);
                return di.StringIdentifier;
            }            
        }

        public int DocumentTypeId
        {
            get { return _documentTypeId;}
            set { _documentTypeId = value; }
        }

        public int DocumentSerieId
        {
            get { return _documentSerieId; }
            set { _documentSerieId = value; }
        }

        public int DocumentNumber
        {
            get { return _documentNumber; }
            set { _documentNumber = value; }
        }

        public int PaymentTypeId
        {
            get { return _paymentTypeId; }
            set { _paymentTypeId = value; }
        }

        public DateTime DeferredDate
        {
            get { return _deferredDate; }
            set { _deferredDate = value; }
        }

        public decimal Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        public String PaymentIdentification
        {
            get { return _paymentIdentification; }
            set { _paymentIdentification = value; }
        }

        public string MerchantReceipt
        {
            get { return _merchantReceipt; }
            set { _merchantReceipt = value; }
        }

        public string CustomerReceipt
        {
            get { return _customerReceipt; }
            set { _customerReceipt = value; }
        }

        public bool HaveMerchantReceipt
        {
            get
            {
                // Null and the empty string both count as no receipt, while text made only of
                // whitespace counts as a receipt.
                if (!String.IsNullOrEmpty(_merchantReceipt))
                    return true;

                return false;
            }
        }

        public TPAPaymentDetail Clone()
        {
            // Every field is a value type or a string, so the copy shares no object that could be
            // changed through the original.
            return (TPAPaymentDetail)this.MemberwiseClone();
        }

    }
}
