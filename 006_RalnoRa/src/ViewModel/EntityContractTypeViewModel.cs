using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The contract types table of the S.A.T. contracts (ribbon "ContractType"): one type at a
    /// time, by id (an id with no stored type starts a new one), saved through
    /// EntityContractTypePresenter; a type needs a description, and one not saved yet can't be
    /// deleted. Navigation walks the presenter's list.
    /// </summary>
    public class EntityContractTypeViewModel : EntityViewModel<EntityContractType>
    {
        private readonly EntityContractTypePresenter _presenter = new EntityContractTypePresenter();
        private EntityContractType _contractType;
        private bool _isNew;

        public EntityContractTypeViewModel()
        {
            SupportsNavigation = true;
            NewEntity(null);
        }

        public int TypeId
        {
            get { return _contractType.Id; }
            set
            {
                EntityContractType stored = _presenter.Get(value);
                _isNew = stored == null;
                SetContractType(stored ?? new EntityContractType() { Id = value });
            }
        }

        public EntityContractType EntityContractType
        {
            get { return _contractType; }
        }

        /// <summary>The screen edits a copy: the list keeps the stored type until it is saved.</summary>
        public void SetContractType(EntityContractType contractType)
        {
            _contractType = JsonConvert.DeserializeObject<EntityContractType>(JsonConvert.SerializeObject(contractType));
            SetModel(_contractType);
            RaiseProperties();
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _contractType = new EntityContractType() { Id = _presenter.GetNextId() };
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_contractType.Description))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_contractType, _isNew))
            {
                _isNew = false;
                // The presenter's list (navigation) is read again: it keeps only new entries itself.
                _presenter.GetEntityList();
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_contractType);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            // The presenter drops the type from its list by reference: the list's own instance goes.
            if (_isNew || !_presenter.Delete(_presenter.List.Find(x => x.Id == _contractType.Id) ?? _contractType))
                return;
            RaiseRefreshData();
            SetModel(null);
            CloseView(null);
        }

        protected override void NavigateFirst()
        {
            Navigate(0);
        }

        protected override void NavigateLast()
        {
            Navigate(_presenter.List.Count - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(_presenter.List.FindIndex(x => x.Id == _contractType.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(_presenter.List.FindIndex(x => x.Id == _contractType.Id) - 1);
        }

        private void Navigate(int index)
        {
            if (index < 0 || index >= _presenter.List.Count)
                return;
            _isNew = false;
            SetContractType(_presenter.List[index]);
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("TypeId");
            RaisePropertyChanged("EntityContractType");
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
            get { return null; }
        }

        public override EntityContractType Model
        {
            get { return _contractType; }
        }

        public override PresenterBase<EntityContractType> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _contractType; }
        }

        public override Type ModelType
        {
            get { return typeof(EntityContractType); }
        }

        public override string Title
        {
            get { return Language.Translate(38761) + (_isNew || _contractType == null ? string.Empty : ": " + _contractType.Description); }
        }
    }
}
