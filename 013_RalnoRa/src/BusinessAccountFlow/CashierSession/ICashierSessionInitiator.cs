/*
 * Starts a cashier session for an account, reporting the outcome as a function response.
 */
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.CashierSession
{
    public interface ICashierSessionInitiator
    {
        FunctionResponse InitiateCashierSession(BusinessAccount cashierAccount);
    }
}
