/*
 * Records the opening of a cashier, optionally as a transfer from OriginCashier.
 */
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operation
{
    public class CashierOpeningOperation : BusinessAccountFlowOperation
    {
        public BusinessAccount OriginCashier { get; set; }

        public override decimal Amount
        {
            get
            {
                // Until Amount is set, it reads the account's WorkingCapital, so BusinessAccount
                // must be non-null.
                return _amount ?? BusinessAccount.WorkingCapital;
            }
            set
            {
                _amount = value;
            }
        }

        decimal? _amount;
    }
}
