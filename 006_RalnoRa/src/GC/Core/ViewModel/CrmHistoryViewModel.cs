/*
 * Backs a window that lists and edits the history entries of one customer entity, showing one
 * record at a time. When the host sets the current entity through the view interface, or a saved
 * query is picked, the list is fetched on a background worker, and a shared load counter drops
 * results that arrive after a newer request. The Record setter drives the edited model. Save and
 * delete check permissions and run validation before calling the presenter, then refetch the list.
 * Lookup lists of users, tasks, states and priorities are filled once at construction and then
 * kept current by data-operation callbacks.
 */
namespace RalnoRa.GC.Core.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Presenter;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// The class serves the host as its view interface and also receives data-operation
    /// notifications; the four lookup collections below are the ones those callbacks change.
    /// </summary>
    [RalnoRa.Utils.ClassTranslation(34606)]
    public class CrmHistoryViewModel : EntityViewModel<CRM_HistoryBE>, ICRMView, IDataOperationListener, IDisposable
    {
        #region Fields
        /// <summary>
        /// True while the record being edited has not been saved yet. It makes delete validation
        /// fail and makes SaveEntity insert rather than update. The Record setter clears it only
        /// for a nonzero Id, so NewEntity can set it before assigning its record.
        /// </summary>
        private bool _isnew;
        private MenuGroups _menu;
        private string _gridFilter;
        private bool _isLoadingCrm = false;
        /// <summary>
        /// Customer supplied through the view interface. Its KeyId scopes every list fetch. While
        /// it is null, NewEntity returns at once and CanExecute disables the new command.
        /// </summary>
        private Entities.Entity _currentEntity;
        private CRM_HistoryBE _record;
        private CrmPresenter _presenter = new CrmPresenter();
        private bool _crmEnabled;
        /// <summary>
        /// Incremented by every background load, and each worker captures its own value. For
        /// example, loads 1 and 2 are started, then load 1 finishes: 1 differs from 2, so its
        /// results are dropped and only load 2 fills the list.
        /// </summary>
        private int _loadId;

        /// <summary>
        /// Always the first entry of QueryListCRM, and built once in the constructor.
        /// </summary>
        private CrmQuery _defaultCrmQuery;
        private CrmQuery _currentCrmQuery;
        private UserBE _currentCreationUser;
        private UserBE _currentAssignedUser;

        /// <summary>
        /// Replaced as a whole on each load rather than edited in place, so bindings see changes
        /// only through a property-changed notification.
        /// </summary>
        private List<CRM_HistoryBE> _crmList;
        private ObservableCollection<UserBE> _userList;
        private ObservableCollection<CRM_TaskBE> _taskList;
        private ObservableCollection<CrmState> _statusList;
        private ObservableCollection<CrmPriority> _priorities;
        private ObservableCollection<Column> _tableCrmColumns;
        private CrmUtilitiesProvider _crmUtilsProvider = new CrmUtilitiesProvider();
        /// <summary>
        /// Returned by GetTypesToListen. The same four types are the only ones the create, update
        /// and delete callbacks act on.
        /// </summary>
        private List<Type> _typesToListen = new List<Type>() { typeof(CrmPriority), typeof(UserBE), typeof(CRM_TaskBE), typeof(CrmState) };
        #endregion

        #region Constructors

        /// <summary>
        /// Every lookup list is fetched synchronously here, with one call per list to the user
        /// presenter or the utilities provider, before the view is shown.
        /// </summary>
        public CrmHistoryViewModel()
        {
            this.AllowMultipleInstances = false;
            this.SupportsDigitalArchive = true;
            this.ViewId = "CrmHistoryView";
            _tableCrmColumns = FillColumnCrmList();
            _defaultCrmQuery = new CrmQuery();
            _defaultCrmQuery.Description = Language.Translate(34575);
            // The condition is always true, so this default query filters no rows.
            _defaultCrmQuery.Query = "WHERE 1 = 1";
            _defaultCrmQuery.Type = CrmQuery.QueryType.CrmQuery;
            _record = new CRM_HistoryBE();
            // Gives the base class an empty model before any customer or record has been chosen.
            this.SetModel(_record);

            UserPresenter userPresenter = new UserPresenter();

            _userList = new ObservableCollection<UserBE>(userPresenter.GetEntityList(false));
            _taskList = new ObservableCollection<CRM_TaskBE>(_crmUtilsProvider.GetAllTasks());
            _statusList = new ObservableCollection<CrmState>(_crmUtilsProvider.GetAllStates());

            _priorities = new ObservableCollection<CrmPriority>(_crmUtilsProvider.GetAllPriorities());
            // Subscribes this instance to List data operations; the callbacks in the Listener
            // region handle them.
            DataOperationsManager.Register(this, DataOperations.List, null);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Edit mode flag. ValidateSave fails while it is false, so the save command stays disabled
        /// until EditEntity or NewEntity turns it on. SaveEntity turns it off again.
        /// </summary>
        public bool CrmEnabled
        {
            get { return _crmEnabled; }
            set
            {
                _crmEnabled = value;
                RaisePropertyChanged("CrmEnabled");
            }
        }
        public bool IsLoadingCrm
        {
            get
            {
                return this._isLoadingCrm;
            }

            set
            {
                this._isLoadingCrm = value;
                this.RaisePropertyChanged("IsLoadingCrm");
            }
        }
        /// <summary>
        /// Text filter for the grid; CleanFilter resets it to null.
        /// </summary>
        public string GridFilter
        {
            get { return _gridFilter; }
            set
            {
                _gridFilter = value;
                RaisePropertyChanged("GridFilter");
            }
        }
        /// <summary>
        /// Assigning a record also resets edit state and looks up the two users shown with it.
        /// Nothing but the notification happens when null is assigned.
        /// </summary>
        public CRM_HistoryBE Record
        {
            get { return _record; }
            set
            {
                this.SetProperty(ref _record, value, "Record");
                if (_record != null)
                {
                    IsBeingEdited = false;
                    // An Id of 0 marks an unsaved record. For such a record the edit check is
                    // skipped and _isnew is left as the caller set it.
                    if (value.Id != 0)
                    {
                        CheckModelEdition(value.Id);
                        _isnew = false;
                    }
                    // Every assigned record starts read-only; NewEntity enables editing only after
                    // this setter has run.
                    CrmEnabled = false;
                    UserBE creationUser = new UserBE();
                    UserBE assignedUser = new UserBE();
                    // A user id of 0 keeps an empty UserBE placeholder. FirstOrDefault yields null
                    // when the id is missing from the global employee list.
                    if (_record.User != 0)
                    {
                        creationUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _record.User);
                    }
                    if (_record.InChargeUserId != 0)
                    {
                        assignedUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _record.InChargeUserId);
                    }

                    DateTime startDateTime = _record.Date;
                    DateTime endDateTime = _record.EndDate;

                    // Change notifications go out under these names so bindings on the creation
                    // and assigned users refresh.
                    SetProperty(ref _currentCreationUser, creationUser, "CurrentCreationUser");
                    SetProperty(ref _currentAssignedUser, assignedUser, "CurrentAssignedUser");

                    // Hands the new record to the base class so it tracks the record now shown.
                    this.SetModel(_record);
                }
            }
        }
        public ObservableCollection<UserBE> UserList
        {
            get { return _userList; }
        }
        /// <summary>
        /// Choosing a query reloads the list for the current customer in the background, using the
        /// query text as the filter.
        /// </summary>
        public CrmQuery CurrentCrmQuery
        {
            get { return _currentCrmQuery; }
            set
            {
                SetProperty(ref _currentCrmQuery, value, "CurrentCrmQuery");
                try
                {
                    // Only queries of type CrmQuery start a load; any other type leaves the
                    // current list as it is.
                    if (_currentCrmQuery.Type == CrmQuery.QueryType.CrmQuery)
                    {
                        // The list is emptied first, so the grid shows nothing until the worker
                        // completes.
                        CrmList = new List<CRM_HistoryBE>();
                        List<CRM_HistoryBE> tempList = new List<CRM_HistoryBE>();
                        BackgroundWorker w = new BackgroundWorker();
                        IsLoadingCrm = true;
                        int loadId = ++_loadId;
                        w.DoWork += (a, b) =>
                        {
                            tempList = _presenter.GetFilteredForCustomer(_currentEntity.KeyId, _currentCrmQuery.Query);
                        };
                        w.RunWorkerCompleted += (a, b) =>
                        {
                            // A newer load has started since this one, so these results are
                            // discarded and the loading flag is left to that newer load.
                            if (loadId != _loadId)
                                return;
                            CrmList = tempList;
                            IsLoadingCrm = false;
                        };
                        w.RunWorkerAsync();
                    }
                }
                catch
                {
                    // Reached when reading the query throws, for instance when null was assigned.
                    // In that case every record for the customer is loaded, with the same
                    // stale-result check.
                    CrmList = new List<CRM_HistoryBE>();
                    List<CRM_HistoryBE> tempList = new List<CRM_HistoryBE>();
                    BackgroundWorker w = new BackgroundWorker();
                    IsLoadingCrm = true;
                    int loadId = ++_loadId;
                    w.DoWork += (a, b) =>
                    {
                        tempList = _presenter.GetAllForCustomer(_currentEntity.KeyId);
                    };
                    w.RunWorkerCompleted += (a, b) =>
                    {
                        if (loadId != _loadId)
                            return;
                        CrmList = tempList;
                        IsLoadingCrm = false;
                    };
                    w.RunWorkerAsync();
                }
            }
        }
        public ObservableCollection<CrmState> StateList
        {
            get { return _statusList; }
        }
        public ObservableCollection<CRM_TaskBE> TaskList
        {
            get { return _taskList; }
        }
        /// <summary>
        /// Builds a fresh list on every read. The default query comes first, followed by the stored
        /// queries.
        /// </summary>
        public List<CrmQuery> QueryListCRM
        {
            get
            {
                List<CrmQuery> list = new List<CrmQuery>();
                list.Add(_defaultCrmQuery);
                CrmQueryProvider provider = new CrmQueryProvider();
                // If the provider throws, the error is swallowed and the list holds only the
                // default query.
                try
                {
                    list.AddRange(provider.GetAllCrmQueries());
                }
                catch
                {
                    //ignore
                }
                return list;
            }
        }
        /// <summary>
        /// Setting the property raises the notification. SaveEntity and DeleteEntity write the
        /// field directly and raise "CrmList" themselves.
        /// </summary>
        public List<CRM_HistoryBE> CrmList
        {
            get { return _crmList; }
            set { SetProperty(ref _crmList, value, "CrmList"); }

        }
        public ObservableCollection<CrmPriority> PriorityList
        {
            get { return _priorities; }
        }
        public ObservableCollection<Column> CrmColumns
        {
            get { return _tableCrmColumns; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Built lazily by the Menu getter. It adds a filter group and an empty reports group to
        /// the first menu tab, right after the edit group.
        /// </summary>
        private void CreateMenu()
        {
            _menu = this.Menu;
            _menu.Caption = Language.Translate(31081);

            MenuGroup searchGroup = new MenuGroup("FilterGroup", Language.Translate(30336));
            string sTextKeyFilter = Language.Translate(31542);
            // When a shortcut is configured for the action, it is appended to the caption in
            // parentheses.
            if (GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.CRM, "quickfilter") != null)
                sTextKeyFilter = sTextKeyFilter + $" ({GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.CRM, "quickfilter")})";
            searchGroup.Items.Add(CreateMenuButton("quickfilter", sTextKeyFilter, "QuickFilter", @"16x16/filter-execute.png", @"32x32/filter-execute.png", new Action<CommandParameter>(OnQuickFilterRequest)));

            string sTextKeyClean = Language.Translate(30351);
            if (GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.CRM, "CleanFilter") != null)
                sTextKeyClean = sTextKeyClean + $" ({GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.CRM, "CleanFilter")})";
            searchGroup.Items.Add(CreateMenuButton("CleanFilter", sTextKeyClean, "CleanFilter", @"16x16/filter-delete2.png", @"32x32/filter-delete2.png", new Action<CommandParameter>(this.CleanFilter)));

            MenuGroup reportsGroup = new MenuGroup("CustomerReportsGroup", Language.Translate(30056));
            int position = 0;
            // For example, with the edit group at index 3, the filter group goes to index 4 and
            // the reports group to index 5.
            MenuGroup editMenu = _menu.FindGroup("edit");
            if (editMenu != null)
            {
                position = _menu.Items[0].Items.FindIndex(x => x == editMenu);
            }
            // FindIndex returns -1 when the edit group is not in the first tab. Position 1 then
            // places the new groups at indexes 2 and 3. With no edit group at all, position stays
            // 0 and they go to indexes 1 and 2.
            if (position < 0)
            {
                position = 1;
            }
            _menu.Items[0].Items.Insert(position + 1, searchGroup);
            _menu.Items[0].Items.Insert(position + 2, reportsGroup);
        }
        #region Validation
        /// <summary>
        /// Used by CanExecute; the validation message is discarded, and only the outcome enables or
        /// disables the save command.
        /// </summary>
        private bool CanSaveRecord()
        {
            string msg = string.Empty;
            return ValidateSave(out msg);
        }
        private bool CanDeleteRecord()
        {
            string msg = string.Empty;
            return ValidateDelete(out msg);
        }
        /// <summary>
        /// Collects one translated message per failing check and succeeds only when none were
        /// added. Customer key, customer name, observations and a nonzero state are each required.
        /// A null Record fails with an empty message.
        /// </summary>
        private bool ValidateSave(out string message)
        {
            message = string.Empty;

            if (Record != null)
            {
                if (CrmEnabled)
                {
                    if (string.IsNullOrEmpty(Record.CustomerKeyId))
                        message = message + Language.Translate(34583);
                    if (string.IsNullOrEmpty(Record.CustomerName))
                        message = message + Language.Translate(34584);
                    if (string.IsNullOrEmpty(Record.Obs))
                        message += Language.Translate(34585);
                    if (Record.StateId == 0)
                        message = message + Language.Translate(34586);
                }
                else
                {
                    // A record that is not in edit mode always fails with a single message.
                    message = message + Language.Translate(34587);
                }

                if (!string.IsNullOrEmpty(message))
                    return false;
                else
                    return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Fails only for an unsaved record; the message it builds is appended to the warning text
        /// in DeleteEntity.
        /// </summary>
        public bool ValidateDelete(out string message)
        {
            message = string.Empty;

            if (_isnew)
                message = message + Language.Translate(34591);

            if (!string.IsNullOrEmpty(message))
                return false;
            else
                return true;
        }
        #endregion

        /// <summary>
        /// Each column binds to a property of the history record by name. The widths are 100, 150,
        /// 150, 100 and 500.
        /// </summary>
        private ObservableCollection<Column> FillColumnCrmList()
        {
            ObservableCollection<Column> columns = new ObservableCollection<Column>()
            {
                new Column("Date", Language.Translate(34569), true, null, 100, true, true),
                new Column("TaskDescription", Language.Translate(34570), true, null, 150, true, true),
                new Column("UserName", Language.Translate(34571), true, null, 150, true, true),
                new Column("Duration", Language.Translate(33385), true, null, 100, true, true),
                new Column("Obs", Language.Translate(34572), true, null, 500, true, true)
            };

            return columns;
        }

        /// <summary>
        /// Cleans the user filter; any other filter specified in the window is left untouched.
        /// </summary>
        /// <param name="param"></param>
        private void CleanFilter(CommandParameter param)
        {
            this.GridFilter = null;
        }

        /// <summary>
        /// Raised by the quick filter menu button; when no handler is attached, pressing the button
        /// does nothing.
        /// </summary>
        public EventHandler<EventArgs> QuickFilterRequest;
        private void OnQuickFilterRequest(CommandParameter param)
        {
            if (QuickFilterRequest != null)
                this.QuickFilterRequest(this, new EventArgs());
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Backed by the same _isnew flag that SaveEntity and the Record setter read and write
        /// directly, so writes made there raise no notification.
        /// </summary>
        public override bool IsNew
        {
            get
            {
                return this._isnew;
            }
            protected set
            {
                _isnew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        public override string Title
        {
            get { return Language.Translate(34606); }
        }

        public override Type ModelType
        {
            get { return typeof(CRM_HistoryBE); }
        }

        /// <summary>
        /// The menu is created on first access and cached, so CreateMenu inserts its groups only
        /// once.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                    CreateMenu();
                return _menu;
            }
        }

        public override object BaseModel
        {
            get { return this._record; }
        }

        public override Type ModelKeyType
        {
            get { return this.Model.Id.GetType(); }
        }

        public override CRM_HistoryBE Model
        {
            get { return this._record; }
        }

        public override bool ShowEditEntity
        {
            get { return true; }
        }

        public override string ModelKeyString
        {
            get { return this.Model.Id.ToString(); }
        }

        public override bool AllowEntityModel
        {
            get { return false; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        /// <summary>
        /// With no model, a single empty key is returned instead of an empty array.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (this.Model != null)
                    return new string[] { this.Model.Id.ToString() };
                else
                    return new string[] { "" };
            }
        }

        public override PresenterBase<CRM_HistoryBE> Presenter
        {
            get { return _presenter; }
        }

        /// <summary>
        /// Models of any other type are ignored.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is CRM_HistoryBE)
                Record = (CRM_HistoryBE)model;
        }

        /// <summary>
        /// Starts an unsaved record for the current customer, owned and assigned to the logged-in
        /// employee.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (_currentEntity == null)
                return;

            try
            {
                // Set before Record is assigned, because the Record setter clears the flag only
                // for a nonzero Id.
                this.IsNew = true;
                CrmProvider crmProvider = new CrmProvider();
                // The last entry of the current employee supplies the default state, task and
                // priority for the new record.
                CRM_HistoryBE lastCrm = crmProvider.GetLastCrmByUser(GlobalVars.GlobalEmployeeNumber);
                CRM_HistoryBE bE = new CRM_HistoryBE();
                bE.User = GlobalVars.GlobalEmployeeNumber;
                bE.InChargeUserId = GlobalVars.GlobalEmployeeNumber;
                bE.CustomerKeyId = _currentEntity.KeyId;
                bE.CustomerName = _currentEntity.Name;
                // Dates and times are kept in separate fields. The start and end dates are today,
                // and both times are the current moment.
                bE.Date = DateTime.Today;
                bE.Time = DateTime.Now;
                bE.EndDate = DateTime.Today;
                bE.EndTime = DateTime.Now;
                bE.StateId = lastCrm.StateId;
                bE.Task_Id = lastCrm.Task_Id;
                bE.PriorityId = lastCrm.PriorityId;
                Record = bE;
                // Must come after the Record assignment, because the setter turns edit mode off.
                CrmEnabled = true;

                this.NewExtraFieldsRegistries();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks permissions by mode, then validates, then inserts or updates. Afterwards it
        /// resets edit state and refetches the customer's list.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (_isnew)
            {
                // The permission keys use another view model's type name, with ".new" or ".edit"
                // appended.
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(RalnoRa.GC.Core.ViewModel.CrmEditViewModel).Name + ".new"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34593), Language.Translate(34594));
                    return;
                }
            }
            else if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(RalnoRa.GC.Core.ViewModel.CrmEditViewModel).Name + ".edit"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34593), Language.Translate(34594));
                return;
            }

            string message;
            if (!ValidateSave(out message))
            {
                MessageDispatcher.ViewMessage(Language.Translate(34588), Language.Translate(34589), Language.Translate(34590), MessageValidation.Message(message), ViewMessageImage.Warning);
                return;
            }

            try
            {
                if (_isnew)
                {
                    // The base validation runs first, and Save is called only when it succeeds;
                    // the second argument is true for an insert.
                    if (Validate(param).Success && _presenter.Save(_record, true))
                    {
                        this.OnEntitySaved(_record);
                        OnResponseSuccess();
                        MessageDispatcher.ViewMessage(Language.Translate(34595), Language.Translate(34596));
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34588), Language.Translate(34597));
                        // Returning here skips the resets below, so the record stays new and
                        // editable for another try.
                        return;
                    }
                }
                else
                {
                    if (Validate(param).Success && _presenter.Save(_record, false))
                    {
                        this.OnEntitySaved(_record);
                        OnResponseSuccess();
                        MessageDispatcher.ViewMessage(Language.Translate(34595), Language.Translate(34598));
                    }
                    else
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34588), Language.Translate(34599));
                }
                // These resets run after a successful insert and after any update attempt.
                _isnew = false;
                CrmEnabled = false;
                if (_currentEntity != null)
                {
                    if (_currentCrmQuery != null)
                    {
                        // Refetched synchronously on the calling thread, unlike the background
                        // loads.
                        _crmList = _presenter.GetFilteredForCustomer(_currentEntity.KeyId, _currentCrmQuery.Query);
                    }
                    else
                    {
                        _crmList = _presenter.GetAllForCustomer(_currentEntity.KeyId);
                    }
                }
                RaisePropertyChanged("CrmList");
                // Lets the base class and the listening views refresh after the save.
                this.RaiseRefreshData();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Runs delete validation and asks for confirmation when the user's preferences require it.
        /// It then deletes through the presenter and refetches the list.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            string message;
            if (!ValidateDelete(out message))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34588), Language.Translate(34592) + message);
                return;
            }

            MessageResult option = MessageResult.Yes;
            // The dialog's default answer is No. Without the preference, deletion proceeds as if
            // Yes had been chosen.
            if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
                option = MessageDispatcher.Show(Language.Translate(34600), Language.Translate(34601), MessageButton.YesNo, MessageImage.Question, MessageResult.No);

            if (option == MessageResult.Yes)
            {
                try
                {
                    // The extra-field entries are removed and the list refetched only when the
                    // presenter reports success.
                    if(_presenter.Delete(_record))
                    {
                        this.DeleteExtraFieldsRegistries();

                        if (_currentEntity.KeyId != null)
                        {
                            if (_currentCrmQuery != null)
                            {
                                _crmList = _presenter.GetFilteredForCustomer(_currentEntity.KeyId, _currentCrmQuery.Query);
                            }
                            else
                            {
                                _crmList = _presenter.GetAllForCustomer(_currentEntity.KeyId);
                            }
                        }
                        RaisePropertyChanged("CrmList");
                        this.RaiseRefreshData();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34588), Language.Translate(34602));
                }
            }
        }

        /// <summary>
        /// Save and delete follow their validators, and new needs a current customer; every other
        /// action, or a null parameter, is allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                switch (param.Action)
                {
                    case "save":
                        return CanSaveRecord();
                    case "delete":
                        return CanDeleteRecord();
                    case "new":
                        return _currentEntity != null;
                    default:
                        return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Editing only switches on edit mode; the record itself stays as it is until saved.
        /// </summary>
        public override void EditEntity(CommandParameter param)
        {
            if (!CrmEnabled)
            {
                CrmEnabled = true;
            }
        }
        #endregion

        #region ICRMView

        /// <summary>
        /// Setting a customer starts a background load of all its records. Setting null keeps the
        /// current list and starts no load.
        /// </summary>
        Entities.Entity ICRMView.CurrentEntity
        {
            get { return _currentEntity; }
            set
            {
                _currentEntity = value;

                if (_currentEntity != null)
                {
                    CrmList = new List<CRM_HistoryBE>();
                    List<CRM_HistoryBE> tempList = new List<CRM_HistoryBE>();
                    BackgroundWorker w = new BackgroundWorker();
                    IsLoadingCrm = true;
                    int loadId = ++_loadId;
                    w.DoWork += (a, b) =>
                    {
                        tempList = _presenter.GetAllForCustomer(_currentEntity.KeyId);
                    };
                    w.RunWorkerCompleted += (a, b) =>
                    {
                        if (loadId != _loadId)
                            return;
                        // On a worker error, the error is logged and the loading flag cleared, and
                        // the list stays empty.
                        if (b.Error != null)
                        {
                            Log.Write(b.Error);
                            IsLoadingCrm = false;
                            return;
                        }
                        this.CrmList = tempList;
                        if (this.CrmList != null)
                        {
                            // A customer with no entries gets a new record started at once.
                            // Otherwise the record is marked as saved.
                            if (this.CrmList.Count == 0)
                                this.NewEntity(new CommandParameter("new"));
                            else
                                _isnew = false;
                        }
                        IsLoadingCrm = false;
                    };
                    w.RunWorkerAsync();
                }
            }
        }

        bool ICRMView.CreateReportsMenu
        {
            get { return true; }
        }

        bool ICRMView.IsDefaultView
        {
            get { return true; }
        }

        bool ICRMView.Hide
        {
            get { return false; }
        }

        public override bool IsCRM
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Listener

        /// <summary>
        /// Appends the created lookup item without checking for duplicates. Types are matched
        /// exactly, so instances of a derived type are ignored here and in the update and delete
        /// callbacks.
        /// </summary>
        public void OnCreate(object entity)
        {
            if (entity != null)
            {
                if (entity.GetType() == typeof(CrmPriority))
                {
                    _priorities.Add((CrmPriority)entity);
                }
                else if (entity.GetType() == typeof(UserBE))
                {
                    _userList.Add((UserBE)entity);
                }
                else if (entity.GetType() == typeof(CRM_TaskBE))
                {
                    _taskList.Add((CRM_TaskBE)entity);
                }
                else if (entity.GetType() == typeof(CrmState))
                {
                    _statusList.Add((CrmState)entity);
                }
            }
        }

        public void OnRead(object entity)
        {

        }

        /// <summary>
        /// Replaces the cached item with the same Id at its index, so a bound selector sees a
        /// replace rather than a remove and an add. Items not in the list are ignored.
        /// </summary>
        public void OnUpdate(object entity)
        {
            if (entity != null)
            {
                if (entity.GetType() == typeof(CrmPriority))
                {
                    CrmPriority priority = (CrmPriority)entity;
                    CrmPriority update = _priorities.FirstOrDefault(x => x.Id == priority.Id);
                    int position = _priorities.IndexOf(update);
                    if (position >= 0)
                    {
                        _priorities[position] = priority;
                        RaisePropertyChanged("PriorityList");
                    }
                }
                else if (entity.GetType() == typeof(UserBE))
                {
                    UserBE user = (UserBE)entity;
                    UserBE update = _userList.FirstOrDefault(x => x.Id == user.Id);
                    int position = _userList.IndexOf(update);
                    if (position >= 0)
                    {
                        _userList[position] = user;
                        RaisePropertyChanged("UserList");
                    }
                }
                else if (entity.GetType() == typeof(CRM_TaskBE))
                {
                    CRM_TaskBE task = (CRM_TaskBE)entity;
                    CRM_TaskBE update = _taskList.FirstOrDefault(x => x.Id == task.Id);
                    int position = _taskList.IndexOf(update);
                    if (position >= 0)
                    {
                        _taskList[position] = task;
                        RaisePropertyChanged("TaskList");
                    }
                }
                else if (entity.GetType() == typeof(CrmState))
                {
                    CrmState state = (CrmState)entity;
                    CrmState update = _statusList.FirstOrDefault(x => x.Id == state.Id);
                    int position = _statusList.IndexOf(update);
                    if (position >= 0)
                    {
                        _statusList[position] = state;
                        RaisePropertyChanged("StateList");
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first item whose Id matches; a missing item is ignored.
        /// </summary>
        public void OnDelete(object entity)
        {
            if (entity != null)
            {
                if (entity.GetType() == typeof(CrmPriority))
                {
                    CrmPriority priority = (CrmPriority)entity;
                    CrmPriority delete = _priorities.FirstOrDefault(x => x.Id == priority.Id);
                    if (delete != null)
                        _priorities.Remove(delete);
                }
                else if (entity.GetType() == typeof(UserBE))
                {
                    UserBE user = (UserBE)entity;
                    UserBE delete = _userList.FirstOrDefault(x => x.Id == user.Id);
                    if (delete != null)
                        _userList.Remove(delete);
                }
                else if (entity.GetType() == typeof(CRM_TaskBE))
                {
                    CRM_TaskBE task = (CRM_TaskBE)entity;
                    CRM_TaskBE delete = _taskList.FirstOrDefault(x => x.Id == task.Id);
                    if (delete != null)
                        _taskList.Remove(delete);
                }
                else if (entity.GetType() == typeof(CrmState))
                {
                    CrmState state = (CrmState)entity;
                    CrmState delete = _statusList.FirstOrDefault(x => x.Id == state.Id);
                    if (delete != null)
                        _statusList.Remove(delete);
                }
            }
        }

        public void OnCheckEdition(EntityCheckMessage message)
        {

        }

        /// <summary>
        /// Returns the shared field itself, not a copy.
        /// </summary>
        public List<Type> GetTypesToListen()
        {
            return _typesToListen;
        }

        #endregion

        /// <summary>
        /// The explicit interface implementation passes disposal on to the base class.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
