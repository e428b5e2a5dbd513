using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The business account types screen (ribbon "AccountType", AccountTypeView): one type at a
    /// time, edited as a copy and saved through AccountTypePresenter. A type needs a description
    /// no other type has; a type that business accounts have is not deleted.
    /// </summary>
    public class AccountTypeViewModel : RecordViewModel<AccountTypeBE>
    {
        private readonly AccountTypePresenter _presenter = new AccountTypePresenter();

        public AccountTypeBE AccountType
        {
            get { return Record; }
            set { Record = value; }
        }

        protected override string RecordProperty
        {
            get { return "AccountType"; }
        }

        protected override AccountTypeBE NewRecord()
        {
            return new AccountTypeBE() { Id = _presenter.GetNextFreeId() };
        }

        protected override bool CanSaveRecord(AccountTypeBE record)
        {
            return !string.IsNullOrWhiteSpace(record.Description) && (!IsNew || _presenter.IsDescriptionFree(record.Description));
        }

        protected override string DeleteRefusal(AccountTypeBE record)
        {
            return _presenter.CanDelete(record) ? null : Language.Translate(34188);
        }

        protected override object KeyOf(AccountTypeBE record)
        {
            return record.Id;
        }

        public override PresenterBase<AccountTypeBE> Presenter
        {
            get { return _presenter; }
        }

        public override string Title
        {
            get { return Language.Translate(32682) + (IsNew ? string.Empty : ": " + Record.Description); }
        }
    }
}
