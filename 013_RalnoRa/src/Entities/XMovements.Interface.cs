/*
 * Exposes a settable TPAPaymentDetail, a decimal Total and a child Guid.
 */
using System;

using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public interface ITPAPayment
    {
        TPAPaymentDetail TPAPaymentDetail { get; set; }

        decimal Total { get; set; }

        Guid ChildGuid { get; set; }
    }
}
