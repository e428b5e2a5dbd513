using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.Constants;
using RalnoRa.Entities.TorleDor.DataTypes;

namespace XRest
{
    /// <summary>
    /// A top-up of a card (CheckingAccountCardsBO.RegisterPrePayment): the card, the amount and bonus
    /// loaded, how it is paid (type, payment lines, cashier account, fees) and who loads it for whom.
    /// </summary>
    public class PrePaymentInfo
    {
        public XConfigBE XConf { get; set; }
        public int CardNumber { get; set; }
        public decimal Amount { get; set; }
        public decimal Bonus { get; set; }
        public string Description { get; set; }
        public PaymentTypeBE PaymentType { get; set; }
        public List<InvoicePaymentDetailsBE> InvoicePaymentDetailsList { get; set; }
        public BusinessAccount CashierAccount { get; set; }
        public PaymentFeeConfigurations PaymentFeeConfig { get; set; }
        public TotalWithFeesData FeesAmount { get; set; }
        public bool FromExternalDevice { get; set; }
        public int EmployeeNumber { get; set; }
        public Entity Customer { get; set; }

        /// <summary>
        /// The card credit-note lines a balance transfer carries over from the source card.
        /// </summary>
        public List<DocumentBodyBE> NccList { get; set; }
    }
}
