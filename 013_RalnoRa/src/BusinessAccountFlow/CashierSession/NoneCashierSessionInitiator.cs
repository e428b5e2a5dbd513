/*
 * Used when cashier control is off: it always reports success and reads or writes no data.
 */
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.CashierSession {

    public class NoneCashierSessionInitiator : ICashierSessionInitiator {

        public FunctionResponse InitiateCashierSession(BusinessAccount cashierAccount) {
            return new FunctionResponse(true);
        }
    }
}
