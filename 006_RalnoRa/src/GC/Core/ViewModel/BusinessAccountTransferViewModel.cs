using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A movement in a grid where the user ticks the ones to take (the transfer dialog).</summary>
    public class BusinessAccountLedgerWithWindowParameters
    {
        public BusinessAccountLedgerWithWindowParameters(BusinessAccountLedgerBE ledger)
        {
            Ledger = ledger;
        }

        public bool IsChecked { get; set; }

        public BusinessAccountLedgerBE Ledger { get; }

        public DateTime CreationDate => Ledger.CreationDate;

        public decimal Amount => Ledger.Amount;

        public BalanceTypes BalanceType => Ledger.BalanceType;

        public string Comments => Ledger.Comments;

        public string DocReferences => Ledger.DocReferences;
    }

    /// <summary>
    /// The transfer dialog of the business account movements screen (022
    /// BusinessAccountSelectionView): the account the movements (or an amount) go to, and, for a
    /// transfer of movements, the ones ticked among those given (all ticked at first). OK keeps
    /// only the ticked ones in the caller's list and closes the dialog; it refuses no account, the
    /// same account, no amount or no movement.
    /// </summary>
    public class BusinessAccountTransferViewModel : BindableBase
    {
        private readonly List<BusinessAccountLedgerBE> _movementsToTransfer;

        public event EventHandler<RequestEventArgsViewModel> RequestDialogResult;

        public BusinessAccountTransferViewModel(int businessAccountSource, bool isAmountTransfer, List<BusinessAccountLedgerBE> movementsToTransfer)
        {
            BusinessAccountSource = businessAccountSource;
            IsAmountTransfer = isAmountTransfer;
            _movementsToTransfer = movementsToTransfer ?? new List<BusinessAccountLedgerBE>();
            LedgersToDeposit = _movementsToTransfer.Select(m => new BusinessAccountLedgerWithWindowParameters(m) { IsChecked = true }).ToList();
            GridLedgerToDepositGridHeaderIsChecked = LedgersToDeposit.Count > 0;
            BusinessAccounts = GlobalVars.GlobalListBusinessAccount.Where(a => a.Id != businessAccountSource).ToList();
        }

        public int BusinessAccountSource { get; set; }

        public bool IsAmountTransfer { get; }

        public decimal Amount { get; set; }

        /// <summary>The account the transfer goes to (0: none chosen).</summary>
        public int SelectedBusinessAccount { get; set; }

        /// <summary>The accounts a transfer can go to (all but the source).</summary>
        public List<BusinessAccount> BusinessAccounts { get; }

        public List<BusinessAccountLedgerWithWindowParameters> LedgersToDeposit { get; }

        /// <summary>The grid's select-all box: true all ticked, false none, null some.</summary>
        public bool? GridLedgerToDepositGridHeaderIsChecked { get; set; }

        public void setNewHeaderIsChecked(bool isChecked)
        {
            GridLedgerToDepositGridHeaderIsChecked = isChecked;
            RaisePropertyChanged("GridLedgerToDepositGridHeaderIsChecked");
        }

        public void Ok_Click()
        {
            string refusal = null;
            if (SelectedBusinessAccount == 0 || SelectedBusinessAccount == BusinessAccountSource)
                refusal = Language.Translate(32680);
            else if (IsAmountTransfer && Amount <= 0)
                refusal = Language.Translate(32686);
            else if (!IsAmountTransfer && !LedgersToDeposit.Any(l => l.IsChecked))
                refusal = Language.Translate(32684);
            if (refusal != null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32686), refusal);
                return;
            }
            if (!IsAmountTransfer)
                _movementsToTransfer.RemoveAll(m => !LedgersToDeposit.Any(l => l.IsChecked && ReferenceEquals(l.Ledger, m)));
            RequestDialogResult?.Invoke(this, new RequestEventArgsViewModel());
        }
    }
}
