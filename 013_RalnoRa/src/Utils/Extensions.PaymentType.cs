using System;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static partial class Extensions
    {
        /// <summary>
        /// Payment types of mechanism RB (direct debit) settle through a bank receipt drawn on the
        /// customer's remittance account.
        /// </summary>
        public static bool IssueBankReceipt(this PaymentTypeBE paymentType)
        {
            return paymentType != null && paymentType.PaymentMechanism != null
                && paymentType.PaymentMechanism.Equals(PaymentMechanism.RB.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
