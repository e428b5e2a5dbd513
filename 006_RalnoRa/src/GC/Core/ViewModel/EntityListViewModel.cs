/*
 * Drives an entity list screen by wrapping another view model, whose presenter loads rows, checks
 * create/edit/delete rights and deletes records, and whose ModelType fixes the entity type shown.
 * A constructor stores or creates that wrapped view model and then calls Init, which subscribes to
 * refresh and subscriber notifications and loads saved filters. The ribbon menu is built lazily on
 * first read of Menu; every command is registered with CommandBroker under this instance's ViewId,
 * and nearly every handler first checks a "<view model type name>.<action>" user permission. The
 * screen's own view is reached only through public delegate fields and events, such as
 * GetVisibleDataRequest, SetGridSettings and ExportRequest, which hand back visible rows and grid
 * settings or open dialogs. Saved filters and views are read from and written to presenters keyed
 * by the model type name. CloseView must run when the screen closes to detach the static event
 * handlers added in the constructor and Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using System.Reflection;
using RalnoRa.GC.HtmlEngine;
using System.Collections.ObjectModel;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Printing;
using RalnoRa.Utils.Printing;
using RalnoRa.Data;
using RalnoRa.Presenter;
using RalnoRa.GC.Reports.Model;

using Newtonsoft.Json;
using RalnoRa.GC.Core.Utils;
using RalnoRa.License;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.MapControl;
using RalnoRa.Utils.Exceptions;
using RalnoRa.Data.Providers;
using System.IO;
using RalnoRa.GC.Core.Manager;
using System.ComponentModel;
using RalnoRa.Business;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Besides the base view model, the class answers the filter editor through IFilterData
    /// (GetColumnsToFilter, GetColumnsModelType, SaveId), receives change notifications through
    /// ISubscriber (Update, SubscribingTypes, SubscriberKey), and takes part in view caching
    /// through ICachedViewModel (Cached, ViewRestoredFromCache).
    /// </summary>
    public class EntityListViewModel : ViewModelBase, IFilterData, ILayoutViewData, ISubscriber, ICachedViewModel
    {
        /// <summary>
        /// Runtime type of the wrapped view model; its Name prefixes every permission key, and
        /// editor windows are created from it and looked up with ViewFactoryService.
        /// </summary>
        private Type _viewModelType;
        private Boolean _cached;
        /// <summary>
        /// The wrapped view model; ModelType, BasePresenter and BaseModel all read through it, so
        /// nearly every member needs it non-null, and CloseView sets it to null.
        /// </summary>
        private ViewModelBase _baseViewModel;
        private Object _selectedEntity;
        /// <summary>
        /// All rows returned by the presenter's GetAll(true); its runtime type is copied into
        /// Layout.EntityType when a layout has none.
        /// </summary>
        private IList _entityList;
        /// <summary>
        /// Rows currently visible in the grid. It is only written through the VisibleData setter,
        /// and GetVisibleData raises GetVisibleDataRequest before each read so a handler can
        /// refresh it.
        /// </summary>
        private IEnumerable _visibleData;
        private MenuGroups _menu;
        /// <summary>
        /// Kept, like views below, so the Filters and Views setters can pass the rebuilt group to
        /// OnMenuChanged.
        /// </summary>
        private MenuGroup filters;
        private MenuGroup _printMenu;
        private MenuGroup _editGroup;
        private MenuGroup views;
        private ObservableCollection<Column> _modelColumns;
        private ViewType _currentView;
        private List<Layout> _layouts;
        private Column _selectedColumn;
        private ObservableCollection<Filter> _filters = new ObservableCollection<Filter>();
        private SplitMenuButton _applyFilterMenu;
        private string _appliedFilter;
        /// <summary>
        /// Filter string applied to the grid; SaveActualFilter refuses to save while it is null or
        /// empty.
        /// </summary>
        private string _gridFilter;
        /// <summary>
        /// Never reset, so every rebuild of the extra reports group gives new command keys, e.g. a
        /// first build with three reports uses extraReport0 to extraReport2 and the next build
        /// starts at extraReport3.
        /// </summary>
        private int _extraReportsGroupID = 0;
        private MenuGroup _extraReportsGroup = null;
        private ObservableCollection<LayoutView> _views = new ObservableCollection<LayoutView>();
        private string _appliedViewDescription;
        private string _appliedView;
        private SplitMenuButton _applyViewMenu;
        private List<EntityModel> _entityModelList = new List<EntityModel>();
        /// <summary>
        /// Written by whoever handles SetGridSettings, through the GridSettings property;
        /// GetAllViews reads it right after raising that event to build the default view.
        /// </summary>
        private string _gridSettings;
        /// <summary>
        /// Master entity this list is linked to; when set, editors opened from the list get it as
        /// MasterLink.
        /// </summary>
        private object _entityLinked;
        private LayoutProvider _layoutProvider = new LayoutProvider();
        private FilterAndViewSettingsPresenter _filterAndViewsPresenter = new FilterAndViewSettingsPresenter();
        /// <summary>
        /// ID of the view applied when the screen opens; "0" is the same ID that ClearViews treats
        /// as the default view.
        /// </summary>
        private string _initialViewId = "0";

        public string GridSettings
        {
            get { return _gridSettings; }
            set { _gridSettings = value; }
        }      

        /// <summary>
        /// Public delegate field rather than an event, raised through OnMenuChanged so the host can
        /// swap a rebuilt menu group by its key.
        /// </summary>
        public EventHandler<EntityListMenuChangedEventArgs> MenuChanged;
        public void OnMenuChanged(Object sender, string groupName, MenuGroup changedMenu)
        {
            if(MenuChanged != null)
            {
                MenuChanged(sender, new EntityListMenuChangedEventArgs(groupName, changedMenu));
            }
        }

        /// <summary>
        /// Taken from the wrapped view model, so it throws once CloseView has cleared that
        /// reference.
        /// </summary>
        public override Type ModelType
        {
            get { return BaseViewModel.ModelType; }
        }

        public override string Title
        {
            // Display name of the model type followed by a translated suffix.
            get { return ModelType.GetClassDisplayName() + " - " + Language.Translate(33099);}
        }        

        /// <summary>
        /// The menu is built on first read only; CreateMenu also registers all command handlers, so
        /// nothing is registered until something reads Menu.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu;
            }
        }

        public MenuGroup FiltersGroup
        {
            get { return filters; }
        }

        public MenuGroup ViewsGroup
        {
            get { return views; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _baseViewModel.BasePresenter; }
        }

        public override Object BaseModel
        {
            get { return _baseViewModel.BaseModel; }
        }

        /// <summary>
        /// Returns true for a null parameter. The branches are ordered: "new" and the export or
        /// import commands are decided before any permission check, then the category permission
        /// and the command permission must both pass before the remaining per-command rules apply.
        /// </summary>
        protected override Boolean CanExecute( CommandParameter param)
        {
            if (param == null)
                return true;

            // Permission keys join the view model type name with the category or command, e.g. for
            // a type named OrderViewModel and ActionCategory "EditionGroup" the key is
            // "OrderViewModel.EditionGroup".
            String listValue = this._viewModelType.Name + "." + param.ActionCategory;
            String commandValue = this._viewModelType.Name + "." + param.CommandId;

            // "new" is refused in consultation mode; otherwise the presenter decides through
            // CanCreateNew(null), so its permission keys are not checked here.
            if (param.CommandId == "new")
            {
                if (GlobalVars.ConsultationMode) return false;
                return ((_baseViewModel != null) && (_baseViewModel.BasePresenter != null) && (_baseViewModel.BasePresenter.CanCreateNew(null)));
            }
            else if (param.CommandId == "ExportPDF" || param.CommandId == "ExportXLS" || param.CommandId == "PrintPDF" || param.CommandId == "ExportCSV" || param.CommandId == "OpenXLS" || param.CommandId == "swiftImport" || param.CommandId == "ExportHTML")
            {
                // Export, print-to-PDF, Excel, HTML and swift import need both no consultation
                // mode and SolroMex.IsActiveProtectionExpired false.
                return ((!GlobalVars.ConsultationMode) && (!SolroMex.IsActiveProtectionExpired));
            }
            else if (!SystemSettings.CurrentUser.CheckActionPermission(listValue))
            {
                // A missing category permission ends the check with that same (false) result.
                return SystemSettings.CurrentUser.CheckActionPermission(listValue);
            }
            else if (!SystemSettings.CurrentUser.CheckActionPermission(commandValue))
            {
                return SystemSettings.CurrentUser.CheckActionPermission(commandValue);
            }
            else if (param.CommandId == "delete")
            {
                // Delete needs a selected entity, a wrapped view model and a true answer from its
                // presenter's CanCreateNew for that entity.
                return ((_selectedEntity != null) && (_baseViewModel != null) && (_baseViewModel.BasePresenter.CanCreateNew(_selectedEntity)));
            }
            else if (param.CommandId == "edit")
            {
                return ((_selectedEntity != null) && (_baseViewModel != null) && (_baseViewModel.BasePresenter.CanEdit(_selectedEntity)));
            }
            else if (param.CommandId == "newLayout" || param.CommandId == "DesignLayout")
            {
                // Layout design commands are only refused in consultation mode;
                // CanPrintLayoutDesign adds the permission check for the menu's own commands.
                return !(GlobalVars.ConsultationMode);
            }

            // Any other command that passed both permission checks is allowed.
            return true;
        }    

        /// <summary>
        /// Shared by the three public constructors through this(); it wires the commands and the
        /// static events before the wrapped view model exists.
        /// </summary>
        public EntityListViewModel()
        {
            // Only one list screen per ViewId is opened.
            AllowMultipleInstances = false;            
            // The command ids "new", "edit" and "delete" match the ids CanExecute tests.
            _newEntity = new DelegateCommand<CommandParameter>("new", newEntity);
            _editEntity = new DelegateCommand<CommandParameter>("edit", editEntity);
            _deleteEntity = new DelegateCommand<CommandParameter>("delete", DeleteEntityInternal);

            // Static event subscription; CloseView removes it, and without that call the static
            // event keeps this instance reachable.
            MainWindowViewModel.UpdateEntityViewMenu += MainWindowViewModel_UpdateEntityViewMenu;
            // The handler is added with "+=", so every open list screen can answer
            // Utils.Utils.GetEntityListRequest; CloseView removes it again.
            Utils.Utils.GetEntityListRequest += Utils_GetEntityListRequest;
        }

        /// <summary>
        /// Wraps an existing view model; ViewId becomes "&lt;model type name&gt;.EntityList", e.g.
        /// "Order.EntityList" for a model type Order.
        /// </summary>
        public EntityListViewModel(ViewModelBase viewModel) : this()
        {
            this._viewModelType = viewModel.GetType();
            this._baseViewModel = viewModel;
            ViewId = ModelType.Name + ".EntityList";
            Init();
        }

        /// <summary>
        /// Creates the wrapped view model from its type.
        /// </summary>
        public EntityListViewModel(Type ViewModelType) : this()
        {
            this._viewModelType = ViewModelType;

            // A constructor taking one Boolean is preferred and is called with true; otherwise the
            // parameterless constructor is used.
            if (_viewModelType.GetConstructor(new Type[] { typeof(Boolean) }) != null)
            {
                this._baseViewModel = Activator.CreateInstance(_viewModelType, new object[] { true }) as ViewModelBase;
            }
            else
            {
                this._baseViewModel = Activator.CreateInstance(_viewModelType) as ViewModelBase;
            }

            ViewId = ModelType.Name + ".EntityList";
            Init();
        }

        /// <summary>
        /// Passes args on to the wrapped view model's constructor; the first argument, when not
        /// null, is also kept as the linked master entity.
        /// </summary>
        public EntityListViewModel(Type ViewModelType, params Object[] args) : this()
        {
            if (args != null && args[0] != null)
                _entityLinked = args[0];

            this._viewModelType = ViewModelType;
            this._baseViewModel = Activator.CreateInstance(_viewModelType, args) as ViewModelBase;
            // The wrapped view model's own ViewId is included, so two lists of the same model type
            // built with different arguments get different ViewIds when those ViewIds differ.
            ViewId = ModelType.Name + "." + _baseViewModel.ViewId + ".EntityList";
            Init();
        }

        /// <summary>
        /// Clears the delegate fields and events when the instance is collected.
        /// </summary>
        ~EntityListViewModel()
        {
            RefreshData = null;
            MenuChanged = null;
            NewPrintLayoutRequest = null;
            ManageFiltersRequest = null;
            SaveActualFilterRequest = null;
            ExportRequest = null;
            GetVisibleDataRequest = null;
            ManageViewsRequest = null;
            SaveActualViewRequest = null;
            UpdateViewRequest = null;
            OpenSensitiveDataConfigViewRequest = null;
            QuickFilterRequest = null;
            TotalSummaryConfigRequest = null;
            SetGridSettings = null;
            SortColumnsRequest = null;
            GetOriginalGridSettings = null;
            ShowDynamicGridFieldsRequest = null;
            GetLayoutSettings = null;
            QuickPrintRequest = null;
            SetGridColumnsName = null;
            ClearSearchString = null;
            GetXLS = null;
            RequestScriptEditor = null;
            PrintLayoutOptsRequest = null;
            ConsentmentQuestionsRequest = null;
        }

        /// <summary>
        /// Needs _baseViewModel already set by a constructor. It fills the type if missing,
        /// subscribes to notifications, reads layouts and filters and copies AllowEntityModel.
        /// </summary>
        protected void Init()
        {
            if (this._viewModelType == null && this._baseViewModel != null)
            {
                this._viewModelType = this._baseViewModel.GetType();
            }

            // Builds List<ModelType>, e.g. List<Order>, and subscribes to it so a Reload
            // notification for that list type reloads the rows in ISubscriber.Update.
            _listOfType = typeof(List<>).MakeGenericType(new Type[] { _baseViewModel.ModelType });
            _subscribingTypes.Add(_listOfType);
            // Attaching after adding the list type lets the manager see all three subscribing
            // types.
            SubscriberManager.Attach(this);

            // Read before the menu exists; CreatePrintMenu builds its preview, print and design
            // entries from this list.
            _layouts = this.GetDefinedLayouts();

            // Refreshes come both from the wrapped view model and from the static
            // DataOperationsManager event; CloseView removes both.
            _baseViewModel.RefreshData += OnRefreshData;
            DataOperationsManager.RefreshEntityList += OnRefreshEntityList;

            LoadFilters();

            // Copied once here; later checks in this class use this copy, not the wrapped view
            // model's current value.
            _allowEntityModel = _baseViewModel.AllowEntityModel;
        }       

        /// <summary>
        /// Reloads when the refresh names this model type or names no type, so a null EntityType
        /// refreshes every open list.
        /// </summary>
        private void OnRefreshEntityList(object sender, DataOperationsManager.RefreshDataArgs e)
        {
            if(e.EntityType == BaseViewModel.ModelType || e.EntityType == null)
            {
                OnRefreshData(null, null);
            }
        }

        /// <summary>
        /// Setting it pushes the entity into the wrapped view model with BaseSetModel first, so the
        /// following GetAll reload can use it, then notifies bindings.
        /// </summary>
        public Object EntityLinked
        {
            get { return _entityLinked; }
            set
            {
                _entityLinked = value;
                _baseViewModel.BaseSetModel(_entityLinked);
                LoadListData();
                RaisePropertyChanged("EntityLinked");
            }
        }

        /// <summary>
        /// True while a master entity is linked, i.e. the list shows rows belonging to that entity.
        /// </summary>
        public Boolean IsLinked
        {
            get
            {
                return (_entityLinked != null);
            }
        }

        /// <summary>
        /// Always replaces the whole list with a fresh GetAll(true) result and raises EntityList
        /// for the grid.
        /// </summary>
        public void LoadListData()
        {
            _entityList = this._baseViewModel.BasePresenter.GetAll(true);
            RaisePropertyChanged("EntityList");
        }

        public Column SelectedColumn
        {
            get { return _selectedColumn; }
            set
            {
                _selectedColumn = value;
                RaisePropertyChanged("SelectedColumn");
            }
        }

        /// <summary>
        /// CanExport reads this, so export commands are only enabled in TableView.
        /// </summary>
        public ViewType CurrentView
        {
            get { return _currentView; }
            set
            {
                SetProperty(ref _currentView, value, "CurrentView");
            }
        }

        /// <summary>
        /// Assigning here does not raise a property change; LoadListData is the path that notifies
        /// the grid.
        /// </summary>
        public IList EntityList
        {
            get { return _entityList; }
            set { _entityList = value; }
        }

        public ViewModelBase BaseViewModel { get { return _baseViewModel; } set { _baseViewModel = value; } }
        /// <summary>
        /// Returns null when no view model is wrapped.
        /// </summary>
        public String ColumnGenerator { get { return this._baseViewModel == null ? null : _baseViewModel.ColumnGenerator; } }

        /// <summary>
        /// Only an actual change, as reported by SetProperty, copies the new selection into the
        /// extra menu buttons.
        /// </summary>
        public object SelectedEntity
        {
            get { return _selectedEntity; }
            set
            {
                if (SetProperty(ref _selectedEntity, value, "SelectedEntity"))
                {
                    if (_baseViewModel.EntityListExtraMenu != null)
                    {
                        for (int i = 0; i < _baseViewModel.EntityListExtraMenu.Items.Count; i++)
                        {
                            for (int j = 0; j < _baseViewModel.EntityListExtraMenu.Items[i].Items.Count; j++)
                            {
                                // The exact-type test means subclasses such as SplitMenuButton or
                                // SearchMenuButton do not get the selection; plain MenuButtons of
                                // the wrapped view model's extra menu receive it as
                                // CommandParameter.ExtraData, so their commands act on the
                                // selected row.
                                if (_baseViewModel.EntityListExtraMenu.Items[i].Items[j].GetType() == typeof(MenuButton))
                                {
                                    (_baseViewModel.EntityListExtraMenu.Items[i].Items[j] as MenuButton).CommandParameter.ExtraData = _selectedEntity;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updated in place by ISubscriber.Update as layouts are created, changed or deleted.
        /// </summary>
        public List<Layout>  Layouts { get { return _layouts; } }

        /// <summary>
        /// Builds one listing tab whose groups appear in the order they are added, with the close
        /// group pinned last. Each CreateMenuButton or Create...Menu call also registers its
        /// command under ViewId, so the menu and the command registry are filled together.
        /// </summary>
        private void CreateMenu()
        {   
            // Clears commands from an earlier build under this ViewId so rebuilding does not leave
            // stale or duplicate registrations.
            CommandBroker.UnregisterViewCommands( ViewId );

            _menu = new MenuGroups();
            _menu.Caption = ModelType.GetClassDisplayName();

            var listingsMenu = new MenuGroup("ListingGroup", Language.Translate(30331));

            // The edit group's caption puts the model display name into a translated format
            // string.
            _editGroup = new MenuGroup("EditionGroup", string.Format(Language.Translate(30332), _menu.Caption));

            // The "new" button is added first; OnEntityModelDataChanged relies on it being at
            // index 0 when it replaces it.
            _editGroup.Items.Add(GetNewEntityMenu());
            _editGroup.Items.Add(CreateMenuButton("edit", Language.Translate(30339), new CommandParameter("edit", "EditionGroup"), "16x16/application-edit.png", "32x32/application-edit.png", editEntity));
            _editGroup.Items.Add(CreateMenuButton("delete", Language.Translate(30340), new CommandParameter("delete", "EditionGroup"), "16x16/application-delete.png", "32x32/application-delete.png", DeleteEntityInternal));                      
            
            _printMenu = new MenuGroup("PrintGroup", Language.Translate(30334));
            // Fills _printMenu from _layouts; the group is only added to the tab further down when
            // the wrapped view model supports printing.
            CreatePrintMenu();

            filters = new MenuGroup("FilterGroup", Language.Translate(30336));
            // Help text gets the keyboard shortcut caption appended so the tooltip shows it.
            string filterHelp = Language.Translate(31542) + Utils.Utils.GetCommandShortcutCaption(default(WindowTypes), "quickfilter");
            filters.Items.Add(CreateMenuButton("quickfilter", filterHelp, "QuickFilter", "16x16/zoom.png", "32x32/zoom.png", OnQuickFilterRequest));
            // The split button and its "SaveActualFilter" item share ManageFilters, which tells
            // them apart by CommandParameter.Action.
            filters.Items.Add( CreateSplitMenuButton("ManagerFilters", Language.Translate(30375), "ManageFilters", "16x16/filter.png", "32x32/filter.png",  ManageFilters,
                new List<MenuButton>{CreateMenuButton("SaveActualFilter", Language.Translate(30349), "SaveActualFilter", "16x16/filter-add.png", "32x32/filter-add.png", ManageFilters) }));
            filters.Items.Add(CreateFiltersMenu("ApplyFilter", Language.Translate(30376)));
            string cleanFilterHelp = Language.Translate(30351) + Utils.Utils.GetCommandShortcutCaption(default(WindowTypes), "CleanFilter");
            filters.Items.Add(CreateMenuButton("CleanFilter", cleanFilterHelp, "CleanFilter", "16x16/filter-delete2.png", "32x32/filter-delete2.png", CleanFilter));

            MenuGroup tableGroup = new MenuGroup("TableGroup", Language.Translate(33100));
            string sortColumnsHelp = Language.Translate(32887) + Utils.Utils.GetCommandShortcutCaption(default(WindowTypes), "SortColumns");
            // The empty small icon and the trailing spaces in the large icon path are passed as
            // given.
            tableGroup.Items.Add(CreateMenuButton("SortColumns", sortColumnsHelp, "SortColumns", "", "32x32/sort_az.png  ", SortColumnsRequestButton));                       
            tableGroup.Items.Add(CreateMenuButton("totalSummary", Language.Translate(30366), "totalSummary", "16x16/table-summary.png", "32x32/table-summary.png", TotalSummaryConfig));
            tableGroup.Items.Add(CreateMenuButton("dynamicGridFields", Language.Translate(45067), "dynamicGridFields", "16x16/table_field_new.png", "32x32/table_field_new.png", ShowDynamicGridFields));                        

            var exportGroup = new MenuGroup("ExportGroup", Language.Translate(30335));            
            // Runs ExportDefaultLayout, which exports with the default layout and ignores the
            // "PDF" action it carries.
            exportGroup.Items.Add(CreateMenuButton("PrintPDF", Language.Translate(30346), new CommandParameter("PDF", "ExportGroup"), "16x16/export_to_pdf.png", "32x32/export_to_pdf.png", ExportDefaultLayout));

            SplitMenuButton exportXLSSplit = new SplitMenuButton("ExportXLSSplit", Language.Translate(30347));
            exportXLSSplit.CommandID = "ExportXLSSplit";
            exportXLSSplit.SmallIcon = Resources.ResourceManager.GetImage("16x16/export_to_xls.png");
            exportXLSSplit.Icon = Resources.ResourceManager.GetImage("32x32/export_to_xls.png");
            // The split button's own command does nothing; it is registered so CanExport can
            // enable or disable the XLS button.
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(exportXLSSplit.Key, XLSDummy, CanExport));
            exportXLSSplit.Items.Add(CreateMenuButton("ExportXLS", Language.Translate(42030), new CommandParameter("XLS", "ExportGroup"), "16x16/export_to_xls.png", "32x32/export_to_xls.png", ExportMenuSelected));
            // "Open_XLS" makes ExportMenuSelected show the grid in an Excel viewer instead of
            // raising ExportRequest.
            exportXLSSplit.Items.Add(CreateMenuButton("OpenXLS", Language.Translate(42031), new CommandParameter("Open_XLS", "ExportGroup"), "16x16/export_to_xls.png", "32x32/export_to_xls.png", ExportMenuSelected));
            exportGroup.Items.Add(exportXLSSplit);

            exportGroup.Items.Add(CreateOthersExportsMenu("Outros", Language.Translate(30348)));
            // Swift import only appears when the presenter implements ISwiftImport, which
            // OpenSwiftImport casts to.
            if (_baseViewModel.BasePresenter is ISwiftImport)
            {
                exportGroup.Items.Add(CreateMenuButton("swiftImport", Language.Translate(42032), new CommandParameter("swiftImport", "ExportGroup")
                    , "16x16/export_to_xls.png", "32x32/export_to_xls.png", OpenSwiftImport));
            }

            // The manager menu is created before the apply menu; both assign _applyViewMenu, so
            // after this block it points at the apply-view split button that UpdateViewMenu
            // rebuilds.
            views = new MenuGroup("ViewsGroup", Language.Translate(30367));
            views.Items.Add(CreateViewsManagerMenu("ManageViews", Language.Translate(30378)));
            views.Items.Add(CreateViewsMenu("ApplyView", Language.Translate(30379)));
            // Resets the grid to its original layout and stores that as the default view.
            views.Items.Add(CreateMenuButton("ClearViews", Language.Translate(30377), "ManageViews", "16x16/view-delete.png", "32x32/view-delete.png", ClearViews));

            listingsMenu.Items.Add(_editGroup);
            // Printing and exporting groups are optional per wrapped view model; the other groups
            // are always added.
            if (this._baseViewModel.SupportsPrinting)
                listingsMenu.Items.Add(_printMenu);
            listingsMenu.Items.Add(filters);
            listingsMenu.Items.Add(tableGroup);
            if (this._baseViewModel.SupportsExporting)
                listingsMenu.Items.Add(exportGroup);
            listingsMenu.Items.Add(views);

            // GDPR entries exist only with the module licensed; their visibility follows
            // GlobalVars.GDPR.Active through a one-way binding, and the initial Visible values are
            // set because the binding alone only reacts to later changes.
            if (SolroMex.IsModuleActive(LicenseModules.GDPR_MODULE))
            {
                BindingOperation showItem = new BindingOperation(GlobalVars.GDPR, "Active", ModeOfBinding.OneWay);

                MenuGroup sensitiveDataGroup = new MenuGroup("SensitiveDataGroup", Language.Translate(42033));
               
                if (SensitiveDataManager.TypeHasSensitiveData(_baseViewModel.ModelType))
                {
                    MenuButton configSensitiveData = CreateMenuButton("ConfigSensitiveData", Language.Translate(42034), "ConfigSensitiveData", "16x16/protection-employees.png", "32x32/protection-employees.png", OpenSensitiveDataConfigView);
                    configSensitiveData.VisibleBinding = showItem;
                    configSensitiveData.Visible = GlobalVars.GDPR.Active;
                    sensitiveDataGroup.Items.Add(configSensitiveData);
                    sensitiveDataGroup.VisibleBinding = showItem;
                    sensitiveDataGroup.Visible = GlobalVars.GDPR.Active;

                    // The command was registered by CreateMenuButton just above; its CanExecute is
                    // replaced with a check of the SensitiveData_Config permission.
                    CommandBroker.Command("ConfigSensitiveData", ViewId).CanExecuteDelegate = (CommandParameter a) => { return SystemSettings.CurrentUser.CheckActionPermission("SensitiveData_Config"); };
                }

                if (typeof(IPersonalDataHolder).IsAssignableFrom(ModelType))
                {
                    // Created with a null item list and then given a new list, so the items below
                    // are added to a list owned by this button.
                    SplitMenuButton consentmentMenu = this.CreateSplitMenuButton("consentmentMenu", Language.Translate(42035), "16x16/manage-employees.png", "32x32/manage-employees.png", (List<MenuButton>)null);
                    consentmentMenu.Items = new List<MenuItem>();
                    consentmentMenu.Items.Add(CreateMenuButton("consentmentRequestEmail", Language.Translate(42036), "email", "16x16/mail-arrow_right.png", "32x32/mail-arrow_right.png", SendConsentmentRequest));
                    consentmentMenu.Items.Add(CreateMenuButton("consentmentRequestSms", Language.Translate(42037), "sms", "16x16/phone_send.png", "32x32/phone_send.png", SendConsentmentRequest));
                    consentmentMenu.Items.Add(CreateMenuButton("consentmentRequestSmsCallback", Language.Translate(42038), "smscallback", "16x16/phone_send.png", "32x32/phone_send.png", SendConsentmentRequest));
                    consentmentMenu.Items.Add(new MenuItemSeparator());
                    consentmentMenu.Items.Add(CreateMenuButton("syncResponses", Language.Translate(42039), "syncResponses", "16x16/secure_ok.png", "32x32/secure_ok.png", SyncResponses));
                    consentmentMenu.VisibleBinding = showItem;
                    consentmentMenu.Visible = GlobalVars.GDPR.Active;
                    sensitiveDataGroup.Items.Add(consentmentMenu);

                    // Every consent request command shares the ConsentmentRequest permission
                    // through the split button's command.
                    CommandBroker.Command("consentmentMenu", ViewId).CanExecuteDelegate = (CommandParameter a) => { return SystemSettings.CurrentUser.CheckActionPermission("ConsentmentRequest"); };
                }

                // The sensitive data group is dropped when the model type has neither sensitive
                // data nor personal data.
                if (sensitiveDataGroup.Items.Count > 0)
                {
                    listingsMenu.Items.Add(sensitiveDataGroup);
                }
            }

            // Mailing tools appear only when some column is an e-mail or phone number.
            if (ModelColumns.Where(x => x.IsEmail || x.IsPhoneNumber).Count() > 0)
            {
                // The callback runs at send time: it returns null when the consent question check
                // is not handled, otherwise it refreshes and returns the visible rows with the
                // answered questions.
                var mailingMenu = MailingManager.GetMenuGroup(ViewId, ModelColumns, null, false, _layouts, () => 
                {
                    var validConsentmentRequestResult = ValidConsentmentQuestions();
                    if (!validConsentmentRequestResult.Handled) return null;
                    GetVisibleData(validConsentmentRequestResult);
                    return _visibleData; 
                }, null);
                listingsMenu.Items.Add(mailingMenu);
            }

            // The utils group is only added later if its localization split button ends up with
            // items.
            var utilsMenu = new MenuGroup("UtilsGroup", Language.Translate(39457));
            SplitMenuButton localizationSplitMenu = this.CreateSplitMenuButton("LocalizationUtils", Language.Translate(39457), "16x16/gear.png", "32x32/gear.png", new List<MenuButton>());                        
            utilsMenu.Items.Add(localizationSplitMenu);

            // Bulk geolocation needs SolroMex.IsActiveProtectionExpired false and a presenter
            // implementing IGeoLocalize.
            if (!SolroMex.IsActiveProtectionExpired && _baseViewModel.BasePresenter is IGeoLocalize)
            {
                localizationSplitMenu.Items.Add(CreateMenuButton("BulkGeoLocalize", Language.Translate(39458), "", "16x16/globe_browse.png", "32x32/globe_browse.png", BulkGeoLocalize));
            }

            if (SolroMex.IsSubscription)
            {
                // The map needs both a latitude and a longitude column, and only exists when
                // SolroMex.IsSubscription is true.
                if (ModelColumns.Where(x => x.IsLatitude).Count() > 0 && ModelColumns.Where(x => x.IsLongitude).Count() > 0)
                {
                    localizationSplitMenu.Items.Add(CreateMenuButton("EntityLocationMap", Language.Translate(41963), "ShowMap", "16x16/world_map.png", "32x32/world_map.png", ShowEntityLocationMap));
                }
            }
            
            // The digital archive view model is created with the model type as its constructor
            // argument, passed through ExtraData.
            if (_baseViewModel.SupportsDigitalArchive)
            {
                MenuGroup digitalArchiveMenu = new MenuGroup("DigitalArchive", Language.Translate(37940));
                digitalArchiveMenu.Items.Add(CreateMenuButton("DigitalArchive", Language.Translate(37940), new CommandParameter(typeof(DigitalArchiveViewModel)) { ExtraData = _baseViewModel.ModelType }, "16x16/archive.png", "32x32/archive.png", OpenDigitalArchive));
                listingsMenu.Items.Add(digitalArchiveMenu);
            }

            // Extra groups of the wrapped view model are moved into this tab. Their commands are
            // re-registered under this ViewId, using the same command object, and removed from the
            // wrapped view model's ViewId so the broker routes them here.
            MenuGroups menus = _baseViewModel.EntityListExtraMenu;
            if (menus != null)
            {
                for (int i = 0; i < menus.Items.Count; i++)
                {
                    for (int j = 0; j < menus.Items[i].Items.Count; j++)
                    {
                        // For split buttons both the button's own command and each plain
                        // MenuButton inside it are moved.
                        if (menus.Items[i].Items[j].GetType() == typeof(SplitMenuButton))
                        {
                            MenuButton b = menus.Items[i].Items[j] as MenuButton;

                            // Registar o comando no menu do EntityListViewModel (com o mesmo Logic do EntityViewModel)
                            CommandBroker.RegisterViewCommand(ViewId, CommandBroker.Command(b.CommandID, _baseViewModel.ViewId));
                            // Remover o comando do EntityViewModel
                            CommandBroker.UnregisterViewCommand(_baseViewModel.ViewId, b.CommandID);

                            SplitMenuButton sp = b as SplitMenuButton;
                            for (int k = 0; k < sp.Items.Count; k++)
                            {
                                if (sp.Items[k].GetType() == typeof(MenuButton))
                                {
                                    b = sp.Items[k] as MenuButton;
                                    // Registar o comando no menu do EntityListViewModel (com o mesmo Logic do EntityViewModel)
                                    CommandBroker.RegisterViewCommand(ViewId, CommandBroker.Command(b.CommandID, _baseViewModel.ViewId));
                                    // Remover o comando do EntityViewModel
                                    CommandBroker.UnregisterViewCommand(_baseViewModel.ViewId, b.CommandID);
                                }
                            }
                        }
                        else if (menus.Items[i].Items[j].GetType() == typeof(MenuButton) || (menus.Items[i].Items[j].GetType() == typeof(SearchMenuButton)))
                        {
                            MenuButton b = menus.Items[i].Items[j] as MenuButton;
                            // Registar o comando no menu do EntityListViewModel (com o mesmo Logic do EntityViewModel)
                            CommandBroker.RegisterViewCommand(ViewId, CommandBroker.Command(b.CommandID, _baseViewModel.ViewId));
                            // Remover o comando do EntityViewModel
                            CommandBroker.UnregisterViewCommand(_baseViewModel.ViewId, b.CommandID);
                        }
                    }

                    // A positive InsertOrder places the group at that index in the tab as it
                    // stands at that moment, e.g. 1 puts it right after the edit group; zero or
                    // less appends it.
                    if (menus.Items[i].InsertOrder > 0)
                    {
                        listingsMenu.Items.Insert(menus.Items[i].InsertOrder, menus.Items[i]);
                    }
                    else
                    {
                        listingsMenu.Items.Add(menus.Items[i]);
                    }
                }
            }

            // Added after the extra groups, so it follows them in the tab.
            if (localizationSplitMenu.Items.Count > 0)
            {
                listingsMenu.Items.Add(utilsMenu);
            }

            #region Dynamic Reports
            // Dynamic reports come last before scripting and close; the group is only added when
            // BuildDynamicReportsMenus created it.
            BuildDynamicReportsMenus();
            if (_extraReportsGroup != null)
            {
                listingsMenu.Items.Add(_extraReportsGroup);
            }
            #endregion

            // Live scripting is shown only to beta testers and only when the wrapped view model
            // implements IExtendableScriptEnabled.
            if (this._baseViewModel is IExtendableScriptEnabled && GlobalVars.SpecialSettings.IsBetaTester)
            {
                Type interfaceType = ((IExtendableScriptEnabled)_baseViewModel).ScriptInterfaceType;
                Type entityType = _baseViewModel.ModelType;

                MenuGroup scriptMenu = new MenuGroup("LiveScripting", Language.Translate(42040));
                // The script interface type and the entity type travel as the CommandParameter's
                // two parameters, which ShowScriptEditor reads back.
                scriptMenu.Items.Add(CreateMenuButton("liveScriptEditor", Language.Translate(42041), new CommandParameter(interfaceType, entityType), "16x16/script.png", "32x32/script.png", ShowScriptEditor));
                listingsMenu.Items.Add(scriptMenu);
            }

            MenuGroup closeMenu = new MenuGroup("CloseGroup", Language.Translate(30354));
            closeMenu.Items.Add(CreateMenuButton("close", String.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            // LastItem keeps the close group at the end of the tab.
            listingsMenu.LastItem = closeMenu;

            _menu.Items.Add(listingsMenu);
        }

        /// <summary>
        /// The host shows the bulk geolocation dialog; the presenter is passed as IGeoLocalize.
        /// </summary>
        private void BulkGeoLocalize(CommandParameter param)
        {
            ShowBulkGeoLocalize?.Invoke(this, new GeoLocalizeEventArgs(_baseViewModel.BasePresenter as IGeoLocalize));
        }

        public event EventHandler<GeoLocalizeEventArgs> ShowBulkGeoLocalize;

        /// <summary>
        /// Sends GDPR consent requests to the visible rows. Rows are counted per consent status,
        /// rows with a sensitive data exception are skipped, and the user confirms or picks
        /// statuses before sending by e-mail, SMS link or SMS callback according to the parameter's
        /// Action.
        /// </summary>
        private void SendConsentmentRequest(CommandParameter obj)
        {
            // Without configured questions nothing is sent and a warning is shown.
            if (GlobalVars.GDPR.Questions == null || GlobalVars.GDPR.Questions.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42042));
                return;
            }

            // The visible rows are enumerated as IPersonalDataHolder, which the consent menu only
            // offers for such model types.
            GetVisibleData();
            List<IPersonalDataHolder> validEntityList = new List<IPersonalDataHolder>();
            // One counter per status, indexed by the status cast to Int32, so the status enum must
            // fit in five slots.
            Int32[] classifications = new int[5];
            foreach (IPersonalDataHolder entity in _visibleData)
            {
                if (!SensitiveDataManager.HasAnyException(entity))
                {
                    validEntityList.Add(entity);                    
                    classifications[(Int32)entity.EntityConsentmentStatus]++;
                }
            }
            List<MessageMultipleOption> multiMessage = new List<MessageMultipleOption>();
            String message = String.Empty;
            // Each present status adds a choice; the option Ids are status values cast to Int32
            // and are used later as indexes into this same array. Each later block overwrites
            // message, so message only matters when just one status is present.
            if (classifications[0] > 0)
            {
                int a = classifications[0];
                multiMessage.Add(new MessageMultipleOption((Int32)PersonalDataConsentStatus.Sended, true, Language.Translate(42043) + a));
                if (a == 1)
                {
                    message = Language.Translate(42044);
                }
                else
                {
                    // A count above one uses the plural text with the count filled in; a count of
                    // one uses the singular text.
                    message = Language.Translate(42045, classifications[(Int32)PersonalDataConsentStatus.Sended].ToString());
                }

            }

            if (classifications[1] > 0)
            {
                multiMessage.Add(new MessageMultipleOption((Int32)PersonalDataConsentStatus.Waiting, true, Language.Translate(42046) + classifications[(Int32)PersonalDataConsentStatus.Waiting]));
                message = Language.Translate(42047);
            }

            if (classifications[2] > 0)
            {
                multiMessage.Add(new MessageMultipleOption((Int32)PersonalDataConsentStatus.Refused, false, Language.Translate(42048) + classifications[(Int32)PersonalDataConsentStatus.Refused]));
                message = Language.Translate(42049);
            }

            if (classifications[3] > 0)
            {
                multiMessage.Add(new MessageMultipleOption((Int32)PersonalDataConsentStatus.Undefined, false, Language.Translate(42050) + classifications[(Int32)PersonalDataConsentStatus.Undefined]));
                message = Language.Translate(42051);
            }

            if (classifications[4] > 0)
            {
                multiMessage.Add(new MessageMultipleOption((Int32)PersonalDataConsentStatus.RequestRevoked, false, Language.Translate(42052) + classifications[(Int32)PersonalDataConsentStatus.RequestRevoked]));
                message = Language.Translate(42053);
            }

            bool flag = false;
            MessageResult res = MessageResult.No;
            // No sendable rows: warn and stop. One status: a Yes/No question whose default is No.
            // Several statuses: skip the question and let the multiple-choice dialog pick
            // statuses.
            if (multiMessage.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42054));
            }
            else if (multiMessage.Count == 1)
            {
                res = MessageDispatcher.Show(message, Language.Translate(41905), MessageButton.YesNo, MessageImage.Question, MessageResult.No);
            }
            else
            {
                // Yes is assumed here; the real choice happens in the multiple-choice dialog
                // below, which flag marks as needed.
                res = MessageResult.Yes;
                message = Language.Translate(42055);
                flag = true;
            }
            if (res == MessageResult.Yes)
            {
                List<IPersonalDataHolder> sendingList = new List<IPersonalDataHolder>();
                if (flag)
                {
                    // The chosen options decide which statuses are sent. For example, with 3 rows
                    // in slot 0 and 2 rows in slot 2, choosing only the first option sends the 3
                    // rows.
                    var multiMessageResult = MessageDispatcher.ShowMultipleOptionsMessage(true, Language.Translate(41905), message, multiMessage);
                    if (multiMessageResult.Count > 0)
                    {
                        // The counters are reused as 0/1 markers: cleared, then set to 1 at each
                        // chosen option's Id.
                        for (int i = 0; i < classifications.Length; i++)
                        {
                            classifications[i] = 0;
                        }
                        for (int i = 0; i < multiMessageResult.Count; i++)
                        {
                            classifications[multiMessageResult[i].Id] = 1;
                        }
                        foreach (IPersonalDataHolder entity in validEntityList)
                        {
                            if (classifications[(Int32)entity.EntityConsentmentStatus] > 0)
                            {
                                sendingList.Add(entity);
                            }
                        }
                    }
                }
                else
                {
                    // With a single status every valid row is sent.
                    sendingList = validEntityList;
                }

                // The Action set by the menu button chooses the channel; any other value sends
                // nothing.
                if (obj.Action == "email")
                {
                    SensitiveDataManager.SendConsentmentEmails(sendingList);
                }
                else if (obj.Action == "sms")
                {
                    SensitiveDataManager.SendLinkTextMessage(sendingList);
                }
                else if (obj.Action == "smscallback")
                {
                    SensitiveDataManager.SendConsentmentTextMessage(sendingList);
                }
            }
        }

        /// <summary>
        /// Shows a waiting dialog, syncs consent answers, reports success or failure, then closes
        /// the dialog by cancelling its token.
        /// </summary>
        private void SyncResponses(CommandParameter obj)
        {
            var cancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(42056));
            if (SensitiveDataManager.SyncEntityResponse())
            {
                MessageDispatcher.ViewMessage(Language.Translate(41636), Language.Translate(42057));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42058));
            }
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Raised with null arguments; the host opens the sensitive data settings.
        /// </summary>
        private void OpenSensitiveDataConfigView(CommandParameter obj)
        {
            if (OpenSensitiveDataConfigViewRequest != null)
            {
                OpenSensitiveDataConfigViewRequest(this, null);
            }
        }

        public EventHandler<EventArgs> OpenSensitiveDataConfigViewRequest;

        /// <summary>
        /// Builds the arguments from the two values the scripting menu button stored and lets the
        /// host open the editor; nothing happens without a handler.
        /// </summary>
        public void ShowScriptEditor(CommandParameter parameter)
        {
            LiveScriptManager.LiveScriptArgs liveScriptArgs = new LiveScriptManager.LiveScriptArgs();
            liveScriptArgs.InterfaceType = parameter.Parameter1;
            liveScriptArgs.EntityType = parameter.Parameter2;

            if (RequestScriptEditor != null)
            {
                RequestScriptEditor(this, liveScriptArgs);
            }
        }

        public EventHandler<LiveScriptManager.LiveScriptArgs> RequestScriptEditor;

        public event EventHandler ShowDynamicGridFieldsRequest;
        public event EventHandler SetGridColumnsName;
        public event EventHandler SetGridSettings;

        /// <summary>
        /// Returns the grid's current layout settings string; DefaultGridSettings falls back to an
        /// empty string when nobody handles it.
        /// </summary>
        public delegate string GetLayoutSettingsHandler(object sender, EventArgs e);
        public event GetLayoutSettingsHandler GetLayoutSettings;

        /// <summary>
        /// Returns the grid's original layout settings, used by ClearViews to rebuild the default
        /// view.
        /// </summary>
        public delegate string GetOriginalGridSettingsHandler(object sender, EventArgs e);
        public event GetOriginalGridSettingsHandler GetOriginalGridSettings;

        /// <summary>
        /// Opens a map with one pin per distinct coordinate pair of the visible rows. Any failure
        /// is logged and shown as a warning instead of propagating.
        /// </summary>
        private void ShowEntityLocationMap(CommandParameter Param)
        {
            try
            {
                // Without a registered map view service the command does nothing.
                var mapViewService = ViewFactoryService.GetService(typeof(MapControlViewModel));
                if (mapViewService != null)
                {
                    Column columnLatitude = null;
                    Column columnLongitude = null;

                    // The first column flagged as latitude and the first flagged as longitude are
                    // used; the menu only offers the map when both exist.
                    columnLatitude = ModelColumns.Where(x => x.IsLatitude).FirstOrDefault();
                    columnLongitude = ModelColumns.Where(x => x.IsLongitude).FirstOrDefault();

                    if (columnLatitude != null && columnLongitude != null)
                    {
                        var mapPushpinLocationList = new List<IMapPushpinLocation>();
                        var coordinatesAdded = new HashSet<String>();

                        GetVisibleData();

                        // A wrapped view model implementing IMapQualifier names a property whose
                        // value tags each pin; it is looked up once by name on the model type.
                        RalnoRa.GC.Reports.MapControl.IMapQualifier qualifier = _baseViewModel as RalnoRa.GC.Reports.MapControl.IMapQualifier;

                        PropertyInfo qualifierProperty = null;
                        if (qualifier != null && !string.IsNullOrWhiteSpace(qualifier.QualifierField))
                        {
                            qualifierProperty = _baseViewModel.ModelType.GetProperty(qualifier.QualifierField);
                        }

                        foreach (var item in _visibleData)
                        {
                            // Coordinates are read as strings; rows with an empty latitude or
                            // longitude get no pin.
                            String latitude = (String) columnLatitude.GetColumnValue(item);
                            String longitude = (String) columnLongitude.GetColumnValue(item);
                            // Pins are deduplicated by the "latitude longitude" string, e.g. two
                            // rows at "38.7 -9.1" give one pin whose tooltip shows the first row.
                            if (!string.IsNullOrEmpty(latitude) && !string.IsNullOrEmpty(longitude) && !coordinatesAdded.Contains(latitude + " " + longitude))
                            {
                                MapPushpinLocation mapPushpinLocation = new MapPushpinLocation();
                                mapPushpinLocation.SetLatitude(latitude);
                                mapPushpinLocation.SetLongitude(longitude);
                                mapPushpinLocation.ToolTipData = item;

                                if (qualifierProperty != null)
                                {
                                    mapPushpinLocation.Qualifier = qualifierProperty.GetValue(item, null);
                                }

                                mapPushpinLocationList.Add(mapPushpinLocation);
                                coordinatesAdded.Add(latitude + " " + longitude);                                
                            }
                        }
                        
                        // The qualifier, possibly null, goes into the map data along with the
                        // pins.
                        MapControlViewModel mapControlViewModel = new MapControlViewModel(new RalnoRa.GC.Reports.MapControl.EntityLocationGeneric(mapPushpinLocationList, qualifier));
                        mapControlViewModel.SetTitle(Title + " - " + Language.Translate(34763));
                        
                        mapViewService.CreateOrAppendView(mapControlViewModel).Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32758) + ":\n" + ex.Message);
            }
        }

        /// <summary>
        /// Starts a swift import through the main window and refreshes the list unless the request
        /// came back cancelled.
        /// </summary>
        private void OpenSwiftImport(CommandParameter parameter)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            // The import is logged as a personal data export before the dialog opens.
            PersonalDataExportLog("SwiftImport");

            SwiftImportRequestEventArgs requestEventArgs = new SwiftImportRequestEventArgs(_baseViewModel.BasePresenter as ISwiftImport);

            MainWindowViewModel.OnShowSwiftImportRequest(_baseViewModel, requestEventArgs);

            if(!requestEventArgs.Cancel)
                OnRefreshData();
        }
        /// <summary>
        /// Opens the view model type in Parameter1, passing ExtraData to its constructor when
        /// present, and reuses an existing view unless multiple views are allowed.
        /// </summary>
        private void OpenDigitalArchive(CommandParameter parameter)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            try
            {
                if (parameter == null || parameter.Parameter1 == null)
                {
                    MessageDispatcher.Show(Language.Translate(32286));
                    return;
                }

                var viewService = ViewFactoryService.GetService(parameter.Parameter1);
                if (viewService != null)
                {
                    ViewModelBase viewModel;
                    if (parameter.ExtraData != null)
                    {
                        // The menu stores the model type in ExtraData, so the archive view model
                        // receives it as its only constructor argument.
                        viewModel = (ViewModelBase)Activator.CreateInstance(parameter.Parameter1, new Object[] { (Object)parameter.ExtraData });
                    }
                    else
                    {
                        viewModel = (ViewModelBase)Activator.CreateInstance(parameter.Parameter1);
                    }
                    // A new view is made when both the view model and the user allow several;
                    // otherwise an existing view with the same ViewId is brought forward instead
                    // of opening a second one.
                    if (viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
                    {
                        viewService.CreateOrAppendView(viewModel).Show();
                    }
                    else if (!viewService.ViewManager.ViewExists(viewModel.ViewId))
                    {
                        viewService.CreateOrAppendView(viewModel).Show();
                    }
                    else
                    {
                        viewService.ViewManager.ShowView(viewModel.ViewId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Activator.CreateInstance wraps constructor exceptions in a
                // TargetInvocationException, so the inner exception carries the real error and is
                // the one logged and shown.
                if (ex.InnerException != null)
                {
                    Log.Write(ex.InnerException);
                    if (ex.InnerException is XDGeneralException)
                    {
                        XDGeneralException xdEx = ex.InnerException as XDGeneralException;
                        // An XDGeneralException with both a help link and an action command shows
                        // a message offering them; otherwise only its text is shown.
                        if (!String.IsNullOrEmpty(xdEx.HelpLink) && xdEx.ActionCommand != null)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(32284), xdEx.Message, xdEx.HelpLink, xdEx.ActionCommand, ViewMessageImage.Warning);
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32758) + ":\n" + xdEx.Message);
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32758) + ":\n" + ex.InnerException.Message);
                    }
                }
                else
                {
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32284), Language.Translate(32758) + ":\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Cleared first because ISubscriber.Update rebuilds the print group whenever layouts
        /// change.
        /// </summary>
        private void CreatePrintMenu()
        {
            _printMenu.Items.Clear();

            _printMenu.Items.Add(CreateMenuButton("quickPrint", Language.Translate(37233), "quickPrint", "16x16/quickPrint.png", "32x32/quickPrint.png", QuickPrint));
            _printMenu.Items.Add(CreatePrintLayoutMenu("layoutPreview", Language.Translate(30345), true)); 
            _printMenu.Items.Add(CreatePrintLayoutMenu("layoutPrint", Language.Translate(30344), false));
            _printMenu.Items.Add(CreatePrintLayoutDesignMenu("layoutDesign", Language.Translate(30343))); 
        }

        /// <summary>
        /// Checks SolroMex.IsActiveProtectionExpired and the quickPrint permission, then lets the
        /// host print the grid directly.
        /// </summary>
        private void QuickPrint(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            if (!SystemSettings.CurrentUser.CheckActionPermission(_viewModelType.Name + ".quickPrint"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33113));
                return;
            }

            if (QuickPrintRequest != null)
            {
                QuickPrintRequest(this, null);
            }
        }
        /// <summary>
        /// Public setter through which handlers of GetVisibleDataRequest can hand back the rows the
        /// grid shows.
        /// </summary>
        public IEnumerable VisibleData { get { return _visibleData; } set { _visibleData = value; } }
        /// <summary>
        /// Raised by GetVisibleData; the arguments carry the consent question answers when an
        /// export ran the consent check, and are null otherwise.
        /// </summary>
        public EventHandler<ConsentmentQuestionsEventArgs> GetVisibleDataRequest;
        public EventHandler<EventArgs> ManageFiltersRequest;
        public EventHandler<EventArgs> SaveActualFilterRequest;
        public EventHandler<EventArgs> ManageViewsRequest;
        public EventHandler<EventArgs> SaveActualViewRequest;
        public EventHandler<EventArgs> UpdateViewRequest;
        public EventHandler<EventArgs> QuickFilterRequest;
        public EventHandler<EventArgs> TotalSummaryConfigRequest;
        public EventHandler<ExportEventArgs> ExportRequest;
        public EventHandler<EventArgs> SortColumnsRequest;
        public EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
        public EventHandler<EventArgs> ClearSearchString;

        /// <summary>
        /// Supplies the grid as an Excel stream for the Open_XLS command.
        /// </summary>
        public delegate Stream GetXLSStream();
        public GetXLSStream GetXLS;

        /// <summary>
        /// Layouts stored under the model type's listings path; the Boolean flags are passed
        /// through to LayoutProvider.
        /// </summary>
        private List<Layout> GetDefinedLayouts()
        {
            return _layoutProvider.GetLayoutsForPath(this.ModelType.GetListingsLayoutPath(), false, true, true, true, true);           
        }

        /// <summary>
        /// Split button whose main action designs a new layout, with one item per non-internal
        /// layout to edit it and a last item to create a new one.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutDesignMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);
            menu.HaveMainButton = true;            
            menu.CommandID = key;
            menu.SmallIcon = Resources.ResourceManager.GetImage("16x16/report-design.png");
            menu.Icon = Resources.ResourceManager.GetImage("32x32/report-design.png");
            menu.CommandParameter = new CommandParameter(key, "PrintGroup");

            // Registers both the button's key and "DesignLayout", so the shortcut command edits
            // the default layout while the main button creates a new one.
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, NewPrintLayoutDesign, CanPrintLayoutDesign));
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("DesignLayout", EditDefaultLayoutDesign, CanPrintLayoutDesign));

            // Counts only non-internal layouts, so keys run DesignLayout0, DesignLayout1, ...
            // without gaps; the layout's Guid string is the Action that EditLayoutDesign parses.
            int layoutId = 0;
            foreach (Layout layout in _layouts)
            {
                if (!layout.Internal)
                {
                    menu.Items.Add(CreateMenuButton("DesignLayout" + layoutId, layout.Name, layout.Guid.ToString(), "", "", EditLayoutDesign));
                    layoutId++;
                }
            }
            menu.Items.Add(CreateMenuButton("newLayout", "<" + Language.Translate(30356) + ">", new CommandParameter("newLayout", "PrintGroup"), "", "", NewPrintLayoutDesign));

            return menu;
        }

        /// <summary>
        /// Enabled outside consultation mode for users with the layoutDesign permission.
        /// </summary>
        private bool CanPrintLayoutDesign(CommandParameter arg)
        {
            return !(GlobalVars.ConsultationMode) && SystemSettings.CurrentUser.CheckActionPermission(_viewModelType.Name + ".layoutDesign");
        }

        /// <summary>
        /// Builds the preview or print split button: the main action uses the default layout, and
        /// each active List &amp; Label layout gets its own item.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutMenu(string key, string caption, bool preview)
        {
            SplitMenuButton menu;

            if (preview)
            {
                // Only the preview caption shows the PreviewLayout shortcut.
                menu = new SplitMenuButton(key, caption + Utils.Utils.GetCommandShortcutCaption(default(WindowTypes), "PreviewLayout"));
            }
            else
            {
                menu = new SplitMenuButton(key, caption);
            }

            menu.HaveMainButton = true;
            menu.CommandID = key;
            if (preview)
            {
                menu.SmallIcon = Resources.ResourceManager.GetImage("16x16/print_preview.png");
                menu.Icon = Resources.ResourceManager.GetImage("32x32/print_preview.png");
            }
            else
            {
                menu.SmallIcon = Resources.ResourceManager.GetImage("16x16/print.png");
                menu.Icon = Resources.ResourceManager.GetImage("32x32/print.png");
            }
            menu.CommandParameter = new CommandParameter(key, "PrintGroup");

            // The key and a shared command id ("PreviewLayout" or "PrintLayout") both run the
            // default-layout handler so a keyboard shortcut can reach it.
            if (preview)
            {
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, PreviewDefaultLayout, CanPrintLayout));
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("PreviewLayout", PreviewDefaultLayout, CanPrintLayout));
            }
            else
            {
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, PrintDefaultLayout, CanPrintLayout));
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("PrintLayout", PrintDefaultLayout, CanPrintLayout));
            }

            // Item keys use the LayoutId field, which rises for every layout whether or not it
            // gets an item and is never reset; with three layouts, preview items use 0 to 2 and
            // print items use 3 to 5.
            foreach (Layout layout in _layouts)
            {
                if (layout.LayoutType == LayoutTypes.ListAndLabel && !layout.Inactive)
                {
                    if (preview)
                    {
                        menu.Items.Add(CreateMenuButton("PreviewLayout" + LayoutId, layout.Name, layout.Guid.ToString(), "", "", PreviewLayout));
                    }
                    else
                    {
                        menu.Items.Add(CreateMenuButton("PrintLayout" + LayoutId, layout.Name, layout.Guid.ToString(), "", "", PrintLayout));
                    }
                }
                LayoutId++;
            }
            return menu;
        }

        /// <summary>
        /// Enabled outside consultation mode for users with the layoutPrint permission.
        /// </summary>
        private bool CanPrintLayout(CommandParameter arg)
        {
            return !(GlobalVars.ConsultationMode) && SystemSettings.CurrentUser.CheckActionPermission(_viewModelType.Name + ".layoutPrint");
        }

        /// <summary>
        /// Counter shared by both CreatePrintLayoutMenu calls and every rebuild, so each item key
        /// stays distinct.
        /// </summary>
        private int LayoutId;

        /// <summary>
        /// Copy of the wrapped view model's AllowEntityModel, taken in Init.
        /// </summary>
        private bool _allowEntityModel;

        DelegateCommand<CommandParameter> _newEntity;

        public DelegateCommand<CommandParameter> NewEntity
        {
            get { return _newEntity; }
        }

        DelegateCommand<CommandParameter> _editEntity;

        public DelegateCommand<CommandParameter> EditEntity
        {
            get { return _editEntity; }
        }

        DelegateCommand<CommandParameter> _deleteEntity;

        public DelegateCommand<CommandParameter> DeleteEntity
        {
            get { return _deleteEntity; }
        }

        /// <summary>
        /// Opens an editor for a new entity. The order of steps: permission, presenter's
        /// CanCreateNew, clear the search text, then either a dialog, a reused cached view, or a
        /// newly created view model. Errors are logged and shown.
        /// </summary>
        private void newEntity(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(_viewModelType.Name + ".new"))
            {
                ViewModelBase entityObject;
                try
                {
                    // The current selection is passed, so the presenter can decide based on it.
                    if (this._baseViewModel.BasePresenter.CanCreateNew(_selectedEntity))
                    {
                        // Clears the grid search text unless the user keeps filter text on lists.
                        OnClearSearchString();

                        var viewService = ViewFactoryService.GetService(_viewModelType);
                        if (viewService == null) return;

                        // Dialog services show the wrapped view model itself rather than a copy.
                        if (viewService.IsDialog)
                            viewService.ShowDialog(_baseViewModel);
                        else
                        {
                            // One cache slot per editor type, e.g. "View_OrderViewModel".
                            String keyViewCache = String.Format("View_{0}", _viewModelType.Name);
                            Boolean allowViewCache = false;
                            // Caching is only used when the type is registered with the Single
                            // option and the user does not allow multiple views.
                            if (ViewHelper.ViewCacheInfo.ContainsKey(_viewModelType))
                                allowViewCache = ViewHelper.ViewCacheInfo[_viewModelType].HasFlag(ViewCacheOptions.Single) 
                                    && !RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
                            
                            // A cached view is registered again if the view manager no longer
                            // knows it, then rewired and shown.
                            if (allowViewCache && ViewHelper.IsCached(keyViewCache))
                            {
                                IView cachedView = ViewHelper.GetCachedView(keyViewCache);
                                if (!viewService.ViewManager.ViewExists(cachedView.ViewId))
                                    viewService.ViewManager.RegisterView(cachedView);

                                // Linked lists pass their master entity to the editor and bind
                                // EntityLinked to its MasterLink, so changing the master later
                                // reaches the editor.
                                if (Linked)
                                {
                                    cachedView.ViewModel.MasterLink = _entityLinked;
                                    LinkTo(cachedView.ViewModel, "EntityLinked", "MasterLink", false);
                                }
                                // The editor's saves refresh this list; ChildViewClosed removes
                                // this handler when the view closes.
                                cachedView.ViewModel.RefreshData += OnRefreshData;


                                if (cachedView.ViewModel.AllowEntityModel)
                                {
                                    cachedView.ViewModel.EntityModelDataChanged += OnEntityModelDataChanged;
                                }

                                cachedView.ViewClosed += ChildViewClosed;
                                viewService.ViewManager.ShowCachedView(cachedView.ViewId);

                                // A cached view is already loaded, so a chosen entity model is
                                // applied at once.
                                if (param != null && param.ExtraData != null && param.ExtraData is EntityModel)
                                {
                                    cachedView.ViewModel.ApplyEntityModel((EntityModel)param.ExtraData);
                                }
                                else if (cachedView.ViewModel.AllowEntityModel)
                                {
                                    try
                                    {
                                        // The "default" marker calls NewEntity on the editor by
                                        // reflection when it derives from
                                        // EntityViewModel<ModelType>; failures here are ignored so
                                        // the view still opens.
                                        if(param != null && param.ExtraData != null && param.ExtraData.Equals("default"))
                                        {
                                            Type type = typeof(EntityViewModel<>).MakeGenericType(ModelType);
                                            if (cachedView.ViewModel.GetType().InheritsFrom(type))
                                                type.GetMethod("NewEntity").Invoke(cachedView.ViewModel,new object[] { param });
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                Boolean isLinked = Linked;

                                // The editor's view model comes from Clone when supported, else
                                // from a constructor taking the presenter (for CanReceivePresenter
                                // or XDfreeViewModel), else from the parameterless constructor.
                                if (this._baseViewModel is ICloneable)
                                    entityObject = (ViewModelBase)(this._baseViewModel as ICloneable).Clone();
                                else if (this._baseViewModel.CanReceivePresenter)
                                    entityObject = (ViewModelBase)Activator.CreateInstance(this._viewModelType, this._baseViewModel.BasePresenter);
                                else if (this._baseViewModel is XDfreeViewModel)
                                    entityObject = (ViewModelBase)Activator.CreateInstance(this._viewModelType, this._baseViewModel.BasePresenter);
                                else
                                    entityObject = (ViewModelBase)Activator.CreateInstance(this._viewModelType);

                                // Read into isLinked before the view model is created.
                                if (isLinked)
                                {
                                    entityObject.MasterLink = _entityLinked;
                                    LinkTo(entityObject, "EntityLinked", "MasterLink", false);
                                }
                                entityObject.RefreshData += OnRefreshData;

                                if (_allowEntityModel)
                                {
                                    entityObject.EntityModelDataChanged += OnEntityModelDataChanged;
                                }

                                // Same reuse rule as the digital archive: new view when multiple
                                // views are allowed, otherwise show the one with the same ViewId.
                                // A new view is also stored in the cache when caching applies.
                                if (entityObject.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
                                {
                                    IView viewSession = viewService.CreateOrAppendView(entityObject);
                                    viewSession.ViewClosed += ChildViewClosed;
                                    if (allowViewCache)
                                        ViewHelper.AddToCache(keyViewCache, viewSession);
                                    viewSession.Show();
                                }
                                else if (!viewService.ViewManager.ViewExists(entityObject.ViewId))
                                {
                                    IView viewSession = viewService.CreateOrAppendView(entityObject);
                                    viewSession.ViewClosed += ChildViewClosed;
                                    if (allowViewCache)
                                        ViewHelper.AddToCache(keyViewCache, viewSession);
                                    viewSession.Show();
                                }
                                else
                                {
                                    viewService.ViewManager.ShowView(entityObject.ViewId);
                                }

                                // A new view is not loaded yet, so the entity model is applied
                                // from its ViewLoaded event.
                                if (param != null && param.ExtraData != null && param.ExtraData is EntityModel)
                                {
                                    entityObject.ViewLoaded += (a, b) =>
                                    {
                                        entityObject.ApplyEntityModel((EntityModel)param.ExtraData);
                                    };
                                }
                            }                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33101), Language.Translate(33102) + ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33104));
            }
        }

        /// <summary>
        /// Raises ClearSearchString unless the user's preference keeps filter text on lists.
        /// </summary>
        private void OnClearSearchString()
        {
            if (!SystemSettings.CurrentUser.Preferences.KeepFilterTextOnLists)
            {
                if (ClearSearchString != null)
                {
                    ClearSearchString(this, EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// Opens an editor for the selected entity. ExtraData of exactly the model type replaces
        /// the selection first, so a row passed in the parameter is edited. The dialog, cache and
        /// new-view paths match newEntity, but each passes the entity to show.
        /// </summary>
        private void editEntity(CommandParameter param)
        {            
            if (SystemSettings.CurrentUser.CheckActionPermission(_viewModelType.Name + ".edit"))
            {
                // The exact-type comparison means a derived entity in ExtraData does not replace
                // the selection.
                if ((param != null) && param.ExtraData != null && param.ExtraData.GetType() == _baseViewModel.ModelType)
                {
                    _selectedEntity = param.ExtraData;
                }

                if (_selectedEntity != null)
                {
                    try
                    {
                        if (this._baseViewModel.BasePresenter.CanEdit(_selectedEntity))
                        {
                            var viewService = ViewFactoryService.GetService(_viewModelType);
                            if (viewService == null) return;

                            // Dialog services get both the wrapped view model and the entity.
                            if (viewService.IsDialog)
                            {
                                viewService.ShowDialog(this._baseViewModel, this._selectedEntity);
                            }
                            else
                            {
                                String keyViewCache = String.Format( "View_{0}", _viewModelType.Name);
                                Boolean allowViewCache = false;
                                if (ViewHelper.ViewCacheInfo.ContainsKey(_viewModelType))
                                    allowViewCache = ViewHelper.ViewCacheInfo[_viewModelType].HasFlag(ViewCacheOptions.Single) && !RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AllowMultipleViews;

                                if (allowViewCache && ViewHelper.IsCached(keyViewCache))
                                {
                                    IView cachedView = ViewHelper.GetCachedView(keyViewCache);
                                    if (!viewService.ViewManager.ViewExists(cachedView.ViewId))
                                        viewService.ViewManager.RegisterView(cachedView);

                                    if (Linked)
                                    {
                                        cachedView.ViewModel.MasterLink = _entityLinked;
                                        LinkTo(cachedView.ViewModel, "EntityLinked", "MasterLink", false);
                                    }

                                    cachedView.ViewModel.RefreshData += OnRefreshData;

                                    if (cachedView.ViewModel.AllowEntityModel)
                                    {
                                        cachedView.ViewModel.EntityModelDataChanged += OnEntityModelDataChanged;
                                    }

                                    // The handler removes itself before applying the entity model,
                                    // so it runs for the next ViewLoaded only.
                                    if (param != null && param.ExtraData != null && param.ExtraData is EntityModel)
                                    {
                                        EventHandler handler = null;
                                        handler = (sender, args) =>
                                        {
                                            cachedView.ViewModel.ViewLoaded -= handler;
                                            cachedView.ViewModel.ApplyEntityModel((EntityModel)param.ExtraData);
                                        };

                                        cachedView.ViewModel.ViewLoaded += handler;
                                    }

                                    cachedView.ViewClosed += ChildViewClosed;
                                    // The entity is handed over when the cached view is shown.
                                    viewService.ViewManager.ShowCachedView(cachedView.ViewId, this._selectedEntity);
                                }
                                else
                                {
                                    Boolean isLinked = Linked;

                                    ViewModelBase entityObject;
                                    if (this._baseViewModel is ICloneable)
                                        entityObject = (ViewModelBase)(this._baseViewModel as ICloneable).Clone();
                                    else if (this._baseViewModel.CanReceivePresenter)
                                        entityObject = (ViewModelBase)Activator.CreateInstance(this._viewModelType, this._baseViewModel.BasePresenter);
                                    else if (this._baseViewModel is XDfreeViewModel)
                                        entityObject = (ViewModelBase)Activator.CreateInstance(this._viewModelType, this._baseViewModel.BasePresenter);
                                    else
                                        entityObject = (ViewModelBase)Activator.CreateInstance(this._viewModelType);
                                        
                                    if (isLinked)
                                        LinkTo(entityObject, "EntityLinked", "MasterLink", false);
                                    entityObject.RefreshData += OnRefreshData;
                                    // The new editor gets the entity before its view is created
                                    // and shown.
                                    entityObject.BaseSetModel(this._selectedEntity);

                                    if (_allowEntityModel)
                                    {
                                        entityObject.EntityModelDataChanged += OnEntityModelDataChanged;
                                    }

                                    if (entityObject.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
                                    {
                                        IView viewSession = viewService.CreateOrAppendView(entityObject);
                                        viewSession.ViewClosed += ChildViewClosed;
                                        if (allowViewCache)
                                            ViewHelper.AddToCache(keyViewCache, viewSession);
                                        viewService.ViewManager.ShowNewView(this._selectedEntity, viewSession);
                                    }
                                    else if (!viewService.ViewManager.ViewExists(entityObject.ViewId))
                                    {
                                        IView viewSession = viewService.CreateOrAppendView(entityObject);
                                        viewSession.ViewClosed += ChildViewClosed;
                                        if (allowViewCache)
                                            ViewHelper.AddToCache(keyViewCache, viewSession);
                                        viewService.ViewManager.ShowNewView(this._selectedEntity, viewSession);
                                    }
                                    else
                                    {
                                        viewService.ViewManager.ShowView(entityObject.ViewId, this._selectedEntity);
                                    }                                    
                                }
                                // Here the search text is cleared after the editor opens, unlike
                                // newEntity, which clears it first.
                                OnClearSearchString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33101), Language.Translate(33105) + ex.Message);
                    }
                }
                else
                {
                    // Nothing selected: a warning is shown and no editor opens.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate( 33106 ), Language.Translate( 33107 ));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate( 33103 ), Language.Translate( 33108));
            }
        }

        /// <summary>
        /// Undoes the subscriptions made when the editor was opened, so a closed editor no longer
        /// refreshes this list and does not keep a reference to it.
        /// </summary>
        private void ChildViewClosed(object sender, ViewClosedEventArgs e)
        {
            IView v = sender as IView;
            if (v != null)
            {
                ViewModelBase vm = v.ViewModel;
                v.ViewClosed -= ChildViewClosed;
                if (vm != null)
                {
                    vm.RefreshData -= OnRefreshData;
                    if (_allowEntityModel)
                    {
                        vm.EntityModelDataChanged -= OnEntityModelDataChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Public delegate the view sets; OnRefreshData reloads rows only while it is set.
        /// </summary>
        public EventHandler<EventArgs> RefreshData;

        /// <summary>
        /// With no RefreshData handler the list is not reloaded, so refreshes do nothing until a
        /// view attaches.
        /// </summary>
        private void OnRefreshData(object sender, EventArgs e)
        {
            if (RefreshData != null)
            {
                LoadListData();
                RefreshData(this, new EventArgs());
            }
        }

        /// <summary>
        /// Refresh entry point for callers outside the event chain.
        /// </summary>
        public void OnRefreshData()
        {
            OnRefreshData(this, null);
        }

        /// <summary>
        /// Deletes the selected entity after these checks in order: not offline, delete permission,
        /// something selected, the presenter's CanDelete, then ValidateDeletion. Exceptions are
        /// logged and shown.
        /// </summary>
        private void DeleteEntityInternal(CommandParameter param)
        {
            if (GlobalVars.IsOffline)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(38622), Language.Translate(38543));
                return;
            }

            if (!SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33111));
                return;
            } 

            Object entityObject = this._selectedEntity;
            if (entityObject == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33110), Language.Translate( 33107 ) );
                return;
            }       

            try
            {
                if (!this._baseViewModel.BasePresenter.CanDelete(entityObject))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37217), Language.Translate( 33110 ) );
                    return;
                }

                // ValidateDeletion works on the wrapped view model's current model, so the entity
                // must be set there first.
                this._baseViewModel.BaseSetModel(entityObject);
                FunctionResponse fr = this._baseViewModel.ValidateDeletion();
                if (fr.Success)
                {
                    OnClearSearchString();

                    // After a successful delete, extra field values stored under the entity's type
                    // name and key values are removed, and the list reloads.
                    if (this._baseViewModel.BasePresenter.Delete(entityObject))
                    {
                        //EXTRA FIELD DATA
                        IEntityExtraFieldData viewModel = _baseViewModel as IEntityExtraFieldData;
                        if (viewModel != null)
                        {
                            // Extra field data is removed only when the wrapped view model
                            // implements IEntityExtraFieldData; the selection is cleared in that
                            // same case.
                            new ExtraFieldsRegistryProvider(viewModel.EntityType.GetKeys()).DeleteAll(viewModel.EntityType.Name, viewModel.EntityType.GetKeysValues(entityObject));
                            _selectedEntity = null;
                        }

                        // RefreshData data
                        OnRefreshData(this, null);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37217), Language.Translate( 33110 )+"\n"+fr.GetErrorMessage());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33101), Language.Translate( 33109)+ex.Message);
            }
        }

        /// <summary>
        /// "TableView" selects the table view; any other action selects the card view.
        /// </summary>
        private void SetView(CommandParameter param)
        {
            if (param.Action == ViewType.TableView.ToString())
            {
                CurrentView = ViewType.TableView;
            }
            else
            {
                CurrentView = ViewType.CardView;
            }
        }

        /// <summary>
        /// Asks the host to close the screen; the parameterless CloseView is the cleanup step.
        /// </summary>
        private void CloseView(CommandParameter param)
        {
            this.RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Must run when the screen closes. It detaches from static events and the subscriber
        /// manager so this instance can be collected, lets the wrapped view model close, then drops
        /// its references. Most members throw afterwards because _baseViewModel is null.
        /// </summary>
        public void CloseView()
        {
            DataOperationsManager.RefreshEntityList -= OnRefreshEntityList;
            MainWindowViewModel.UpdateEntityViewMenu -= MainWindowViewModel_UpdateEntityViewMenu;
            Utils.Utils.GetEntityListRequest -= Utils_GetEntityListRequest;
            SubscriberManager.Detach(this);
            // Removed in case an entity model subscription was made on the wrapped view model.
            _baseViewModel.EntityModelDataChanged -= OnEntityModelDataChanged;
            _baseViewModel.RefreshData -= OnRefreshData;
            _baseViewModel.OnViewClosed();
            _baseViewModel = null;

            _selectedEntity = null;
            _entityList = null;
            _visibleData = null;
            _menu = null;
            filters = null;
            _printMenu = null;
            _editGroup = null;
            views = null;
            _modelColumns = null;
            _layouts = null;
            _selectedColumn = null;
            _filters = null;
            _applyFilterMenu = null;
            _appliedFilter = null;
            _gridFilter = null;
            _extraReportsGroup = null;
            _views = null;
            _appliedView = null;
            _applyViewMenu = null;
            _newEntity = null;
            _editEntity = null;
            _deleteEntity = null;

            MenuChanged = null;
            RefreshData = null;            
            NewPrintLayoutRequest = null;
            GetVisibleDataRequest = null;
            ManageFiltersRequest = null;
            ManageViewsRequest = null;
            SaveActualViewRequest = null;
            UpdateViewRequest = null;
            QuickFilterRequest = null;
            ExportRequest = null;
            SortColumnsRequest = null;
            SetGridSettings = null;
            GetLayoutSettings = null;
            GetOriginalGridSettings = null;

            _filterAndViewsPresenter = null;
            _entityLinked = null;
            _entityModelList = null;
        }      

        /// <summary>
        /// Creates a new layout: the host asks for its name, content type and layout type through
        /// NewPrintLayoutRequest, the designer opens on the visible rows with sensitive data
        /// cleared, and the layout is saved only when the designer reports it was saved.
        /// </summary>
        private void NewPrintLayoutDesign(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            if (GlobalVars.ConsultationMode) return;
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutDesign"))
            {
                if (NewPrintLayoutRequest != null)
                {
                    Layout layout = new Layout();
                    NewPrintLayoutEventArgs args = new NewPrintLayoutEventArgs();

                    // Without a Handled answer, for example when the user cancels, no layout is
                    // created.
                    NewPrintLayoutRequest(this, args);

                    if (args.Handled)
                    {
                        layout.Name = args.Name;
                        layout.ContentType = args.ProjectType;
                        layout.Guid = Guid.NewGuid();
                        // The list's runtime type, e.g. List<Order>, becomes the layout's entity
                        // type; ISubscriber.Update unwraps that generic argument when matching
                        // layouts.
                        layout.EntityType = _entityList.GetType();
                        layout.Path = this.ModelType.GetListingsLayoutPath();
                        layout.LayoutType = args.LayoutType;

                        GetVisibleData();
                        SensitiveDataManager.ClearSensitiveDataToExport( ModelType,_visibleData);
                        Boolean savedLayout = false;
                        // List & Label layouts use PrintEngine, HTML layouts use the HTML Engine;
                        // any other type is not designed or saved.
                        if (layout.LayoutType == LayoutTypes.ListAndLabel)
                        {
                            savedLayout = PrintEngine.Design(layout, _visibleData);
                        }
                        else if (layout.LayoutType == LayoutTypes.Html)
                        {
                            savedLayout = Engine.Design(layout, _visibleData);
                        }

                        if (savedLayout)
                        {
                            // Creation user and dates are stamped only after a successful design.
                            layout.CreationUser = SystemSettings.CurrentUser;
                            layout.CreationDate = DateTime.Now;
                            layout.LastChange = DateTime.Now;
                            new LayoutPresenter().Save(layout, true);
                        }
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33112));
            }
        }

        /// <summary>
        /// Edits the layout whose Guid string is the parameter's Action, then updates it with a new
        /// LastChange when the designer saves.
        /// </summary>
        private void EditLayoutDesign(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            if (GlobalVars.ConsultationMode) return;
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutDesign"))
            {
                Layout l = _layoutProvider.Select(new Guid(param.Action));
                if (l.EntityType == null)
                    l.EntityType = _entityList.GetType();

                GetVisibleData();
                SensitiveDataManager.ClearSensitiveDataToExport(ModelType, _visibleData);
                Boolean savedLayout = false;
                if (l.LayoutType == LayoutTypes.ListAndLabel)
                {
                    savedLayout = PrintEngine.Design(l, _visibleData);
                }
                else if (l.LayoutType == LayoutTypes.Html)
                {
                    // The HTML designer gets the rows cast to Entity.
                    savedLayout = Engine.Design(l, _visibleData.Cast<Entity>());
                }

                if (savedLayout)
                {
                    l.LastChange = DateTime.Now;
                    _layoutProvider.Update(l);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33112));
            }
        }

        /// <summary>
        /// Prints one chosen layout through the shared Print dialog flow; an unknown Guid does
        /// nothing.
        /// </summary>
        private void PrintLayout(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutPrint"))
            {
                Layout l = _layoutProvider.Select(new Guid(param.Action));
                if (l != null)
                {
                    if (l.EntityType == null)
                        l.EntityType = _entityList.GetType();
                    Print(new List<Layout>() { l });
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Edits the default layout on this model's listings path with the List &amp; Label
        /// designer; without one a warning is shown.
        /// </summary>
        private void EditDefaultLayoutDesign(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            if (GlobalVars.ConsultationMode) return;
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutDesign"))
            {
                if (_layouts.Count > 0)
                {
                    // Only a layout marked default and stored on this listings path qualifies.
                    Layout layout = _layouts.Where(x => x.IsDefault && x.Path == this.ModelType.GetListingsLayoutPath()).FirstOrDefault();
                    if (layout == null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                        return;
                    }
                    if (layout.EntityType == null)
                        layout.EntityType = _entityList.GetType();

                    GetVisibleData();
                    SensitiveDataManager.ClearSensitiveDataToExport(ModelType, _visibleData);
                    if (PrintEngine.Design(layout, _visibleData))
                    {
                        layout.LastChange = DateTime.Now;
                        _layoutProvider.Update(layout);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33112));
            }
        }

        /// <summary>
        /// Offers every defined layout to the print options dialog.
        /// </summary>
        private void PrintDefaultLayout(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutPrint"))
            {
                if (_layouts.Count > 0)
                {
                    Print(_layouts);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Lets the host collect print options per layout. Each option can print to a printer,
        /// export to PDF and/or send by e-mail, and all of them use the same visible rows with
        /// sensitive data cleared.
        /// </summary>
        private void Print(List<Layout> layouts)
        {
            PrintLayoutOptsRequestEventArgs e = new PrintLayoutOptsRequestEventArgs(new ObservableCollection<Layout>(layouts));
            // Printer output is preselected and the send-by-email check is shown.
            e.PrintToPrinter = true;
            e.Controls = new PrintLayoutControls() { HideSendEmailCheck = false };
            
            if (PrintLayoutOptsRequest != null)
            {
                PrintLayoutOptsRequest(this, e);
            }

            // Nothing happens unless the host marks the request handled.
            if(e.Handled)
            {
                PersonalDataExportLog("Print");
                GetVisibleData();
                SensitiveDataManager.ClearSensitiveDataToExport(ModelType, _visibleData);
                foreach (PrintLayoutOpt opt in e.PrintLayoutOpts)
                {
                    // Each option becomes its own PrintingSetting, with that option's label offset
                    // copied over.
                    PrintingSetting setting = opt.ToSettings(false, true, true);
                    setting.LabelOffset = opt.LabelOffset;

                    Layout layout = opt.Layout;
                    // Layouts listed without content have it loaded before use.
                    if (layout.Content == null)
                    {
                        LayoutProvider lp = new LayoutProvider();
                        lp.FillContent(ref layout);
                    }

                    if (opt.PrintToPrinter)
                    {
                        setting.PrintMode = PrintingMode.Print;

                        try
                        {
                            PrintEngine.Print(_visibleData, opt.Layout, setting);
                        }
                        catch (Exception ex)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
                        }
                    }

                    // Mail recipients are requested only when SendToMail is set; a cancelled
                    // selection gives an empty list.
                    if (opt.PrintToPdf || opt.SendToMail)
                    {
                        List<string> selectedMails = null;
                        if (opt.SendToMail)
                        {
                            RequestMailSelectionEventArgs requestArgs = MainWindowViewModel.OnRequestMailSelection(this, null, false);
                            if (requestArgs.Handled) selectedMails = requestArgs.ListMailSelection;
                            else selectedMails = new List<string>();
                        }
                        // When SendToMail is false, PrintToPdf must be true to get here, so the
                        // short-circuit never reads the null selectedMails.
                        if (opt.PrintToPdf || selectedMails.Count > 0)
                        {
                            this.EmailOrExportList(opt, selectedMails);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports the visible rows with the default listings layout. The consent question check
        /// can cancel before any data is read, and its answers go to GetVisibleData.
        /// </summary>
        private void ExportDefaultLayout(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }   

            if (GlobalVars.ConsultationMode) return;
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".ExportGroup"))
            {       
                if (_layouts.Count > 0)
                {
                    Layout layout = _layouts.Where(x => x.IsDefault && x.Path == this.ModelType.GetListingsLayoutPath()).FirstOrDefault();
                    if (layout == null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                        return;
                    }
                    if (layout.EntityType == null)
                        layout.EntityType = _entityList.GetType();

                    if (layout.Content == null)
                    {
                        _layoutProvider.FillContent(ref layout);
                    }

                    PersonalDataExportLog("Layout");

                    // The export is logged before the consent check, so a cancelled check still
                    // leaves a log entry.
                    var validConsentmentRequestResult = ValidConsentmentQuestions();
                    if (!validConsentmentRequestResult.Handled) return;

                    GetVisibleData(validConsentmentRequestResult);
                    SensitiveDataManager.ClearSensitiveDataToExport(ModelType, _visibleData);
                    // The output is named after the layout.
                    PrintEngine.Export(_visibleData, layout, new PrintingSetting() { PrintMode = PrintingMode.Export, LayoutName = layout.Name });                    
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33116));
            }
        }

        /// <summary>
        /// Previews with a layout chosen in order: the default active List &amp; Label layout on
        /// this listings path, else the first active layout on that path, else the first layout of
        /// all.
        /// </summary>
        private void PreviewDefaultLayout(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutPrint"))
            {
                if (_layouts.Count > 0 && _layouts.Where(x => !x.Inactive).Count() > 0)
                {
                    // Example: with an inactive default and an active HTML layout on the path, the
                    // second rule picks the HTML layout, which is previewed through the HTML
                    // engine.
                    Layout layout = _layouts.Where(x => x.IsDefault && !x.Inactive && x.Path == this.ModelType.GetListingsLayoutPath() && x.LayoutType == LayoutTypes.ListAndLabel).FirstOrDefault();
                    if (layout == null)
                    {
                        layout = _layouts.Where(x => !x.Inactive && x.Path == this.ModelType.GetListingsLayoutPath()).FirstOrDefault();
                        if (layout == null)
                        {
                            layout = _layouts[0];
                        }
                    }

                    if (layout.EntityType == null)
                        layout.EntityType = _entityList.GetType();

                    if (layout.Content == null)
                    {
                        _layoutProvider.FillContent(ref layout);
                    }

                    // Previews are logged as personal data exports like print and export.
                    PersonalDataExportLog("Preview");

                    GetVisibleData();
                    SensitiveDataManager.ClearSensitiveDataToExport(ModelType, _visibleData);
                    try
                    {
                        if (layout.LayoutType == LayoutTypes.ListAndLabel)
                        {
                            PrintEngine.Print(_visibleData, layout, new PrintingSetting() { PrintMode = PrintingMode.Preview });
                        }
                        else if (layout.LayoutType == LayoutTypes.Html)
                        {
                            Engine.Preview(layout, _visibleData);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Previews one chosen layout by its Guid string; layout types other than List &amp; Label
        /// or HTML show nothing.
        /// </summary>
        private void PreviewLayout(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutPrint"))
            {
                Layout l = _layoutProvider.Select(new Guid(param.Action));
                if (l.EntityType == null)
                    l.EntityType = _entityList.GetType();
                
                PersonalDataExportLog("Preview");

                GetVisibleData();
                SensitiveDataManager.ClearSensitiveDataToExport(ModelType, _visibleData);
                try
                {
                    if (l.LayoutType == LayoutTypes.ListAndLabel)
                    {
                        PrintEngine.Print(_visibleData, l, new PrintingSetting() { PrintMode = PrintingMode.Preview });
                    }
                    else if (l.LayoutType == LayoutTypes.Html)
                    {
                        Engine.Preview(l, _visibleData);
                    }
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33113));
            }
        }

        /// <summary>
        /// Resets the grid and rewrites the stored default view (ID "0") from the grid's original
        /// settings, then applies it.
        /// </summary>
        private void ClearViews(CommandParameter param)
        {
            if (GetOriginalGridSettings != null)
            {
                // The original settings are read before SetGridSettings resets the grid.
                String currentLayoutSettings = GetOriginalGridSettings(this, EventArgs.Empty);
                
                LayoutView defaultView = _views.Where(x => x.ViewID.Equals("0")).FirstOrDefault();
                if (defaultView != null)
                {
                    _views.Remove(defaultView);
                }

                // The raised SetGridSettings resets the grid.
                SetGridSettings(this, EventArgs.Empty);

                LayoutView newView = CreateDefaultView(currentLayoutSettings);

                DefaultViewConfig defaultViewConfig = new DefaultViewConfig(this.ModelType.Name + ".EntityList.DefaultView");
                defaultViewConfig.ViewData = JsonConvert.SerializeObject(newView);
                DefaultViewConfigPresenter dvcp = new DefaultViewConfigPresenter();
                dvcp.Save(defaultViewConfig);

                // The new default view goes back in front and becomes the applied view, which
                // raises UpdateViewRequest.
                _views.Insert(0, newView);            
                AppliedView = newView.ViewID;
            }
        }              

        /// <summary>
        /// Only shows warnings: one for a missing layoutPrint permission, one when no layouts
        /// exist.
        /// </summary>
        private void PrintLayoutDummy(CommandParameter param)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutPrint"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33117));
                return;
            }

            if (_layouts.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33115));
            }
        }

        /// <summary>
        /// Only warns when the layoutDesign permission is missing.
        /// </summary>
        private void DesignLayoutDummy(CommandParameter param)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".layoutDesign"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33117));
                return;
            }
        }

        /// <summary>
        /// Does nothing without a handler, so _visibleData keeps its previous value, which is null
        /// before the first request.
        /// </summary>
        private void GetVisibleData(ConsentmentQuestionsEventArgs args = null)
        {
            if (GetVisibleDataRequest != null)
            {
                GetVisibleDataRequest(this, args);
            }
        }

        /// <summary>
        /// Returns a new empty List&lt;ModelType&gt;, e.g. List&lt;Order&gt;.
        /// </summary>
        public IList GetNewListInstance()
        {
            Type type = this.ModelType;
            Type listType = typeof(List<>).MakeGenericType(new Type[] { type });
            return (IList)Activator.CreateInstance(listType);
        }

        /// <summary>
        /// Split button with PDF, CSV and HTML exports, plus a Google Contacts CSV export when the
        /// wrapped view model implements IGContacts.
        /// </summary>
        private SplitMenuButton CreateOthersExportsMenu(string key, string caption)
        {
            SplitMenuButton exportMenu = new SplitMenuButton(key, caption);
            exportMenu.CommandID = key;
            exportMenu.SmallIcon = Resources.ResourceManager.GetImage("16x16/export_file.png");
            exportMenu.Icon = Resources.ResourceManager.GetImage("32x32/export_file.png");

            // The parent command has no action; it is registered so CanExport enables or disables
            // the button.
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, null, CanExport));

            #region Other Formats           
            exportMenu.Items.Add(CreateMenuButton("ExportPDF", Language.Translate(33118), new CommandParameter("PDF", "ExportGroup"), "16x16/export_to_pdf.png", "32x32/export_to_pdf.png", ExportMenuSelected));            
            exportMenu.Items.Add(CreateMenuButton("ExportCSV", Language.Translate(30357), new CommandParameter("CSV", "ExportGroup"), "16x16/export_to_csv.png", "32x32/export_to_csv.png", ExportMenuSelected));
            exportMenu.Items.Add(CreateMenuButton("ExportHTML", Language.Translate(30358), new CommandParameter("HTML", "ExportGroup"), "16x16/export_to_html.png", "32x32/export_to_html.png", ExportMenuSelected));

            if (_baseViewModel is IGContacts)
            {
                exportMenu.Items.Add(CreateMenuButton("ExportGoogleContactsCSV", Language.Translate(39406), new CommandParameter("GContacts.CSV", "ExportGroup"), "16x16/export_to_csv.png", "32x32/export_to_csv.png", ExportMenuSelected));
            }
            #endregion

            return exportMenu;
        }
        /// <summary>
        /// Runs a grid export. After the protection, consultation and permission checks, consent
        /// questions may cancel, the export is logged with its Action, and then either the Excel
        /// viewer opens or ExportRequest is raised with the export type.
        /// </summary>
        private void ExportMenuSelected(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
                return;
            }

            if (GlobalVars.ConsultationMode) return;
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".ExportGroup"))
            {
                if (param != null)
                {
                    // A cancelled consent check stops the export before anything is logged.
                    ConsentmentQuestionsEventArgs validConsentmentRequestResult = ValidConsentmentQuestions();
                    if (!validConsentmentRequestResult.Handled) return;

                    PersonalDataExportLog(param.Action);

                    //VIEW XLS
                    if (param.Action == "Open_XLS" && GetXLS != null)
                    {
                        // The Open_XLS path reads the grid through GetXLS and shows it in an Excel
                        // view instead of writing a file.
                        Stream stream = GetXLS();
                        ViewHelper viewHelper = new ViewHelper();
                        viewHelper.ShowExcelView(stream);
                        return;
                    }                 
                    // The host performs the export; ExportType is the button's Action, such as
                    // "PDF", "CSV", "HTML", "XLS" or "GContacts.CSV".
                    ExportEventArgs e = new ExportEventArgs();
                    e.ConsentmentQuestionsArgs = validConsentmentRequestResult;
                    e.ExportType = param.Action;
                    ExportRequest(this, e);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33116));
            }

        }

        /// <summary>
        /// The host asks the user for the consent questions and sets Handled on the arguments.
        /// </summary>
        public EventHandler<ConsentmentQuestionsEventArgs> ConsentmentQuestionsRequest;

        /// <summary>
        /// Returns arguments whose Handled tells callers whether to go on. Only when every
        /// condition holds, consent batches exist and a handler is attached does the user get
        /// asked; in every other case the result is Handled = true with no answers.
        /// </summary>
        private ConsentmentQuestionsEventArgs ValidConsentmentQuestions()
        {
            // Skipped for administrators when the DisableGPDRValidation flag is set. Otherwise it
            // needs the GDPR module, a model type with sensitive data that is exactly Entity, and
            // GDPR active.
            if (!(FlagSettingsManager.HasFlag(AdvancedFlags.DisableGPDRValidation) && SystemSettings.CurrentUser.IsAdmin) && SolroMex.IsModuleActive(LicenseModules.GDPR_MODULE)
                && SensitiveDataManager.TypeHasSensitiveData(_baseViewModel.ModelType) && _baseViewModel.ModelType == typeof(Entity) && GlobalVars.GDPR.Active)
            {
                var entityConsentmentBatchList = new GDPREntityConsentmentBatchProvider().GetAll();
                if (entityConsentmentBatchList != null && entityConsentmentBatchList.Count > 0 && ConsentmentQuestionsRequest != null)
                {
                    ConsentmentQuestionsEventArgs questionsRequestResult = new ConsentmentQuestionsEventArgs();
                    questionsRequestResult.AllConsentmentBatch = entityConsentmentBatchList;                    
                    ConsentmentQuestionsRequest(this, questionsRequestResult);
                    return questionsRequestResult;
                }
            }
            // Default result: proceed without consent filtering.
            ConsentmentQuestionsEventArgs eventArgs = new ConsentmentQuestionsEventArgs();
            eventArgs.Handled = true;
            return eventArgs;
        }

        /// <summary>
        /// Records who exported what and how, with user, terminal, local time, ViewId and the given
        /// extension or action, only when the GDPR module and its export log are on and the type
        /// holds sensitive data.
        /// </summary>
        public void PersonalDataExportLog(string fileExtension)
        {
            if (SolroMex.IsModuleActive(LicenseModules.GDPR_MODULE) && GlobalVars.GDPR.UseExportLog 
                && SensitiveDataManager.TypeHasSensitiveData(_baseViewModel.ModelType))
            {
                PersonalDataExportLogProvider provider = new PersonalDataExportLogProvider();
                PersonalDataExportLog log = new PersonalDataExportLog();
                
                log.UserId = SystemSettings.CurrentUser.Id;
                log.Terminal = IniFile.Terminal;
                log.OSDate = DateTime.Now;
                log.ViewId = ViewId;
                log.FileExtension = fileExtension;

                provider.Save(log, true);
            }
        }

        public EventHandler QuickPrintRequest;

        /// <summary>
        /// Exports need no consultation mode, the table view and the ExportGroup permission.
        /// </summary>
        private bool CanExport(CommandParameter arg)
        {                        
            if (GlobalVars.ConsultationMode) return false;

            if (!_currentView.Equals(ViewType.TableView)) return false;

            if (!SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".ExportGroup")) return false;

            return true;
        }

        /// <summary>
        /// Empty handler for the XLS split button; its command only provides CanExport.
        /// </summary>
        private void XLSDummy(CommandParameter param)
        {
            return;
        }       

        /// <summary>
        /// Split button listing saved filters; each item carries its filter string as Action, which
        /// FilterSelected applies.
        /// </summary>
        private SplitMenuButton CreateFiltersMenu(string key, string caption)
        {
            SplitMenuButton filter = new SplitMenuButton(key, caption);
            filter.CommandID = key;
            filter.SmallIcon = Resources.ResourceManager.GetImage("16x16/filter-ok.png");
            filter.Icon = Resources.ResourceManager.GetImage("32x32/filter-ok.png");

            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, FilterDummy, CanApplyFilter));

            int filterId = 0;
            // Item keys are Filter0, Filter1, ... in list order, so rebuilding reuses the same
            // keys.
            foreach (Filter filterData in _filters)
            {
                filter.Items.Add(CreateMenuButton("Filter" + filterId, filterData.Description, filterData.FilterString, "16x16/filter-execute.png", "32x32/filter-execute.png", FilterSelected));
                filterId++;
            }

            _applyFilterMenu = filter;
            return filter;
        }

        /// <summary>
        /// Rebuilds the filter items after Filters changes.
        /// </summary>
        private void UpdateFilterMenu()
        {
            if (_applyFilterMenu != null)
            {
                // The old items' commands are unregistered before clearing, since the new items
                // reuse the same Filter<n> keys.
                _applyFilterMenu.Items.Cast<MenuButton>().ToList().ForEach(x =>
                {
                    x.UnregisterCommand();
                });

                _applyFilterMenu.Items.Clear();

                int filterId = 0;
                foreach (Filter filterData in _filters)
                {
                    _applyFilterMenu.Items.Add(CreateMenuButton("Filter" + filterId.ToString(), filterData.Description, filterData.FilterString, "16x16/filter-execute.png", "32x32/filter-execute.png", FilterSelected));
                    filterId++;
                }
            }
        }

        /// <summary>
        /// Needs the ManagerFiltersGroup permission. The save item raises SaveActualFilterRequest
        /// only when a grid filter is applied; the main button raises ManageFiltersRequest.
        /// </summary>
        private void ManageFilters(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".ManagerFiltersGroup"))
            {
                EventArgs ex = new EventArgs();

                if (param.Action == "SaveActualFilter")
                {
                    if (SaveActualFilterRequest != null)
                    {
                        if (String.IsNullOrEmpty(_gridFilter))
                        {
                            MessageDispatcher.Show(Language.Translate(30350), Language.Translate(33285), MessageButton.OK, MessageImage.Exclamation);
                            return;
                        }
                        else
                        {
                            SaveActualFilterRequest(this, ex);
                        }
                    }
                }
                else
                {
                    if (ManageFiltersRequest != null)
                    {
                        ManageFiltersRequest(this, ex);                        
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33119));
            }           
        }

        /// <summary>
        /// Clearing GridFilter notifies the grid to drop its filter.
        /// </summary>
        private void CleanFilter(CommandParameter param)
        {
            GridFilter = null;
        }       

        /// <summary>
        /// The Action is the saved filter string itself.
        /// </summary>
        private void FilterSelected(CommandParameter param)
        {
            if (param != null)
            {
                GridFilter = param.Action;
            }
        }

        /// <summary>
        /// False only when the filter list exists and is empty; a null list enables the command.
        /// </summary>
        private bool CanApplyFilter(CommandParameter arg)
        {
            if (_filters != null)
            {
                if (_filters.Count == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Runs when the apply-filter button is pressed directly; it only warns when no filters
        /// exist.
        /// </summary>
        private void FilterDummy(CommandParameter param)
        {
            if (_filters.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33120), Language.Translate(33121));
            }
        }

        /// <summary>
        /// The grid binds to this; setting it raises a property change even for the same value.
        /// </summary>
        public String GridFilter
        {
            get { return _gridFilter; }
            set
            {
                _gridFilter = value;
                RaisePropertyChanged("GridFilter");
            }
        }

        private void LoadFilters()
        {
            _filters = GetAllFilters();
        }

        /// <summary>
        /// Converts stored filter settings for this model type name into Filter objects, copying
        /// ID, permission type, filter string, description and creator.
        /// </summary>
        private ObservableCollection<Filter> GetAllFilters()
        {
            List<FilterAndViewSettings> filters = _filterAndViewsPresenter.GetAll(this.ModelType.Name, AssetsType.Filter);
            ObservableCollection<Model.Filter> result = new ObservableCollection<Filter>();

            Filter fd;
            foreach (FilterAndViewSettings filter in filters)
            {
                fd = new Filter();
                fd.FilterID = filter.Guid;
                fd.PermissionType = filter.PermissionType;
                fd.FilterString = filter.FilterAndViewData;
                fd.Description = filter.Description;
                fd.UserCreation = filter.UserId;

                result.Add(fd);
            }

            return result;
        }

        /// <summary>
        /// Replacing the list rebuilds the apply-filter items and tells the host the filter group
        /// changed.
        /// </summary>
        public ObservableCollection<Filter> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                RaisePropertyChanged("Filters");
                UpdateFilterMenu();
                this.OnMenuChanged(this, this.FiltersGroup.Key, this.FiltersGroup);
            }
        }

        /// <summary>
        /// A known filter ID applies that filter's string; an unknown ID leaves GridFilter
        /// unchanged; null clears it.
        /// </summary>
        public String AppliedFilter
        {
            get { return _appliedFilter; }
            set
            {
                _appliedFilter = value;
                if (_appliedFilter != null)
                {
                    // SingleOrDefault throws when two filters share the ID.
                    Filter filter = _filters.SingleOrDefault(x => x.FilterID.Equals(_appliedFilter));
                    if (filter != null)
                        GridFilter = filter.FilterString;
                }
                else
                {
                    GridFilter = null;
                }
            }
        }

        public ObservableCollection<Column> GetColumnsToFilter()
        {
            return ModelColumns;
        }

        public Type GetColumnsModelType()
        {
            return ModelType;
        }

        /// <summary>
        /// Always null.
        /// </summary>
        public String SaveId
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Split button listing saved views. The main button applies the first view in the list, or
        /// runs ViewDummy when there are none yet; UpdateViewMenu later rebinds it.
        /// </summary>
        private SplitMenuButton CreateViewsMenu(string key, string caption)
        {
            SplitMenuButton view = new SplitMenuButton(key, caption);
            view.CommandID = key;
            view.SmallIcon = Resources.ResourceManager.GetImage("16x16/view-ok.png");
            view.Icon = Resources.ResourceManager.GetImage("32x32/view-ok.png");
            view.HaveMainButton = true;
                        
            if (_views.Count > 0)
            {
                CommandParameter param = new CommandParameter(_views[0].ViewID.ToString());
                DelegateCommand<CommandParameter> command = new DelegateCommand<CommandParameter>(key, ViewSelected, CanApplyView);
                CommandBroker.RegisterViewCommand(ViewId, command);
                view.CommandParameter = param;
            }
            else
            {
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, ViewDummy, CanApplyView));
            }

            foreach (LayoutView viewData in _views)
            {
                // Views without an ID or a description get no item here.
                if (viewData.ViewID != null && viewData.Description != null)
                {
                    view.Items.Add(CreateMenuButton("View_" + viewData.ViewID, viewData.Description, viewData.ViewID.ToString(), "16x16/view-execute.png", "32x32/view-execute.png", ViewSelected));
                }
            }

            _applyViewMenu = view;
            return view;
        }

        /// <summary>
        /// Split button for managing views, with one item that saves the current grid as a view.
        /// </summary>
        private SplitMenuButton CreateViewsManagerMenu(string key, string caption)
        {
            SplitMenuButton view = new SplitMenuButton(key, caption);
            view.CommandID = key;
            view.SmallIcon = Resources.ResourceManager.GetImage("16x16/views.png");
            view.Icon = Resources.ResourceManager.GetImage("32x32/views.png");
            view.HaveMainButton = true;   

            CommandParameter param = new CommandParameter("ManageViews");
            DelegateCommand<CommandParameter> command = new DelegateCommand<CommandParameter>(key, ManageViews, CanManageView);

            CommandBroker.RegisterViewCommand(ViewId, command);
            view.CommandParameter = param;

            #region submenu items
            view.Items.Add(CreateMenuButton("SaveActualView", Language.Translate(37241), "SaveActualView", "16x16/view-add.png", "32x32/view-add.png", SaveActualView));                
            #endregion
            
            // CreateMenu calls CreateViewsMenu right after this, so _applyViewMenu ends up
            // pointing at the apply-view button.
            _applyViewMenu = view;
            return view;
        }

        /// <summary>
        /// Needs the ManageViews permission, then lets the host open the view manager.
        /// </summary>
        private void ManageViews(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".ManageViews"))
            {
                if (ManageViewsRequest != null)
                {
                    EventArgs ex = new EventArgs();
                    ManageViewsRequest(this, ex);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33122));
            }
        }

        /// <summary>
        /// Uses the same ManageViews permission; the host saves the current grid state.
        /// </summary>
        private void SaveActualView(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".ManageViews"))
            {
                if (SaveActualViewRequest != null)
                {
                    EventArgs ex = new EventArgs();
                    SaveActualViewRequest(this, ex);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33122));
            }
        }

        /// <summary>
        /// Needs the quickfilter permission, then lets the host open the quick filter.
        /// </summary>
        private void OnQuickFilterRequest(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(this._viewModelType.Name + ".quickfilter"))
            {
                if (QuickFilterRequest != null)
                {
                    QuickFilterRequest(this, new EventArgs());
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33123));
            }
        }

        /// <summary>
        /// Enabled only while at least one view is loaded.
        /// </summary>
        private bool CanApplyView(CommandParameter arg)
        {
            return _views != null && _views.Count > 0;
        }

        private bool CanManageView(CommandParameter arg)
        {
            return true;
        }

        /// <summary>
        /// Applies the view whose ID equals the Action; an unknown ID does nothing.
        /// </summary>
        private void ViewSelected(CommandParameter param)
        {
            if (param != null)
            {
                LayoutView view = _views.SingleOrDefault(x => x.ViewID.Equals(param.Action));
                if (view != null)
                {
                    AppliedView = view.ViewID;
                }
            }
        }

        /// <summary>
        /// Warns only while no views exist.
        /// </summary>
        private void ViewDummy(CommandParameter param)
        {
            if (_views.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33124), Language.Translate(33125));
            }
        }

        /// <summary>
        /// Rebuilds the apply-view items from _views. The main button is rebound to the view whose
        /// ID equals IntialViewId, and keeps its old command when no view has that ID.
        /// </summary>
        private void UpdateViewMenu()
        {
            if (_applyViewMenu != null)
            {
                _applyViewMenu.Items.Cast<MenuButton>().ToList().ForEach(x =>
                {
                    // Old commands are unregistered from this ViewId before the items are cleared,
                    // since the new items reuse View_<id> keys.
                    x.UnregisterViewCommand(ViewId);
                });

                _applyViewMenu.Items.Clear();

                if (_views.Count > 0)
                {
                    LayoutView firstView = _views.FirstOrDefault(x => x.ViewID == IntialViewId);
                    if(firstView != null)
                    {
                        CommandParameter param = new CommandParameter(firstView.ViewID.ToString());
                        DelegateCommand<CommandParameter> command = new DelegateCommand<CommandParameter>(_applyViewMenu.CommandID, ViewSelected, CanApplyView);
                        CommandBroker.RegisterViewCommand(ViewId, command);
                        _applyViewMenu.CommandParameter = param;
                    }
                    
                }

                // Unlike CreateViewsMenu, every view gets an item here, including ones without a
                // description.
                foreach (LayoutView view in _views)
                {
                    MenuButton subMenu = CreateMenuButton("View_" + view.ViewID, view.Description, view.ViewID.ToString(), "16x16/view-execute.png", "32x32/view-execute.png", ViewSelected);                  
                    _applyViewMenu.Items.Add(subMenu);
                }                
            }
        }

        /// <summary>
        /// Loads the views, then applies the stored initial view, or the view with ID "0" when none
        /// is stored.
        /// </summary>
        public void LoadViews()
        {
            // The setter rebuilds the view menu before the stored initial view ID is read below,
            // so the main button uses the ID held at that moment.
            Views = GetAllViews();

            InitialViewConfigPresenter ivcp = new InitialViewConfigPresenter();
            InitialViewConfig initialViewConfig = ivcp.Get(this.ModelType.Name + ".EntityList.InitialView");
            if (initialViewConfig != null)
            {
                // Stored per model type under "<model type name>.EntityList.InitialView".
                IntialViewId = initialViewConfig.InitialViewId;
            }

            // Colocar view a aplicar quando entra no form
            LayoutView initialView = _views.SingleOrDefault(v => v.ViewID.Equals(_initialViewId));
            // A stored ID that matches no view leaves no view applied.
            if (initialView != null)
            {
                AppliedView = initialView.ViewID;
            }
        }

        /// <summary>
        /// Returns the default view first, followed by the saved views that parse.
        /// </summary>
        private ObservableCollection<LayoutView> GetAllViews()
        {
            LayoutView defaultView = null;
            DefaultViewConfigPresenter dvs = new DefaultViewConfigPresenter();
            DefaultViewConfig defaultVc = dvs.Get(this.ModelType.Name + ".EntityList.DefaultView");
            // The stored default view is JSON; text that does not parse is treated as missing.
            if (defaultVc != null)
            {
                try
                {
                    defaultView = JsonConvert.DeserializeObject<LayoutView>(defaultVc.ViewData);
                }
                catch (Exception)
                {
                }
            }
            // Without a usable stored default, the grid is asked for its settings, a default view
            // is built from them and saved, so later calls find it.
            if (defaultView == null)
            {
                if (SetGridSettings != null)
                {
                    SetGridSettings(this, EventArgs.Empty);
                }
                defaultView = CreateDefaultView(_gridSettings);

                defaultVc = new DefaultViewConfig(this.ModelType.Name + ".EntityList.DefaultView");
                defaultVc.ViewData = JsonConvert.SerializeObject(defaultView);
                dvs.Save(defaultVc);
            }

            List<FilterAndViewSettings> views = _filterAndViewsPresenter.GetAll(this.ModelType.Name, AssetsType.View);

            ObservableCollection<LayoutView> result = new ObservableCollection<LayoutView>() { defaultView };

            // Saved views that fail to deserialize are skipped; permission type and creator come
            // from the stored record, not the JSON.
            foreach (FilterAndViewSettings vs in views)
            {
                try
                {
                    LayoutView lv = JsonConvert.DeserializeObject<LayoutView>(vs.FilterAndViewData);
                    lv.PermissionType = vs.PermissionType;
                    lv.UserCreation = vs.UserId;
                    result.Add(lv);
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// A non-null value raises UpdateViewRequest so the grid applies the view, then records its
        /// description for the caption; null shows a translated text instead.
        /// </summary>
        public String AppliedView
        {
            get { return _appliedView; }
            set
            {
                _appliedView = value;
                if (_appliedView != null)
                {
                    // The view is applied before the description is looked up; an unknown ID keeps
                    // the previous description.
                    UpdateViewRequest(this, new EventArgs());

                    LayoutView view = Views.SingleOrDefault(x => x.ViewID.Equals(AppliedView));

                    if (view != null)
                    {
                        _appliedViewDescription = view.Description;
                    }  
                }
                else
                {
                    _appliedViewDescription = Language.Translate(33098);
                }

                RaisePropertyChanged("AppliedViewDescription");
            }
        }

        /// <summary>
        /// Empty string when no handler supplies the layout settings.
        /// </summary>
        public String DefaultGridSettings
        {
            get
            {
                if (GetLayoutSettings != null)
                    return GetLayoutSettings(this, EventArgs.Empty);

                return "";
            }
        }       

        /// <summary>
        /// Replacing the views rebuilds the apply-view menu and tells the host the views group
        /// changed.
        /// </summary>
        public ObservableCollection<LayoutView> Views
        {
            get { return _views; }
            set
            {
                _views = value;
                RaisePropertyChanged("Views");
                UpdateViewMenu();
                this.OnMenuChanged(this, this.ViewsGroup.Key, this.ViewsGroup);
            }
        }

        /// <summary>
        /// Built on first read from the model type's columns with BrowsableWhenNotEmpty; an
        /// EntityExtraField notification rebuilds it.
        /// </summary>
        public ObservableCollection<Column> ModelColumns { 
            get 
            {                
                if(_modelColumns == null)
                {
                    _modelColumns = ModelType.GetColumns(BrowsableFlagTypes.BrowsableWhenNotEmpty);
                }

                return _modelColumns; 
            } 
            set
            {
                SetProperty(ref _modelColumns, value, "ModelColumns");
            }
        }      

        /// <summary>
        /// The default view records the layout settings and the field names of the visible columns
        /// under the model type's full name, the key UpdateDynamicFields later reads.
        /// </summary>
        private LayoutView CreateDefaultView(string layoutSettings)
        {
            LayoutView defaultView = LayoutView.CreateDefault();
            defaultView.LayoutSettings = layoutSettings;

            IEnumerable<string> visibleColumns = ModelColumns.Where(col => col.Visible).Select(col => col.FieldName);
            defaultView.Details = new Dictionary<string, GridDetailDescriptorSettings>()
            {
                {
                    ModelType.FullName, new GridDetailDescriptorSettings()
                    {
                         VisibleColumns=visibleColumns.ToList()
                    }
                }
            };

            return defaultView;
        }

        /// <summary>
        /// Only the "SortColumns" action raises SortColumnsRequest.
        /// </summary>
        private void SortColumnsRequestButton(CommandParameter param)
        {
            switch(param.Action)
            {
                case "SortColumns":
                    if (SortColumnsRequest != null)
                        SortColumnsRequest(this, null);
                    break;
            }
        }      

        /// <summary>
        /// Loads extra field data for the wrapped view model, which must implement
        /// IEntityExtraFieldData.
        /// </summary>
        protected override void ViewModelBase_ViewLoaded(object sender, EventArgs e)
        {
            EntityExtraFieldHelper.Load((IEntityExtraFieldData)BaseViewModel);
        }

        /// <summary>
        /// Initial view ID used by LoadViews and by UpdateViewMenu to pick the main button's view.
        /// </summary>
        public string IntialViewId
        {
            get { return _initialViewId; }
            set { _initialViewId = value; }
        }

        /// <summary>
        /// Caption text: a translated label followed by the applied view's description.
        /// </summary>
        public string AppliedViewDescription
        {
            get { return Language.Translate(33097) + _appliedViewDescription; }
        }

        public string AppliedViewName
        {
            get { return _appliedViewDescription; }
        }

        /// <summary>
        /// List&lt;ModelType&gt;, set in Init and compared in ISubscriber.Update.
        /// </summary>
        private Type _listOfType; 
        /// <summary>
        /// Layout and EntityExtraField from the start; Init adds the list type before attaching.
        /// </summary>
        private List<Type> _subscribingTypes = new List<Type>()
        {
            typeof(Layout),
            typeof(EntityExtraField)
        };
       
        /// <summary>
        /// Layout notifications for this model type update _layouts and rebuild the print menu.
        /// Extra field changes rebuild the columns, and a Reload of the list type reloads rows.
        /// </summary>
        void ISubscriber.Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if(notifyingType == typeof(Layout))
            {
                Boolean update = true;
                Layout layout = entity as Layout;
                Type t;
                // A layout whose entity type is generic is matched by its first type argument,
                // e.g. List<Order> matches model type Order.
                if(layout.EntityType.IsGenericType)
                {
                    t = layout.EntityType.GetGenericArguments()[0];
                }
                else
                {
                    t = layout.EntityType;
                }
                if (layout != null && t == ModelType)
                {
                    switch(action)
                    {
                        case NotifyingAction.Create:
                            _layouts.Add(entity as Layout);
                            break;
                        case NotifyingAction.Update:
                            //find index layout
                            int index = _layouts.FindIndex(x => x.Guid == layout.Guid);
                            // An updated layout replaces the one with the same Guid; an unmatched
                            // Guid changes nothing, though the print menu is still rebuilt.
                            if(index >= 0)
                                _layouts[index] = layout;
                            break;
                        case NotifyingAction.Delete:
                            _layouts.RemoveAll(x => x.Guid.Equals(layout.Guid));
                            break;
                        // Reload rereads every listings layout from storage.
                        case NotifyingAction.Reload:
                            _layouts = this.GetDefinedLayouts();
                            break;
                        default:
                            update = false;
                            break;
                    }
                    // Every handled action rebuilds the print group and tells the main window to
                    // swap it for this ViewId.
                    if (update)
                    {
                        CreatePrintMenu();
                        MainWindowViewModel.OnMenuChanged(this, "PrintGroup", this._printMenu, ViewId);
                    }
                }
            }
            else if(notifyingType == typeof(EntityExtraField))
            {                
                // Rebuilt without a property change notification.
                _modelColumns = ModelType.GetColumns(BrowsableFlagTypes.BrowsableWhenNotEmpty);
            }
            else if(notifyingType == _listOfType)
            {
                // Only Reload of the list type reloads rows; other actions on it are ignored.
                if(action == NotifyingAction.Reload)
                {
                    LoadListData();
                }
            }
        }
        IEnumerable<Type> ISubscriber.SubscribingTypes
        {
            get { return _subscribingTypes; }
        }

        /// <summary>
        /// A fresh GUID per instance, so two open lists are separate subscribers.
        /// </summary>
        private String _subscriberKey = Guid.NewGuid().ToString();
        string ISubscriber.SubscriberKey
        {
            get { return _subscriberKey; }
        }
       
        /// <summary>
        /// Answers the main window only for this ViewId and the ExtraReportsGroup group, handing
        /// back a freshly rebuilt group.
        /// </summary>
        private void MainWindowViewModel_UpdateEntityViewMenu(object sender, UpdateEntityViewMenuEventArgs eventArgs)
        {
            if (eventArgs.ViewId.Equals(ViewId) && eventArgs.GroupName == "ExtraReportsGroup")
            {
                BuildDynamicReportsMenus();
                eventArgs.Group = _extraReportsGroup;
            }
        }

        /// <summary>
        /// Rebuilds the extra reports group from the reports stored for this model type name. The
        /// first five appear as buttons; a sixth alone is a sixth button; seven or more put report
        /// six onward under a "more" split button.
        /// </summary>
        public void BuildDynamicReportsMenus()
        {
            List<DynamicReportData> extraReportsList = new DynamicReportPresenter().GetAllExtraReports(_baseViewModel.ModelType.Name);
            // The group object is created once and reused; rebuilding clears it in place, so the
            // reference held by the menu stays valid.
            if(_extraReportsGroup == null)
            {
                _extraReportsGroup = new MenuGroup("ExtraReportsGroup", Language.Translate(33126));
            }
            else
            {
                // Limpar Comandos dentro do Split para evitar que não sejam excutados
                SplitMenuButton spExtraReportMenu = _extraReportsGroup.Items.OfType<SplitMenuButton>().FirstOrDefault();
                if (spExtraReportMenu != null)
                {
                    spExtraReportMenu.Items.Cast<MenuButton>().ToList().ForEach(x =>
                    {
                        x.UnregisterCommand();
                    });
                }

                _extraReportsGroup.Items.Clear();
            }
            // With no reports the group stays empty, but CreateMenu still adds it when it exists.
            if (extraReportsList != null && extraReportsList.Count > 0)
            {                             
                for (int i = 0; i < 5 && i < extraReportsList.Count; i++)
                {
                    _extraReportsGroup.Items.Add(CreateMenuButton("extraReport" + _extraReportsGroupID, extraReportsList[i].Name, new CommandParameter(extraReportsList[i].Guid) { ExtraData = extraReportsList[i] }, "16x16/report_open.png", "32x32/report_open.png", ShowDynamicReportView));
                    _extraReportsGroupID++;
                }
                // Example: eight reports give five buttons plus a split button holding reports six
                // to eight.
                if (extraReportsList.Count == 6)
                {
                    _extraReportsGroup.Items.Add(CreateMenuButton("extraReport" + _extraReportsGroupID, extraReportsList[5].Name, new CommandParameter(extraReportsList[5].Guid) { ExtraData = extraReportsList[5] }, "16x16/report_open.png", "32x32/report_open.png", ShowDynamicReportView));
                    _extraReportsGroupID++;
                }
                else if (extraReportsList.Count > 6)
                {
                    List<MenuButton> subMenuItems = new List<MenuButton>();
                    for (int i = 5; i < extraReportsList.Count; i++)
                    {
                        subMenuItems.Add(CreateMenuButton("extraReport" + _extraReportsGroupID, extraReportsList[i].Name, new CommandParameter(extraReportsList[i].Guid) { ExtraData = extraReportsList[i] }, "16x16/report_open.png", "32x32/report_open.png", ShowDynamicReportView));
                        _extraReportsGroupID++;
                    }
                    SplitMenuButton morereports = CreateSplitMenuButton("extraReportsButton", Language.Translate(33127), "16x16/report.png", "32x32/report.png", subMenuItems);
                    _extraReportsGroup.Items.Add(morereports);
                }
            }
        }

        /// <summary>
        /// The Action holds the report identifier given to its CommandParameter in
        /// BuildDynamicReportsMenus; an empty one shows a message and opens nothing.
        /// </summary>
        private void ShowDynamicReportView(CommandParameter Param)
        {
            try
            {
                if (String.IsNullOrEmpty(Param.Action))
                {
                    MessageDispatcher.Show(Language.Translate(33128));
                    return;
                }

                var viewService = ViewFactoryService.GetService(typeof(ReportViewModel));
                if (viewService != null)
                {
                    ReportViewModel viewModel = new ReportViewModel(Param.Action);
                    viewService.CreateOrAppendView(viewModel).Show();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33101), Language.Translate(33129) + ex.Message);
            }
        }
        public EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest;

        /// <summary>
        /// Every open list receives this static request; the first one with the requested model
        /// type answers and marks it Handled so later lists skip it.
        /// </summary>
        private void Utils_GetEntityListRequest(object sender, GetEntityListEventArgs e)
        {
            // VisibleOnly returns the rows the grid shows, cast to IList; otherwise the whole
            // loaded list is returned.
            if (!e.Handled && this.ModelType == e.ModelType)
            {
                if(e.VisibleOnly)
                {
                    GetVisibleData();
                    e.Handled = true;
                    e.Data = (IList)this.VisibleData;
                    return;
                }
                else
                {
                    e.Handled = true;
                    e.Data = this.EntityList;
                }
            }
        }

        /// <summary>
        /// Entity model data changed: the list of models is reread, the "new" button at index 0 of
        /// the edit group is rebuilt, and the main window swaps the group.
        /// </summary>
        private void OnEntityModelDataChanged(object sender, EventArgs args)
        {           
            _entityModelList = new EntityModelPresenter().GetAllFromType(this.ModelType);
            _editGroup.Items[0] = GetNewEntityMenu();
            MainWindowViewModel.OnMenuChanged(this, "new", _editGroup, ViewId);
        }

        /// <summary>
        /// Returns a plain "new" button, or, when entity models are allowed and exist, a split
        /// button whose items create entities from each model.
        /// </summary>
        private MenuItem GetNewEntityMenu()
        {
            if (_allowEntityModel)
            {
                _entityModelList = new EntityModelPresenter().GetAllFromType(this.ModelType);
            }

            // Example: models A (default) and B give a main action applying A and the items
            // "Base", A and B. Without a default, the main action passes the "default" marker and
            // there is no "Base" item.
            if (_allowEntityModel && _entityModelList.Count > 0)
            {
                CommandParameter newObjectParameter;
                List<MenuButton> subItems = new List<MenuButton>();
                var defaultEntityModel = _entityModelList.FirstOrDefault(x => x.IsDefault);
                if(defaultEntityModel != null)
                {
                    newObjectParameter = new CommandParameter("Default_EntityModel_"+defaultEntityModel.Name) { ExtraData = defaultEntityModel };                 
                    // "Base" passes the "default" marker, which newEntity handles only on the
                    // cached-view path.
                    subItems.Add(CreateMenuButton("EntityModel_default", "Base", new CommandParameter("EntityModel_default") { ExtraData = "default" }, "", "", newEntity));
                }
                else
                {
                    newObjectParameter = new CommandParameter("EntityModel_default") { ExtraData = "default" };
                }
                
                foreach (var entityModel in _entityModelList)
                {
                    subItems.Add(CreateMenuButton("EntityModel_" + entityModel.Name, entityModel.Description, new CommandParameter("EntityModel_" + entityModel.Name) { ExtraData = entityModel }, "", "", newEntity));
                }
                return CreateSplitMenuButton("new", Language.Translate(30426), newObjectParameter, "16x16/application-add.png", "32x32/application-add.png", newEntity, subItems);
            }

            return CreateMenuButton("new", Language.Translate(30426), "new", "16x16/application-add.png", "32x32/application-add.png", newEntity);
        }

        /// <summary>
        /// Footer text built from translated fragments and the SolroMex client name and VAT.
        /// </summary>
        public string ReportFooter1
        {
            get
            {
                return Language.Translate(37235) + SolroMex.ClientComercialName + Language.Translate(37236) + SolroMex.ClientVat;
            }
        }

        /// <summary>
        /// Built at the moment it is read, with the current date and time.
        /// </summary>
        public string ReportFooter2
        {
            get
            {
                return Language.Translate(37237) + DateTime.Now.ToString("dd/MM/yyy")  + Language.Translate(37238)
                    + DateTime.Now.ToString("HH:mm:ss");
            }
        }

        public string ReportFooter3
        {
            get
            {
                return Language.Translate(37239);
            }
        }

        /// <summary>
        /// Lets the host open the total summary settings; the arguments are null.
        /// </summary>
        private void TotalSummaryConfig(CommandParameter obj)
        {
            if (TotalSummaryConfigRequest != null)
            {
                this.TotalSummaryConfigRequest(this, null);
            }
        }

        /// <summary>
        /// Lets the host open the dynamic grid field settings.
        /// </summary>
        private void ShowDynamicGridFields(CommandParameter param)
        {
            if (this.ShowDynamicGridFieldsRequest != null)
            {
                this.ShowDynamicGridFieldsRequest(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Applies a dynamic grid field configuration, read from storage when none is given.
        /// Matching columns are replaced by clones with the field's caption, type and expression.
        /// New fields become columns at the front. Dynamic columns no longer configured are
        /// removed, and the applied view's visible column list is kept in step.
        /// </summary>
        public void UpdateDynamicFields(DynamicGridFieldsConfiguration config = null)
        {
            DynamicGridFieldsConfiguration currentConfig;
            if(config == null)
            {
                // A new configuration for this model type with an empty second argument is filled
                // by the provider.
                currentConfig = new DynamicGridFieldsConfiguration(this.ModelType, "");
                DynamicGridFieldsConfigProvider provider = new DynamicGridFieldsConfigProvider();
                provider.Get(currentConfig);
            }            
            else
            {
                currentConfig = config;
            }

            // The view currently applied; changes to its visible columns are persisted when it
            // exists as a saved view.
            LayoutView defaultView = Views.SingleOrDefault(x => x.ViewID.Equals(this.AppliedView));

            DynamicGridField dynamicField = null;

            foreach (DynamicGridFieldConfiguration dynField in currentConfig.DynamicFields)
            {
                dynamicField = dynField.DynamicField;
                Column col = ModelColumns.FirstOrDefault(x => x.FieldName == dynamicField.Name);
                if (col != null)
                {
                    int pos = ModelColumns.IndexOf(col);
                    // The column is cloned and then swapped in at the same index, so the original
                    // Column object is not changed.
                    col = (Column)col.Clone();
                    col.FieldCaption = dynamicField.Description;
                    col.Visible = true;
                    col.Expression = dynamicField.Expression;
                    col.IsDynamicGridField = true;
                    col.PropertyType = dynamicField.Type;

                    // Amount fields get the amount cell template and DateTime fields the date-time
                    // template; other types keep the default cell.
                    if (col.PropertyType == typeof(AmountCellTemplateAttribute))
                    {
                        col.CellTemplateAttribute = new AmountCellTemplateAttribute();
                    }
                    else if (col.PropertyType == typeof(DateTime))
                    {
                        col.CellTemplateAttribute = new CustomCellTemplateAttribute("cell_dateTime", false, null);
                    }

                    ModelColumns.RemoveAt(pos);
                    ModelColumns.Insert(pos, col);
                }
                else
                {
                    // Unknown fields become read-only columns 50 wide, inserted at index 0.
                    col = new Column()
                    {
                        FieldName = dynamicField.Name,
                        FieldCaption = dynamicField.Description,
                        PropertyType = dynamicField.Type,
                        Visible = true,
                        Expression = dynamicField.Expression,
                        Width = 50,
                        VisibleIndex = 0,
                        Editable = false,
                        IsDynamicGridField = true
                    };

                    if (col.PropertyType == typeof(AmountCellTemplateAttribute))
                    {
                        col.CellTemplateAttribute = new AmountCellTemplateAttribute();
                    }
                    else if (col.PropertyType == typeof(DateTime))
                    {
                        col.CellTemplateAttribute = new CustomCellTemplateAttribute("cell_dateTime", false, null);
                    }
                    _modelColumns.Insert(0, col);
                }
                // A dynamic field missing from the applied view's visible columns is added, and
                // the stored view record, if any, is rewritten with the updated JSON.
                if (defaultView != null && !defaultView.Details[ModelType.FullName].VisibleColumns.Contains(col.FieldName))
                {
                    defaultView.Details[ModelType.FullName].VisibleColumns.Add(col.FieldName);
                    FilterAndViewSettingsPresenter favsp = new FilterAndViewSettingsPresenter();
                    FilterAndViewSettings favs = favsp.Get(defaultView.ViewID);             

                    if (favs != null)
                    {
                        favs.FilterAndViewData = JsonConvert.SerializeObject(defaultView);
                        favsp.Save(favs, false);
                    }
                }
            }
            HashSet<string> dynamicFieldsNamesList = currentConfig.GetFieldNames();

            // Walks backwards so removing a column does not skip the next one.
            for (int i = _modelColumns.Count - 1; i >= 0; i--)
            {
                Column col = _modelColumns[i];
                if (col.IsDynamicGridField && !dynamicFieldsNamesList.Contains(col.FieldName))
                {
                    _modelColumns.RemoveAt(i);
                    if (defaultView != null && defaultView.Details[this.ModelType.FullName].VisibleColumns.Contains(col.FieldName))
                    {
                        defaultView.Details[this.ModelType.FullName].VisibleColumns.Remove(col.FieldName);
                    }
                }
            }
                       
           
            // The grid is told to regenerate columns, then SetGridColumnsName lets it refresh
            // captions.
            RaisePropertyChanged("ModelColumns");
            if(SetGridColumnsName != null)
            {
                SetGridColumnsName(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cache flag used by the view caching framework.
        /// </summary>
        bool ICachedViewModel.Cached
        {
            get { return _cached; }
            set { _cached = value; }
        }

        /// <summary>
        /// A list restored from the view cache drops its grid filter and reloads the views, which
        /// reapplies the initial view.
        /// </summary>
        public void ViewRestoredFromCache()
        {
            CleanFilter(null);
            LoadViews();
        }
    }
}
