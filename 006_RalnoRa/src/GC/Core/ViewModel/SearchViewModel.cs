/*
 * Backs a search-and-pick screen over a set of entities. It holds the rows to show, the column
 * list with its visibility, the current search text and the saved filters, and it records which
 * entity or entities the user picked. Rows come either from a presenter, which also supplies
 * delete, reload and tree settings, or from a value list passed in, in which case tree settings
 * are read from the first item. Each constructor fills the values and columns and then loads the
 * saved filters keyed by screen and model type, so _baseType must be set before LoadFilters runs.
 * Choosing a saved filter through AppliedFilter copies its text into GridFilter, and setting
 * Success to true freezes the current selection into ReturnEntity and ReturnEntities for the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Entities;
using static RalnoRa.Framework.Services;

namespace RalnoRa.GC.Core.ViewModel
{
    public class SearchViewModel : ViewModelBase,  IFilterData, ICachedViewModel
    {
        private bool _success;
        private bool _multiSelection;
        private bool _allowCreateNewEntity;
        private bool _allowDeleteEntity;
       
        /// <summary>
        /// Live selection bound by the view; the Success setter copies it, so later selection
        /// changes do not alter the returned list.
        /// </summary>
        ObservableCollection<object> _selectedEntities = new ObservableCollection<object>();
        private PresenterBase _presenter;
        
        /// <summary>
        /// First item of the value list when the entity type is a tree; it is consulted only when
        /// no presenter is set, for the key, parent and derivation settings.
        /// </summary>
        private RalnoRa.Utils.ITreeView _iTreeView = null;
        private string _searchString = "";
        private FilterAndViewSettingsPresenter _filterAndViewsPresenter = new FilterAndViewSettingsPresenter();

        ObservableCollection<Column> _allTableViewColumns;
        ObservableCollection<Column> _tableViewColumns;
        /// <summary>
        /// Rows shown by the grid, kept as object because they may be whatever the presenter's
        /// GetAll returns or whatever the caller passed in.
        /// </summary>
        private object _values;
        private object _selectedEntity;
        /// <summary>
        /// This and _returnEntities are snapshots taken when Success is set to true; they stay null
        /// until then.
        /// </summary>
        private object _returnEntity;
        private ObservableCollection<object> _returnEntities;
        private Type _baseType;
        private ColumnChooserViewModel _SettingsViewModel;
        private string _appliedFilter;
        private ObservableCollection<Filter> _filters = new ObservableCollection<Filter>();
        private string _title = string.Empty;
        private string _gridFilter;
        private bool _cached;

        /// <summary>
        /// Raised with null sender and arguments whenever Filters is replaced, so the view can
        /// rebuild its filter menu.
        /// </summary>
        public EventHandler RefreshFiltersMenu;
        /// <summary>
        /// Raised after each AddExtraOption so the view can rebuild the extra-options menu.
        /// </summary>
        public EventHandler RefreshExtraOptionsMenu;

        #region Constructor
        /// <summary>
        /// Presenter-backed form: rows are fetched from the presenter at once, so presenter must
        /// not be null, and delete, reload and tree settings all go through it.
        /// </summary>
        public SearchViewModel(PresenterBase presenter, Type baseType, string InitialSearchString, bool allowCreateNewEntity = false, bool multiSelection = false, bool allowDeleteEntity = false)
        {
            if (InitialSearchString != null)
                _searchString = InitialSearchString;

            _multiSelection = multiSelection;
            _allowCreateNewEntity = allowCreateNewEntity;
            _allowDeleteEntity = allowDeleteEntity;
           
            _presenter = presenter;
            _values = presenter.GetAll(true);
            _baseType = baseType;


            // Only columns flagged for quick searches are offered, and visibility defaults are
            // then set from that same full list.
            _allTableViewColumns = _baseType.GetColumns(BrowsableFlagTypes.InQuicksearches);
            Column.UpdateDefaultVisility(_allTableViewColumns, _allTableViewColumns.ToList());

            _selectedEntities.CollectionChanged += _selectedEntities_CollectionChanged;
            LoadFilters();
        }


        /// <summary>
        /// Value-backed form with no presenter: DeleteEntity returns false, and tree settings come
        /// from the first item instead.
        /// </summary>
        public SearchViewModel(object values, Type baseType, string InitialSearchString, bool allowCreateNewEntity = false, bool multiSelection = false, string title = null, bool allowDeleteEntity = false)
        {
            _title = title;
            if (InitialSearchString != null)
                _searchString = InitialSearchString;
            _multiSelection = multiSelection;
            _allowCreateNewEntity = allowCreateNewEntity;
            _allowDeleteEntity = allowDeleteEntity;

            _values = values;
            _baseType = baseType;

            // Tree detection needs all three conditions: an IList, a base type implementing an
            // interface named ITreeView, and at least one item. An empty list, for example, leaves
            // _iTreeView null, so AllowTreeViewSearch is false; the 'as' cast also yields null if
            // the first item is not RalnoRa.Utils.ITreeView.
            if (_values != null && _values is IList && _baseType.GetInterface("ITreeView") != null)
            {
                IList values_ = (IList)_values;
                if (values_.Count > 0)
                    _iTreeView = values_[0] as RalnoRa.Utils.ITreeView;
            }

            _allTableViewColumns = _baseType.GetColumns(BrowsableFlagTypes.InQuicksearches);
            Column.UpdateDefaultVisility(_allTableViewColumns, _allTableViewColumns.ToList());

            _selectedEntities.CollectionChanged += _selectedEntities_CollectionChanged;
            LoadFilters();
        }

        private void _selectedEntities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Opens a dynamic report as a search table using the report's own rows, columns and
        /// description, and takes the report GUID as the view ID.
        /// </summary>
        public SearchViewModel(DynamicReport dynamicReport, string searchString)
            : this(dynamicReport.Values, typeof(DynamicReport), dynamicReport.Columns, searchString, dynamicReport.Description)
        {
            ViewId = dynamicReport.ReportGuid;
        }

        /// <summary>
        /// Column-list form: the given columns are used as they are, with no quick-search filtering
        /// and no default visibility pass, and multi-selection stays off.
        /// </summary>
        public SearchViewModel(object values, Type baseType, IEnumerable<Column> cols, string searchString, string title = null)
        {
            _title = title;
            _allowCreateNewEntity = false;
            _allowDeleteEntity = false;
            if (searchString != null)
                _searchString = searchString;
            
            _values = values;
            _allTableViewColumns = new ObservableCollection<Column>(cols);
            _baseType = baseType;

            if (_values != null && _values is IList && _baseType.GetInterface("ITreeView") != null)
            {
                IList values_ = (IList)_values;
                if (values_.Count > 0)
                    _iTreeView = values_[0] as RalnoRa.Utils.ITreeView;
            }


            _selectedEntities.CollectionChanged += _selectedEntities_CollectionChanged;
            LoadFilters();
        }
        #endregion

        public bool MultiSelection
        {
            get
            {
                return _multiSelection;
            }
        }

        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                // The notification is raised on every set, including when the same text is set
                // again.
                _searchString = value;
                RaisePropertyChanged("SearchString");
            }
        }


        /// <summary>
        /// Rebuilds TableViewVisibleColumns as a new collection of the columns whose Visible flag
        /// is set, kept in the order of the full list; that property stays null until this runs at
        /// least once.
        /// </summary>
        public void UpdateVisibleColumns()
        {
            _tableViewColumns = new ObservableCollection<Column>();
            foreach (Column column in _allTableViewColumns)
            {
                if (column.Visible)
                    _tableViewColumns.Add(column);
            }
        }

        #region Overrides
        
        /// <summary>
        /// Plain storage for the ICachedViewModel flag; nothing in this class reads it.
        /// </summary>
        public bool Cached
        {
            get { return _cached; }
            set { _cached = value; }
        }

        public override Type ModelType
        {
            get { return _baseType; }
        }

        public override string Title
        {
            get
            {
                // An explicit title wins; a null or empty title falls back to the display name of
                // the entity type.
                if (!string.IsNullOrEmpty(_title))
                    return _title;

                return _baseType.GetClassDisplayName(false);

            }
        }

        public override MenuGroups Menu
        {
            get { return null; }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        #endregion

        #region Base Class

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public PresenterBase Presenter
        {
            get { return _presenter; }
            set { _presenter = value; }
        }

        public override object BaseModel
        {
            get { return null; }
        }

        /// <summary>
        /// Reloads rows from the presenter and notifies listeners, but only when something
        /// subscribes to RefreshData; with no subscriber the values are left as they were.
        /// </summary>
        public void OnRefreshData()
        {
            if (RefreshData != null)
            {
                _values = _presenter.GetAll(false);
                RefreshData(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Created on first read and then reused; ApplyColumnSettings reads the field directly, so
        /// this getter must have run before it.
        /// </summary>
        public ColumnChooserViewModel SettingsViewModel
        {
            get
            {
                if (_SettingsViewModel == null)
                {
                    _SettingsViewModel = new ColumnChooserViewModel();
                }
                return _SettingsViewModel;
            }
        }

        /// <summary>
        /// Setting true copies the current single and multiple selection into ReturnEntity and
        /// ReturnEntities, while setting false keeps any earlier snapshot. With two rows selected,
        /// for example, Success = true gives ReturnEntities a new collection of those two rows that
        /// later selection changes do not touch.
        /// </summary>
        public bool Success
        {
            get { return _success; }
            set
            {
                _success = value;
                if (_success)
                {
                    _returnEntity = _selectedEntity;
                    _returnEntities = new ObservableCollection<object>(_selectedEntities);
                }
            }
        }

        /// <summary>
        /// The constructor flag is narrowed by the current user's rights: when a view type is
        /// registered for the entity, the user needs the action '&lt;view type name&gt;.new'. If no
        /// view type is found, the flag is returned unchanged.
        /// </summary>
        public bool AllowCreateNewEntity
        {
            get
            {
                bool allow = _allowCreateNewEntity;
                if (allow)
                {
                    //Security
                    Type viewType;
                    ViewFactoryService.GetServiceFromEntity(_baseType, out viewType);
                    if (viewType != null)
                        allow = SystemSettings.CurrentUser.CheckActionPermission(viewType.Name + ".new");
                }
                return allow;
            }

            set
            {
                _allowCreateNewEntity = value;
                RaisePropertyChanged("AllowCreateNewEntity");
            }
        }

        /// <summary>
        /// Same rule as AllowCreateNewEntity with the '.delete' action; a view type named
        /// OrderViewModel, for example, checks 'OrderViewModel.delete'.
        /// </summary>
        public bool AllowDeleteEntity
        {
            get
            {
                bool allow = _allowDeleteEntity;
                if (allow)
                {
                    //Security
                    Type viewType;
                    ViewFactoryService.GetServiceFromEntity(_baseType, out viewType);
                    if (viewType != null)
                        allow = SystemSettings.CurrentUser.CheckActionPermission(viewType.Name + ".delete");
                }
                return allow;
            }
            set
            {
                _allowDeleteEntity = value;
                RaisePropertyChanged("AllowDeleteEntity");
            }
        }

        /// <summary>
        /// Null until UpdateVisibleColumns has built it.
        /// </summary>
        public ObservableCollection<Column> TableViewVisibleColumns
        {
            get { return _tableViewColumns; }
        }

        public ObservableCollection<Column> TableViewColumns
        {
            get { return _allTableViewColumns; }
        }

        public object Values
        {
            get { return _values; }
        }


        public object SelectedEntity
        {
            get { return _selectedEntity; }
            set {
                _selectedEntity = value;
                RaisePropertyChanged("SelectedEntity");
            }
        }

        public ObservableCollection<object> SelectedEntities
        {
            get { return _selectedEntities; }
            set {
                _selectedEntities = value;
            }
        }

        public object ReturnEntity
        {
            get { return _returnEntity; }
        }

        public ObservableCollection<object> ReturnEntities
        {
            get { return _returnEntities; }
        }

        /// <summary>
        /// True only when at least one extra option has been added.
        /// </summary>
        public bool AllowExtraOptions
        {
            get 
            { 
                var extra = ExtraOptions;
                return extra != null && extra.Count > 0;
            }
        }

        /// <summary>
        /// Each entry holds a caption, an icon and the action to run, which receives this view
        /// model and an object argument.
        /// </summary>
        public List<Tuple<string, Uri, Action<SearchViewModel, object>>> ExtraOptions { get; set; }
        #endregion

        #region View Actions

        /// <summary>
        /// Rebuilds the full column list from the column chooser: visible columns first, then
        /// hidden ones, each with its Visible flag forced to match its group, so the chooser's
        /// order becomes the grid order. Listeners are then told the columns changed, and the data
        /// is refreshed.
        /// </summary>
        public void ApplyColumnSettings()
        {
            _allTableViewColumns.Clear();
            foreach (var column in _SettingsViewModel.VisibleColumns)
            {
                column.Visible = true;
                _allTableViewColumns.Add(column);
            }
            foreach (var column in _SettingsViewModel.HiddenColumns)
            {
                column.Visible = false;
                _allTableViewColumns.Add(column);
            }


            RaisePropertyChanged("TableViewColumns");
            RaiseRefreshData();
        }

        /// <summary>
        /// Opens an editor for a new entity of the searched type, choosing the view by one of three
        /// routes. The XDfree types share the XDfreeBE view and pass their own type name as the
        /// constructor argument; Entity opens a CustomerViewModel, passing the presenter's entity
        /// type unless it is -1; any other type uses the view registered for it.
        /// </summary>
        public void NewEntity()
        {
            Type viewType;
            ViewFactory vf=null;
            object[] parameter = null;
            if (_baseType==typeof(XDfree01)|| _baseType == typeof(XDfree02)|| _baseType == typeof(XDfree03))
            {
                vf = ViewFactoryService.GetServiceFromEntity(typeof(XDfreeBE), out viewType);
                parameter = new object[] { _baseType.Name };
            }
            else if (_baseType == typeof(RalnoRa.Entities.Entity))
            {
                viewType = typeof(CustomerViewModel);
                vf = ViewFactoryService.GetService(viewType);
                // A null presenter gives a null cast, so a fresh presenter with type -1 is used
                // and no argument is passed.
                EntityPresenter entityPresenter = (EntityPresenter)_presenter;
                if (entityPresenter == null)
                    entityPresenter = new EntityPresenter(-1);
                if (entityPresenter.EntityType != -1)
                    parameter = new object[] { entityPresenter.EntityType };

            }
            else
            {
                vf = ViewFactoryService.GetServiceFromEntity(_baseType, out viewType);
            }
                
            if (vf != null)
            {
                // With parameter null, the view model's parameterless constructor is used.
                var vm = (ViewModelBase)Activator.CreateInstance(viewType, parameter);
                // A new view is opened when both the view model and the user's preferences allow
                // multiple instances, or when no view with this ID is open; otherwise the open
                // view with that ID is brought up and the new instance is not shown.
                if ((vm.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !vf.ViewManager.ViewExists(vm.ViewId))
                    vf.CreateOrAppendView(vm).Show();
                else
                    vf.ViewManager.ShowView(vm.ViewId, null);
            }

        }


        /// <summary>
        /// Deletes the selected single entity through the presenter and, on success, reloads all
        /// rows and notifies Values. It returns false when there is no presenter, as with the
        /// value-backed constructors, or when the presenter refuses.
        /// </summary>
        public bool DeleteEntity()
        {
            if (_presenter == null)
                return false;
            if (_presenter.Delete(_selectedEntity))
            {
                _values = _presenter.GetAll(true);
                RaisePropertyChanged("Values");

                return true;
            }

            return false;
        }


        /// <summary>
        /// A null action is ignored; otherwise the option list is created on first use and the
        /// entry appended, and both the property change and RefreshExtraOptionsMenu are raised so
        /// the menu rebuilds.
        /// </summary>
        public void AddExtraOption(string caption, Uri icon, Action<SearchViewModel, object> action)
        {
            if (action == null)
                return;

            if (ExtraOptions == null)
                ExtraOptions = new List<Tuple<string, Uri, Action<SearchViewModel, object>>>();

            ExtraOptions.Add(new Tuple<string, Uri, Action<SearchViewModel, object>>(caption, icon, action));
            RaisePropertyChanged("ExtraOptions");
            RefreshExtraOptionsMenu?.Invoke(this, EventArgs.Empty);
        }

        private void LoadFilters()
        {
            _filters = GetAllFilters();
        }
        /// <summary>
        /// Converts the stored filter records for this screen into Filter models. The lookup key
        /// joins SaveId and the model type name, so a model type named Invoice gives
        /// 'SearchTableInvoice'.
        /// </summary>
        private ObservableCollection<Filter> GetAllFilters()
        {
            var filterList = _filterAndViewsPresenter.GetAll(this.SaveId + ModelType.Name, AssetsType.Filter);

            var filterModelList = new ObservableCollection<Filter>();
            Filter newFilter;
            foreach (var filterEntity in filterList)
            {
                newFilter = new Filter();
                newFilter.FilterID = filterEntity.Guid;
                newFilter.PermissionType = filterEntity.PermissionType;
                newFilter.FilterString = filterEntity.FilterAndViewData;
                newFilter.Description = filterEntity.Description;
                newFilter.UserCreation = filterEntity.UserId;

                filterModelList.Add(newFilter);
            }

            return filterModelList;
        }
        #endregion

        #region IFilterData

        public ObservableCollection<Filter> Filters
        {
            get { return _filters; }
            set 
            {
                _filters = value;
                RaisePropertyChanged("Filters");

                if (RefreshFiltersMenu != null)
                    RefreshFiltersMenu(null, null);
            }
        }

        public string GridFilter
        {
            get
            {
                return _gridFilter;
            }
            set
            {
                _gridFilter = value;
                RaisePropertyChanged("GridFilter");
            }
        }

        /// <summary>
        /// Takes a filter ID: a known ID copies that filter's text into GridFilter, an unknown ID
        /// changes nothing, and null clears GridFilter. SingleOrDefault throws if two loaded
        /// filters share the ID.
        /// </summary>
        public string AppliedFilter
        {
            get { return _appliedFilter; }
            set {
                _appliedFilter = value;
                if (_appliedFilter != null)
                {
                    //Looks for the filter in the List
                    Filter filter = _filters.SingleOrDefault(x => x.FilterID.Equals(_appliedFilter));
                    if (filter != null)
                    {
                        //We Clear the String
                        string temp = SearchString;
                        SearchString = null;

                        GridFilter = filter.FilterString;
                        
                        //We revert the string
                        SearchString = temp;
                        
                    }
                }
                else
                {
                    GridFilter = null;
                }
            }
        }

        /// <summary>
        /// Filtering offers every column, hidden ones included.
        /// </summary>
        public ObservableCollection<Column> GetColumnsToFilter()
        {
            return this._allTableViewColumns;
        }

        public Type GetColumnsModelType()
        {
            return ModelType;
        }


        /// <summary>
        /// Constant prefix of the key under which this screen's filters are stored.
        /// </summary>
        public string SaveId
        {
            get { return "SearchTable"; }
        }
        #endregion

        #region Derivation
        /// <summary>
        /// A presenter, when set, decides all four tree settings; otherwise the first item's
        /// ITreeView does. With neither, tree search is off, the field names are empty and the mode
        /// is Selfreference.
        /// </summary>
        public bool AllowTreeViewSearch
        {
            get
            {
                if (_presenter != null)
                    return _presenter.AllowTreeViewSearch;
                return _iTreeView != null;
            }
        }

        public string KeyFieldName
        {
            get
            {
                if (_presenter != null)
                    return _presenter.KeyFieldName;
                if (_iTreeView != null)
                    return _iTreeView.KeyFieldName;
                return string.Empty;
            }
        }

        public string ParentFieldName
        {
            get
            {
                if (_presenter != null)
                    return _presenter.ParentFieldName;
                if (_iTreeView != null)
                    return _iTreeView.ParentFieldName;
                return string.Empty;
            }
        }

        public TreeDerivationMode DerivationMode
        {
            get
            {
                if (_presenter != null)
                    return _presenter.DerivationMode;
                if (_iTreeView != null)
                    return _iTreeView.DerivationMode;
                return TreeDerivationMode.Selfreference;
            }
        }
        #endregion
    }
}
