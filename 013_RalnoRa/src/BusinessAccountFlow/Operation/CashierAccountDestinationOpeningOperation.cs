/*
 * Represents the credit side of a cashier account opening. Its business account comes from a
 * default configuration built from the operation's cashier user and terminal and the global
 * offline flag. Amount falls back to the account's working capital until it is set explicitly.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.BusinessAccountFlow.Operation
{
    public class CashierAccountDestinationOpeningOperation : CashierAccountOpeningOperation
    {
        private decimal? _amount;
        public CashierAccountDestinationOpeningOperation(CashierAccountOperationRecord cashierOperationRecord, BusinessAccountGetterByDefaultEntityConfiguration defaultAccountGetter) : base(cashierOperationRecord, defaultAccountGetter)
        {
        }

        public override BalanceTypes BalanceType => BalanceTypes.credit;

        public override decimal Amount
        {
            // _amount stays null until the setter runs, so with a working capital of 500 and no
            // assignment, Amount reads 500.
            get => _amount ?? BusinessAccount.WorkingCapital;
            set
            {
                _amount = value;
            }
        }

        public CashierAccountOriginOpeningOperation OriginOpeningOperation { get; set; }

        private DefaultBusinessAccountEntityConfiguration DefaultAccountConfigInDestinationOpeningOperation
        {
            get
            {
                // A new configuration is built on each read, so it reflects the current User,
                // Terminal and offline flag.
                return new DefaultBusinessAccountEntityConfiguration(GlobalVars.IsOffline)
                {
                    CashierUser = User,
                    CashierTerminal = Terminal
                };
            }
        }

        protected override BusinessAccount GetDefaultBusinessAccount()
        {
            if (DefaultAccountConfigInDestinationOpeningOperation != null)
                return DefaultBusinessAccountGetter.GetDefaultBusinessAccount(DefaultAccountConfigInDestinationOpeningOperation);
            else
                return null;
        }

        /// <summary>
        /// Joins a translated text with the account id, separated by " - ".
        /// </summary>
        protected override string GetDefaultOperationComment()
            => $"{Localization.Language.Translate(42224)} - {BusinessAccount.Id}";
    }
}
