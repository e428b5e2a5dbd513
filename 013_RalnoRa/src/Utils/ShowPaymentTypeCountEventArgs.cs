/*
 * Event data carrying a payment type group, a currency and optional preloaded declarations, plus
 * payment type amounts, an amount and a Handled flag that the constructor leaves unset.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class ShowPaymentTypeCountEventArgs : EventArgs
    {
        public ShowPaymentTypeCountEventArgs(PaymentTypeGroup ptg, DocumentCurrencyBE currency, System.Collections.Generic.List<(int,decimal)> preloadedPaymentDeclarations = null)
        {
            this.PaymentTypeGroup = ptg;
            Currency = currency;
            PreloadedPaymentDeclarations = preloadedPaymentDeclarations;
        }

        public PaymentTypeGroup PaymentTypeGroup { get; set; }
        public DocumentCurrencyBE Currency { get; set; }
        /// <summary>
        /// This is a public field, not a property, and it is null when the constructor argument is
        /// omitted.
        /// </summary>
        public System.Collections.Generic.List<(int, decimal)> PreloadedPaymentDeclarations;
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<PaymentTypeBE, decimal>> ListPaymentType { get; set; }
        public decimal Amount { get; set; }

        public bool Handled { get; set; }
    }
}
