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
    /// The back office's cashier opening: one of the online cashiers (the one asked for, else the
    /// default of this user and terminal) is opened with its working capital as amount, in cash,
    /// optionally taken from another cashier, through the same CashierOpeningOperator as the POS's
    /// opening window. A cashier already open has its opening movement changed instead.
    /// </summary>
    public class OpenCashierViewModel : BindableBase
    {
        private readonly DbUniversal _dbContext = Db.CurrentDatabase.Clone();
        private BusinessAccount _selectedCashier;
        private BusinessAccount _selectedOriginCashier;
        private decimal _amount;

        /// <summary>Asks the view for a count of the opening amount by payment type.</summary>
        public EventHandler<ShowPaymentTypeCountEventArgs> ShowPaymentTypeCountRequest;

        public OpenCashierViewModel()
        {
            Cashiers = (new BusinessAccountProvider(_dbContext).GetAll() ?? new List<BusinessAccount>()).Where(b => b.IsOnlineCashier()).ToList();
            var userConfiguration = new DefaultBusinessAccountConfig(GlobalVars.IsOffline) { User = SystemSettings.CurrentUser, Terminal = IniFile.TerminalConfiguration };
            BusinessAccount defaultCashier = new DefaultBusinessAccountGetter(new BusinessAccountProvider(_dbContext)).GetDefaultBusinessAccount(userConfiguration);
            if (defaultCashier != null)
                SelectedCashier = Cashiers.FirstOrDefault(x => x.Id == defaultCashier.Id);
        }

        public OpenCashierViewModel(int cashierAccountId) : this()
        {
            SelectedCashier = Cashiers.FirstOrDefault(x => x.Id == cashierAccountId);
        }

        public List<BusinessAccount> Cashiers { get; }

        /// <summary>The cashiers the opening amount can be taken from.</summary>
        public List<BusinessAccount> OriginCashiers
        {
            get { return Cashiers.Where(x => x != _selectedCashier).ToList(); }
        }

        public bool ShouldShowSuccessMessage { get; set; }

        public BusinessAccount SelectedCashier
        {
            get { return _selectedCashier; }
            set
            {
                _selectedCashier = value;
                if (value != null)
                    Amount = value.WorkingCapital;
                RaisePropertyChanged("SelectedCashier");
                RaisePropertyChanged("OriginCashiers");
            }
        }

        public BusinessAccount SelectedOriginCashier
        {
            get { return _selectedOriginCashier; }
            set { _selectedOriginCashier = value; RaisePropertyChanged("SelectedOriginCashier"); }
        }

        public decimal Amount
        {
            get { return _amount; }
            set { _amount = value; RaisePropertyChanged("Amount"); }
        }

        public FunctionResponse OpenCashier()
        {
            if (_selectedCashier == null)
            {
                var refused = new FunctionResponse(false);
                refused.AppendError(Language.Translate(46228));
                return refused;
            }
            XConfigBE xConfig = new XConfigMemoryHelper().Get(IniFile.ConfigID);
            var operation = new CashierOpeningOperation
            {
                Id = new BusinessAccountLedgerProvider(_dbContext).GetNextFreeAccountId(),
                User = SystemSettings.CurrentUser,
                Terminal = new TerminalProvider(_dbContext).Get(IniFile.Terminal),
                Shift = xConfig.Shift,
                Amount = _amount,
                ApplicationSessionDate = xConfig.SessionDate,
                BusinessAccount = _selectedCashier,
                PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism.Equals("NU") && x.CurrencyId == GlobalVars.GlobalActualCurrency.Id),
                IsNew = true,
                OriginCashier = _selectedOriginCashier
            };
            if (new CashierAccountSessionProvider(_dbContext).IsOpenCashier(_selectedCashier.Id))
            {
                BusinessAccountLedgerBE openingMovement = new BusinessAccountLedgerProvider(_dbContext).GetOpenCashierMovement(_selectedCashier.Id);
                operation.IsNew = false;
                operation.OriginCashier = null;
                operation.OsDate = openingMovement.CreationDate;
                operation.Id = openingMovement.Id;
                operation.ApplicationSessionDate = openingMovement.ApplicationSessionDate;
            }
            FunctionResponse response = new CashierOpeningOperator(_dbContext).SaveBusinessAccountFlowOperation(operation);
            if (response.Success && ShouldShowSuccessMessage)
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Constant.ApplicationName, Language.Translate(10160));
            return response;
        }
    }
}
