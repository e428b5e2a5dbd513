/*
 * Carries a summary of one sale document: type, series, number, total, exchange, customer key,
 * name and VAT number, payment mode, total discounts and the document's Guid. Values come either
 * from the full constructor or from the setters. The only derived value is Delivered, which adds
 * the total and the exchange and returns the sum as text.
 */
using System;

namespace RalnoRa.Entities
{
    public class LastSaleInformationBE
    {
        private string _documentType;
        private string _serie;
        private int _number;
        private decimal _total;
        private decimal _exchange;
        private string _customerKeyId;
        private string _customerName;
        private string _customerVat;
        private string _paymentMode;
        private decimal _totalDiscounts;
        private Guid _documentGuid;

        /// <summary>
        /// Leaves strings null, numbers 0 and DocumentGuid as Guid.Empty.
        /// </summary>
        public LastSaleInformationBE()
        {
        }

        /// <summary>
        /// Copies each argument into its field without checks, so null strings are stored as null.
        /// </summary>
        public LastSaleInformationBE(string documentType, string serie, int number, decimal total, decimal exchange, string customerKeyId, string customerName, string customerVat, string paymentMode, decimal totalDiscounts, Guid documentGuid)
        {
            _documentType = documentType;
            _serie = serie;
            _number = number;
            _total = total;
            _exchange = exchange;
            _customerKeyId = customerKeyId;
            _customerName = customerName;
            _customerVat = customerVat;
            _paymentMode = paymentMode;
            _totalDiscounts = totalDiscounts;
            _documentGuid = documentGuid;
        }

        public string DocumentType
        {
            get { return _documentType; }
            set { _documentType = value; }
        }

        public string Serie
        {
            get { return _serie; }
            set { _serie = value; }
        }

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public decimal Total
        {
            get { return _total; }
            set { _total = value; }
        } 
        
        public decimal Exchange 
        {
            get { return _exchange; }
            set { _exchange = value; }
        }

        public string CustomerKeyId
        {
            get { return _customerKeyId; }
            set { _customerKeyId = value; }
        }

        public string CustomerName
        {
            get { return _customerName; }
            set { _customerName = value; }
        }

        public string CustomerVat
        {
            get { return _customerVat; }
            set { _customerVat = value; }
        }

        public string PaymentMode
        {
            get { return _paymentMode; }
            set { _paymentMode = value; }
        }

        public string Delivered
        {
            // Formats the sum with N2 in the current culture: a total of 12.50 and an exchange of
            // 7.50 give "20.00" under a culture that uses a dot for decimals.
            get { return (this._total+this._exchange).ToString("N2"); }
        }

        public decimal TotalDiscounts
        {
            get { return _totalDiscounts; }
            set { _totalDiscounts = value; }
        }

        public Guid DocumentGuid
        {
            get { return _documentGuid; }
            set { _documentGuid = value; }
        }
    }
}
