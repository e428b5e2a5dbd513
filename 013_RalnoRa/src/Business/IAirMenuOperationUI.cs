using System;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;

namespace RalnoRa.Business
{
    /// <summary>
    /// What the screen does for the AirMenu connection: take an order into a table or delivery, issue
    /// the billing document of a paid order, and tell when an order's PDF was exported.
    /// </summary>
    public interface IAirMenuOperationUI
    {
        event Action<Order, string> ExportToPDFCompleted;

        bool ProcessOrder(Order order);

        /// <summary>The header of the document issued, or null when none was.</summary>
        DocumentHeaderBE IssueBillingDocument(Order order, Entity customer, PaymentTypeBE paymentType);
    }
}
