using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Operation
{
    public class CashierClosingOperation : BusinessAccountFlowOperation
    {
        private CashierAccountSession _currentSession;
        private decimal? _sessionBalance;

        public CashierClosingOperation(CashierAccountSession currentSession)
        {
            this._currentSession = currentSession;
        }

        public CashierAccountSession CurrentSession
        {
            get
            {
                return _currentSession;
            }
        }

        public CashierSessionClosingDeclaration SessionClosingDeclaration { get; set; }

        /// <summary>
        /// Caixa utilizada para fechamento das contas anteriores.
        /// Caso null, deve-se gerar a movimentação de fechamento
        /// </summary>
        public BusinessAccount DestinationCashier { get; set; }

        public bool ShouldValidateBlindClose { get; set; }

        public string CorrectionReason { get; set; }
        /// <summary>
        /// Hides the base Amount with a nullable one, so code that holds a
        /// BusinessAccountFlowOperation reads the base value, not this one. The getter returns the
        /// absolute balance; the sign lives only in BalanceType.
        /// </summary>
        public decimal? Amount
        {
            //Este amount nunca pode ser negativo;
            //Como faz parte do Model, e por não poder haver setters unicos,
            //gere-se o get dinamico; para o set pode ser utilizado normalmente.

            get
            {
                if (!_sessionBalance.HasValue) return null;

                var value = _sessionBalance.Value;
                if (value < 0)
                    return (-value);
                return value;
            }
            set
            {
                _sessionBalance = value;
            }
        }
        public BalanceTypes BalanceType
        {
            get
            {
                if (_sessionBalance == null) return BalanceTypes.none;
                // A zero balance counts as credit; only a null balance gives none.
                if (_sessionBalance.Value > 0) return BalanceTypes.debit;
                else return BalanceTypes.credit;
            }
        }
        public DocumentCurrencyBE Currency { get; set; } // currency from this session

        /// <summary>
        /// Closes the session only once; a session that already has an end date is returned
        /// unchanged. A null Amount stores a balance of 0.
        /// </summary>
        public CashierAccountSession GetClosedCashierAccountSession()
        {
            if (_currentSession.EndDate.HasValue)
                return _currentSession;

            _currentSession.CloseSalesmanId = this.User.Id;
            _currentSession.EndDate = System.DateTime.Now;
            _currentSession.Balance = this.Amount.GetValueOrDefault();

            return _currentSession;
        }
    }
}
