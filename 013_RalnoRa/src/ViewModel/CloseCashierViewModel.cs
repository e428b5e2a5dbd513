using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The back office's cashier closing: the open session of the cashier given (else the default
    /// of this user and terminal) is closed with the cash counted (DeclaredAmount), optionally
    /// moved to another cashier, through the same CashierClosingOperator as the POS's closing
    /// window; with a closed session given, its closing is changed instead.
    /// </summary>
    public class CloseCashierViewModel : BindableBase
    {
        private readonly DbUniversal _dbContext = Db.CurrentDatabase.Clone();
        private readonly bool _showSuccessMessage;
        private readonly CashierAccountSession _closedSession;

        /// <summary>Asks the view for a count of the cash by payment type.</summary>
        public EventHandler<ShowPaymentTypeCountEventArgs> ShowPaymentTypeCountRequest;

        public CloseCashierViewModel(bool showSuccessMessage, BusinessAccount cashier, CashierAccountSession closedSession)
        {
            _showSuccessMessage = showSuccessMessage;
            _closedSession = closedSession;
            Cashiers = (new BusinessAccountProvider(_dbContext).GetAll() ?? new List<BusinessAccount>()).Where(b => b.IsOnlineCashier()).ToList();
            int? cashierId = cashier?.Id ?? closedSession?.CashierAccountId;
            if (cashierId == null)
                cashierId = new DefaultBusinessAccountGetter(new BusinessAccountProvider(_dbContext)).GetDefaultBusinessAccount(new DefaultBusinessAccountConfig(GlobalVars.IsOffline) { User = SystemSettings.CurrentUser, Terminal = IniFile.TerminalConfiguration })?.Id;
            SelectedCashier = Cashiers.FirstOrDefault(x => x.Id == cashierId);
        }

        public List<BusinessAccount> Cashiers { get; }

        public BusinessAccount SelectedCashier { get; set; }

        /// <summary>The cashier the counted cash goes to; none keeps it.</summary>
        public BusinessAccount DestinationCashier { get; set; }

        public decimal DeclaredAmount { get; set; }

        public FunctionResponse CloseCashier()
        {
            CashierAccountSession session = _closedSession ?? (SelectedCashier == null ? null : new CashierAccountSessionProvider(_dbContext).GetOpenCashierSession(SelectedCashier.Id));
            if (session == null)
            {
                var refused = new FunctionResponse(false);
                refused.AppendError(Language.Translate(46228));
                return refused;
            }
            XConfigBE xConfig = new XConfigMemoryHelper().Get(IniFile.ConfigID);
            BusinessAccountLedgerBE closing = _closedSession == null ? null : new BusinessAccountLedgerProvider(_dbContext).GetCloseCashierMovement(session);
            var operation = new CashierClosingOperation(session)
            {
                Id = closing?.Id ?? new BusinessAccountLedgerProvider(_dbContext).GetNextFreeAccountId(),
                ApplicationSessionDate = closing?.ApplicationSessionDate ?? xConfig.SessionDate,
                Shift = closing?.Shift ?? xConfig.Shift,
                BusinessAccount = SelectedCashier,
                DestinationCashier = DestinationCashier,
                Currency = GlobalVars.GlobalActualCurrency,
                PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU") && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id),
                Terminal = new TerminalProvider(_dbContext).Get(IniFile.Terminal),
                User = SystemSettings.CurrentUser,
                OsDate = DateTime.Now,
                IsNew = closing == null,
                SessionClosingDeclaration = new CashierSessionClosingDeclaration
                {
                    CardDeclarations = new List<CashierAccountSessionDeclaration>(),
                    OthersDeclarations = new List<CashierAccountSessionDeclaration>(),
                    CurrencyDeclarations = new List<CashierAccountSessionDeclaration>
                    {
                        new CashierAccountSessionDeclaration { CashierAccountSessionGuid = session.Guid, Amount = DeclaredAmount, CurrencyId = GlobalVars.GlobalActualCurrency.Id, Description = Language.Translate(10163), PaymentGroupId = (int)PaymentTypeGroup.Cash }
                    }
                }
            };
            FunctionResponse response = new CashierClosingOperator(_dbContext).SaveBusinessAccountFlowOperation(operation);
            if (response.Success && _showSuccessMessage)
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Constant.ApplicationName, Language.Translate(10160));
            return response;
        }
    }
}
