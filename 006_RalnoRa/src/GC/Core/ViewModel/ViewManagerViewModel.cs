using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The views of a grid (the views screen and "save the current view"): a view keeps the grid's
    /// layout, its visible columns, filter and sorting, stored as a FilterAndViewSettings of the
    /// grid's type (AssetsType.View) seen by all users, its author or the chosen groups. The
    /// screen's own key of the initial view (specificModelName) is the grid's (IntialViewId).
    /// </summary>
    public class ViewManagerViewModel : BindableBase
    {
        private readonly ILayoutViewData _data;
        private readonly IDetailDescriptorData _detailData;
        private readonly Type _modelType;
        private readonly string _typeName;
        private readonly FilterAndViewSettingsPresenter _presenter = new FilterAndViewSettingsPresenter();
        private LayoutView _selectedView;
        private GridDetailDescriptor _selectedDetailDescriptor;
        private bool _isNew;

        public event EventHandler UpdateFilterColumnsRequest;
        public event EventHandler ApplyFilterRequest;

        public ViewManagerViewModel(ILayoutViewData data, Type modelType, string specificModelName)
        {
            _data = data;
            _modelType = modelType;
            _typeName = modelType.Name;
            _selectedView = Views.FirstOrDefault(v => v.ViewID == data.AppliedView) ?? Views.FirstOrDefault();
        }

        public ViewManagerViewModel(ILayoutViewData data, IDetailDescriptorData detailData, Type modelType, string specificModelName)
            : this(data, modelType, specificModelName)
        {
            _detailData = detailData;
        }

        public ObservableCollection<LayoutView> Views => _data.Views ?? (_data.Views = new ObservableCollection<LayoutView>());

        public LayoutView SelectedView
        {
            get { return _selectedView; }
            set { _selectedView = value; RaisePropertyChanged(nameof(SelectedView)); }
        }

        /// <summary>The columns the view shows: their captions (or the columns themselves).</summary>
        public ObservableCollection<object> VisibleColumns { get; set; } = new ObservableCollection<object>();

        public IEnumerable<GridDetailDescriptor> DetailDescriptors => _detailData?.BindingDetailDescriptor?.OfType<GridDetailDescriptor>() ?? Enumerable.Empty<GridDetailDescriptor>();

        /// <summary>The detail grid whose filter columns the screen shows.</summary>
        public GridDetailDescriptor SelectedDetailDescriptor
        {
            get { return _selectedDetailDescriptor; }
            set
            {
                _selectedDetailDescriptor = value;
                RaisePropertyChanged(nameof(SelectedDetailDescriptor));
                UpdateFilterColumnsRequest?.Invoke(this, EventArgs.Empty);
            }
        }

        public List<UserGroupBE> Groups => GlobalVars.GlobalListEmployeeGroup;

        public ObservableCollection<UserGroupBE> SelectedGroups { get; } = new ObservableCollection<UserGroupBE>();

        public void New()
        {
            New(_data.DefaultGridSettings, null);
        }

        /// <summary>A new view of the current user with the grid's layout and filter.</summary>
        public void New(string layout, string filterCriteria)
        {
            _isNew = true;
            SelectedView = new LayoutView
            {
                ViewID = Guid.NewGuid().ToString(), LayoutSettings = layout, AppliedFilter = filterCriteria,
                PermissionType = (int)PermissionTypes.CurrenUser, UserCreation = SystemSettings.CurrentUser.Id
            };
        }

        public void Cancel()
        {
            if (_isNew)
                SelectedView = Views.FirstOrDefault();
            _isNew = false;
        }

        /// <summary>Stores the selected view (with the groups that see it) among the grid's views.</summary>
        public bool Save()
        {
            ApplyFilterRequest?.Invoke(this, EventArgs.Empty);
            var captions = VisibleColumns.Select(c => c is Column column ? column.FieldName : Convert.ToString(c)).ToList();
            var fields = _data.ModelColumns.Where(c => captions.Contains(c.FieldCaption) || captions.Contains(c.FieldName)).Select(c => c.FieldName).ToList();
            _selectedView.Details = _selectedView.Details ?? new Dictionary<string, GridDetailDescriptorSettings>();
            _selectedView.Details[_modelType.FullName] = new GridDetailDescriptorSettings { VisibleColumns = fields };
            var settings = new FilterAndViewSettings
            {
                Guid = _selectedView.ViewID, Description = _selectedView.Description, UserId = _selectedView.UserCreation, TypeName = _typeName,
                PermissionType = _selectedView.PermissionType, FilterAndViewData = JsonConvert.SerializeObject(_selectedView), AssetsType = AssetsType.View
            };
            if (!_presenter.Save(settings, _isNew))
                return false;
            AssetsGroupsPermissionsProvider.Delete(settings.Guid);
            if (settings.PermissionType == (int)PermissionTypes.UserGroups)
                foreach (UserGroupBE group in SelectedGroups)
                    AssetsGroupsPermissionsProvider.Save(settings.Guid, group.Id);
            if (_isNew)
                Views.Add(_selectedView);
            if (_selectedView.IsDefault)
                _data.IntialViewId = _selectedView.ViewID;
            _isNew = false;
            return true;
        }

        public void Delete()
        {
            _presenter.Delete(_selectedView.ViewID);
            AssetsGroupsPermissionsProvider.Delete(_selectedView.ViewID);
            Views.Remove(_selectedView);
            SelectedView = Views.FirstOrDefault();
        }

        /// <summary>The grid takes the selected view.</summary>
        public bool Apply()
        {
            if (_selectedView == null)
                return false;
            _data.AppliedView = _selectedView.ViewID;
            return true;
        }

        /// <summary>The groups that see the selected view.</summary>
        public void SetSelectGroups()
        {
            foreach (UserGroupBE group in _presenter.GetGroups(_selectedView.ViewID))
                SelectedGroups.Add(group);
        }
    }
}
