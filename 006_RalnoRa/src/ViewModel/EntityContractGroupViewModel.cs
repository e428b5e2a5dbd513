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
    /// The contract groups table of the S.A.T. contracts (ribbon "ContractGroup"): one group at a
    /// time, by id (an id with no stored group starts a new one), saved through
    /// EntityContractGroupPresenter; a group needs a description, and one not saved yet can't be
    /// deleted. Navigation walks the presenter's list.
    /// </summary>
    public class EntityContractGroupViewModel : EntityViewModel<EntityContractGroup>
    {
        private readonly EntityContractGroupPresenter _presenter = new EntityContractGroupPresenter();
        private EntityContractGroup _group;
        private bool _isNew;

        public EntityContractGroupViewModel()
        {
            SupportsNavigation = true;
            NewEntity(null);
        }

        public int GroupId
        {
            get { return _group.Id; }
            set
            {
                EntityContractGroup stored = _presenter.Get(value);
                _isNew = stored == null;
                SetGroup(stored ?? new EntityContractGroup() { Id = value });
            }
        }

        public EntityContractGroup EntityContractGroup
        {
            get { return _group; }
        }

        /// <summary>The screen edits a copy: the list keeps the stored group until it is saved.</summary>
        public void SetGroup(EntityContractGroup group)
        {
            _group = JsonConvert.DeserializeObject<EntityContractGroup>(JsonConvert.SerializeObject(group));
            SetModel(_group);
            RaiseProperties();
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _group = new EntityContractGroup() { Id = _presenter.GetNextId() };
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_group.Description))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_group, _isNew))
            {
                _isNew = false;
                // The presenter's list (navigation) is read again: it keeps only new entries itself.
                _presenter.GetEntityList();
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_group);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            // The presenter drops the group from its list by reference: the list's own instance goes.
            if (_isNew || !_presenter.Delete(_presenter.List.Find(x => x.Id == _group.Id) ?? _group))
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
            Navigate(_presenter.List.FindIndex(x => x.Id == _group.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(_presenter.List.FindIndex(x => x.Id == _group.Id) - 1);
        }

        private void Navigate(int index)
        {
            if (index < 0 || index >= _presenter.List.Count)
                return;
            _isNew = false;
            SetGroup(_presenter.List[index]);
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("GroupId");
            RaisePropertyChanged("EntityContractGroup");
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

        public override EntityContractGroup Model
        {
            get { return _group; }
        }

        public override PresenterBase<EntityContractGroup> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _group; }
        }

        public override Type ModelType
        {
            get { return typeof(EntityContractGroup); }
        }

        public override string Title
        {
            get { return Language.Translate(38760) + (_isNew || _group == null ? string.Empty : ": " + _group.Description); }
        }
    }
}
