/*
 * Requests an opening for a cashier account and answers with a bool.
 */
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.CashierSession
{
    public interface ICashierOpeningRequester
    {
        bool RequestOpening(BusinessAccount cashierAccount);
    }
}
