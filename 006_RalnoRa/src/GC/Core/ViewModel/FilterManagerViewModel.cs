using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Data.Filtering;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The filters screen of a grid (a report, a list...): the filters saved for the grid's type
    /// (FilterAndViewSettings of AssetsType.Filter, seen by all users, their author or the chosen
    /// groups), written and deleted here; Apply gives the chosen one to the grid.
    /// </summary>
    public class FilterManagerViewModel : BindableBase
    {
        private readonly IFilterData _data;
        private readonly FilterAndViewSettingsPresenter _presenter = new FilterAndViewSettingsPresenter();
        private Filter _selectedFilter;
        private bool _isNew;

        public FilterManagerViewModel(IFilterData data)
        {
            _data = data;
            Filters = new ObservableCollection<Filter>(_presenter.GetAll(TypeName, AssetsType.Filter).Select(f => new Filter
            {
                FilterID = f.Guid, Description = f.Description, FilterString = f.FilterAndViewData, PermissionType = f.PermissionType, UserCreation = f.UserId
            }));
        }

        private string TypeName => _data.SaveId + _data.GetColumnsModelType().Name;

        public ObservableCollection<Filter> Filters { get; }

        public Filter SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                _selectedFilter = value;
                RaisePropertyChanged(nameof(SelectedFilter));
                RaisePropertyChanged(nameof(FilterCriteria));
            }
        }

        /// <summary>The selected filter's criteria, as the filter editor shows them.</summary>
        public CriteriaOperator FilterCriteria
        {
            get { return string.IsNullOrEmpty(_selectedFilter?.FilterString) ? null : CriteriaOperator.Parse(_selectedFilter.FilterString); }
            set
            {
                if (_selectedFilter != null)
                    _selectedFilter.FilterString = value?.ToString();
            }
        }

        public List<UserGroupBE> Groups => GlobalVars.GlobalListEmployeeGroup;

        public ObservableCollection<UserGroupBE> SelectedGroups { get; } = new ObservableCollection<UserGroupBE>();

        /// <summary>A new filter of the current user, from the grid's filter when one is given.</summary>
        public void New(string actualFilter)
        {
            _isNew = true;
            SelectedFilter = new Filter { FilterID = Guid.NewGuid().ToString(), FilterString = actualFilter, PermissionType = (int)PermissionTypes.CurrenUser, UserCreation = SystemSettings.CurrentUser.Id };
        }

        public void Cancel()
        {
            if (_isNew)
                SelectedFilter = Filters.FirstOrDefault();
            _isNew = false;
        }

        /// <summary>Stores the selected filter (and the groups that see it) and gives the grid the filters.</summary>
        public bool Save()
        {
            var settings = new FilterAndViewSettings
            {
                Guid = _selectedFilter.FilterID, Description = _selectedFilter.Description, UserId = _selectedFilter.UserCreation, TypeName = TypeName,
                PermissionType = _selectedFilter.PermissionType, FilterAndViewData = _selectedFilter.FilterString, AssetsType = AssetsType.Filter
            };
            if (!_presenter.Save(settings, _isNew))
                return false;
            AssetsGroupsPermissionsProvider.Delete(settings.Guid);
            if (settings.PermissionType == (int)PermissionTypes.UserGroups)
                foreach (UserGroupBE group in SelectedGroups)
                    AssetsGroupsPermissionsProvider.Save(settings.Guid, group.Id);
            if (_isNew)
                Filters.Add(_selectedFilter);
            _isNew = false;
            _data.Filters = new ObservableCollection<Filter>(Filters);
            return true;
        }

        public void Delete()
        {
            _presenter.Delete(_selectedFilter.FilterID);
            AssetsGroupsPermissionsProvider.Delete(_selectedFilter.FilterID);
            Filters.Remove(_selectedFilter);
            _data.Filters = new ObservableCollection<Filter>(Filters);
            SelectedFilter = Filters.FirstOrDefault();
        }

        /// <summary>The grid takes the selected filter.</summary>
        public bool Apply()
        {
            if (_selectedFilter == null)
                return false;
            _data.Filters = new ObservableCollection<Filter>(Filters);
            _data.AppliedFilter = _selectedFilter.FilterID;
            return true;
        }

        /// <summary>The groups that see the selected filter.</summary>
        public void SetSelectGroups()
        {
            foreach (UserGroupBE group in _presenter.GetGroups(_selectedFilter.FilterID))
                SelectedGroups.Add(group);
        }
    }
}
