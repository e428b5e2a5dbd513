using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The business account screen (ribbon "BusinessAccount", from the accounts' list; 022
    /// BusinessAccountView): one cashier or bank account at a time, edited as a copy and saved
    /// through BusinessAccountPresenter. An account needs a name; one with documents, bank receipts
    /// or settings is not deleted (the presenter says why), and deleting asks the user's permission
    /// and confirmation (the presenter).
    /// </summary>
    public class BusinessAccountViewModel : RecordViewModel<BusinessAccount>
    {
        private readonly BusinessAccountPresenter _presenter = new BusinessAccountPresenter();

        public BusinessAccount BusinessAccount
        {
            get { return Record; }
            set { Record = value; }
        }

        protected override string RecordProperty
        {
            get { return "BusinessAccount"; }
        }

        protected override BusinessAccount NewRecord()
        {
            return new BusinessAccount { Id = _presenter.GetNextFreeAccountId(), Type = (int)BusinessAccountType.Bank, Name = string.Empty, Description = string.Empty, CreditorSchemeId = string.Empty };
        }

        protected override bool CanSaveRecord(BusinessAccount record)
        {
            return !string.IsNullOrWhiteSpace(record.Name);
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (!IsNew && _presenter.CanDelete(Model))
                base.DeleteEntity(param);
        }

        protected override object KeyOf(BusinessAccount record)
        {
            return record.Id;
        }

        public override PresenterBase<BusinessAccount> Presenter
        {
            get { return _presenter; }
        }

        public override string Title
        {
            get { return Language.Translate(32680) + (IsNew ? string.Empty : ": " + Record.Name); }
        }
    }
}
