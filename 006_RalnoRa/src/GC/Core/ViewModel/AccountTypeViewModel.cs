using System;
using System.Collections.Generic;
using Newtonsoft.Json;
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
    public class AccountTypeViewModel : EntityViewModel<AccountTypeBE>
    {
        private readonly AccountTypePresenter _presenter = new AccountTypePresenter();
        private AccountTypeBE _accountType;
        private bool _isNew;

        public AccountTypeViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        public AccountTypeBE AccountType
        {
            get { return _accountType; }
            set
            {
                _isNew = false;
                _accountType = JsonConvert.DeserializeObject<AccountTypeBE>(JsonConvert.SerializeObject(value));
                SetModel(_accountType);
                RaiseProperties();
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _accountType = new AccountTypeBE() { Id = _presenter.GetNextFreeId() };
            SetModel(_accountType);
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_accountType.Description) || (_isNew && !_presenter.IsDescriptionFree(_accountType.Description)))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_accountType, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_accountType);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew)
                return;
            if (!_presenter.CanDelete(_accountType))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(34188));
                return;
            }
            if (_presenter.Delete(_accountType))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        protected override void NavigateFirst()
        {
            Navigate(list => 0);
        }

        protected override void NavigateLast()
        {
            Navigate(list => list.Count - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(list => list.FindIndex(x => x.Id == _accountType.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(list => _isNew ? list.Count - 1 : list.FindIndex(x => x.Id == _accountType.Id) - 1);
        }

        private void Navigate(Func<List<AccountTypeBE>, int> index)
        {
            List<AccountTypeBE> list = _presenter.GetEntityList();
            int i = index(list);
            if (i >= 0 && i < list.Count)
                AccountType = list[i];
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("AccountType");
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return new string[] { _accountType.Id.ToString() }; }
        }

        public override AccountTypeBE Model
        {
            get { return _accountType; }
        }

        public override PresenterBase<AccountTypeBE> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _accountType; }
        }

        public override Type ModelType
        {
            get { return typeof(AccountTypeBE); }
        }

        public override string Title
        {
            get { return Language.Translate(32682) + (_isNew ? string.Empty : ": " + _accountType.Description); }
        }
    }
}
