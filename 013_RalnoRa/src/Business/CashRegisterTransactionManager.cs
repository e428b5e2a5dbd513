/*
 * Records manual cash register movements as business account flow operations. Transact fills in
 * defaults where arguments are missing. It takes the cashier account from the default for the
 * current user and terminal, and the payment type from the "NU" mechanism in the current currency.
 * It then builds a CashierManualMovementOperation and has CashierManualMovementOperator save it.
 * Missing accounts and closed cashiers come back as errors in the response, while operations
 * without a movement type mapping throw.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Utils;

namespace RalnoRa.Business
{
    public class CashRegisterTransactionManager
    {
        private readonly XConfigBE _xconfig;
        private readonly DbUniversal _dbContext;

        public CashRegisterTransactionManager() : this(Db.CurrentDatabase)
        {
        }
        
        public CashRegisterTransactionManager(DbUniversal dbContext)
        {
            _dbContext = dbContext;
            _xconfig = new XConfigMemoryHelper(dbContext).Get(IniFile.ConfigID);
        }

        /// <summary>
        /// PAYMENT is an alias with the same value as MoneyOut, so it maps to an Outlet movement.
        /// </summary>
        public enum CROperation
        {
            Opening = 1,

            MoneyIn = 2,

            MoneyOut = 3,

            Empty = 4,

            Sale = 5,

            Closure = 6,
            PAYMENT = MoneyOut
        }
        
        /// <summary>
        /// Only MoneyIn, MoneyOut and PAYMENT are supported. Any other operation throws
        /// NotSupportedException when the movement operation is built, which happens before the
        /// open-cashier check.
        /// </summary>
        public BusinessAccountFlowResponse Transact(CROperation operation, decimal amount, string comments, BusinessAccount cashierAccount = null, PaymentTypeBE paymentType = null)
        {
            var response = new BusinessAccountFlowResponse(success: true);

            var terminal = new TerminalProvider(_dbContext).Get(IniFile.Terminal);
            var getDefaultBusinessAccount = new DefaultBusinessAccountGetter(new BusinessAccountProvider(_dbContext));
            if (cashierAccount == null)
            {
                cashierAccount = getDefaultBusinessAccount.GetDefaultBusinessAccount(new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
                {
                    User = SystemSettings.CurrentUser,
                    Terminal = terminal
                });
            }

            // The default lookup can also find nothing, in which case the error is returned
            // without saving.
            if (cashierAccount == null)
            {
                response.AppendError(Language.Translate(Messages.XD46378));
                return response;
            }

            if (paymentType == null)
            {
                // If no payment type matches, paymentType stays null and is passed on as it is.
                paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU") && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id);
            }

            var cashierSessionInitiator = new CashierSessionInitiatorFactory(null, _dbContext).Create(cashierAccount.CashierControl);

            var config = new XConfigMemoryHelper(_dbContext).Get(IniFile.ConfigID);

            var cashierMovementOperation = new CashierManualMovementOperation(GetCashierMovementTypeByCROperation(operation))
            {
                BusinessAccount = cashierAccount,
                User = SystemSettings.CurrentUser,
                Terminal = terminal,
                Shift = config.Shift,
                Amount = amount,
                ApplicationSessionDate = config.SessionDate,
                PaymentType = paymentType,
                Comments = comments
            };

            // Refuses to save for a Cashier-type account whose session is not open. The exception
            // is an account whose cashier control opens the session on the first sale after the
            // last closing. Other account types are never blocked here.
            if (!new CashierAccountSessionProvider(_dbContext).IsOpenCashier(cashierAccount.Id)
              && !(cashierAccount?.CashierControl == (int)CashierControl.SessionWithFirstSaleRefundAfterLastClosing)
              && (cashierAccount?.Type == (int)BusinessAccountType.Cashier))
            {
                response.AppendError(Language.Translate(Messages.XD46356, cashierAccount.ToString()));
                return response;
            }

            // The result of the save becomes the response; the success response created above is
            // used only on the error paths.
            return new CashierManualMovementOperator(cashierSessionInitiator, _dbContext).SaveBusinessAccountFlowOperation(cashierMovementOperation);

        }

        /// <summary>
        /// Maps register operations to cashier movement types; only money in and out have a
        /// mapping.
        /// </summary>
        private CashierMovementType GetCashierMovementTypeByCROperation(CROperation cROperation)
        {
            switch (cROperation)
            {

                case CROperation.MoneyIn:
                    return CashierMovementType.Inlet;

                case CROperation.MoneyOut:
                    return CashierMovementType.Outlet;

                default: throw new NotSupportedException("Operation not implemented in CashRegisterTransactionManager");
            }
        }
    }
}
