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
    /// The customer groups screen (ribbon "EntityGroups", EntityGroupsView): one group at a time,
    /// edited as a copy and saved through EntityGroupsPresenter (which asks before a delete). A
    /// group needs a description; its values can be given to the customers of the group.
    /// </summary>
    public class EntityGroupsViewModel : EntityViewModel<EntityGroups>
    {
        private readonly EntityGroupsPresenter _presenter = new EntityGroupsPresenter();
        private EntityGroups _group;
        private bool _isNew;

        public EntityGroupsViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        public EntityGroups EntityGroup
        {
            get { return _group; }
            set
            {
                _isNew = false;
                _group = JsonConvert.DeserializeObject<EntityGroups>(JsonConvert.SerializeObject(value));
                SetModel(_group);
                RaiseProperties();
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _group = new EntityGroups() { Id = _presenter.GetNextFreeEntityGroupId() };
            SetModel(_group);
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
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_group);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew)
                return;
            if (_presenter.Delete(_group))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        /// <summary>The customers of the stored group take its values.</summary>
        public void ApplySettingsToCustomers()
        {
            if (!_isNew)
                _presenter.ApplyEntityGroupSettingsToCustomers(_group);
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
            Navigate(list => list.FindIndex(x => x.Id == _group.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(list => _isNew ? list.Count - 1 : list.FindIndex(x => x.Id == _group.Id) - 1);
        }

        private void Navigate(Func<List<EntityGroups>, int> index)
        {
            List<EntityGroups> list = _presenter.GetEntityList();
            int i = index(list);
            if (i >= 0 && i < list.Count)
                EntityGroup = list[i];
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("EntityGroup");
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
            get { return new string[] { _group.Id.ToString() }; }
        }

        public override EntityGroups Model
        {
            get { return _group; }
        }

        public override PresenterBase<EntityGroups> Presenter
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
            get { return typeof(EntityGroups); }
        }

        public override string Title
        {
            get { return Language.Translate(36692) + (_isNew ? string.Empty : ": " + _group.Description); }
        }
    }
}
