/*
 * Backs an editor screen for one equipment type at a time. It holds a working record, steps
 * through the presenter's EquipmentTypeList, and saves, creates or deletes through
 * EquipmentTypePresenter. Whenever the current record is replaced (constructor, KeyId setter,
 * NewEntity, SetEquipmentType), the accessory and task pick lists are rebuilt from their providers
 * and merged with that record's defaults. _currentIndex links the record to its list position and
 * drives both the navigation methods and CanExecute. The key and description length rules are kept
 * in three places: CanSaveType guards saving, and Error plus the indexer serve IDataErrorInfo
 * binding.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class EquipmentTypeViewModel : EntityViewModel<EquipmentType>, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Built lazily by the Menu getter and then reused, so the accessories subgroup is added
        /// only once.
        /// </summary>
        private MenuGroups _menu;
        private readonly EquipmentTypePresenter _presenter = new EquipmentTypePresenter();
        private readonly SimpleObjectProvider<Accessory> _accessoryProvider = new SimpleObjectProvider<Accessory>();

        /// <summary>
        /// Replaced as a whole by navigation, NewEntity and the KeyId setter, after which
        /// RaiseProperties and the two Load methods refresh the bindings.
        /// </summary>
        private EquipmentType _equipmentType;
        /// <summary>
        /// True while the record has not been saved. It chooses between insert and update in Save,
        /// blocks deletion, and enables every navigation command in CanExecute.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Pick list for the current record, rebuilt by LoadAccessories: the record's default
        /// accessories come first, then the remaining accessories not flagged IsCommon.
        /// </summary>
        private ObservableCollection<Accessory> _allAccessories;
        /// <summary>
        /// Accessories flagged IsCommon, kept apart from AllAccessories.
        /// </summary>
        private List<Accessory> _commonAccessories;

		private readonly InterventionTasksPresenter _tasksPresenter = new InterventionTasksPresenter();
		private ObservableCollection<InterventionTask> _allTasks;

        /// <summary>
        /// Position of the current record in EquipmentTypeList. It is -1 when the record is not in
        /// the list, and from -1 Next goes to the first record and Previous to the last.
        /// </summary>
        private int _currentIndex = 0;

        #endregion Fields

        #region Constructors

        public EquipmentTypeViewModel() : this(new EquipmentTypePresenter()) { }

        /// <summary>
        /// Loads both pick lists without raising change notifications, using the defaults of a
        /// freshly created EquipmentType for the merge.
        /// </summary>
        public EquipmentTypeViewModel(EquipmentTypePresenter presenter)
        {
            this.SupportsNavigation = true;
            _presenter = presenter;
            _equipmentType = new EquipmentType();
            LoadAccessories(false);
            LoadTasks();
        }

        ~EquipmentTypeViewModel()
        {
            EditAccessoriesRequest = null;
        }
           
        #endregion Constructors

        #region Public methods


        /// <summary>
        /// Sorts every accessory from the provider into common and other ones. It then trims
        /// DefaultAccessories to entries whose Description matches one of the other ones, and
        /// builds AllAccessories as the defaults followed by the other accessories not already
        /// present by Description. Example: other accessories A, B, C with defaults B, X leave
        /// defaults B and give AllAccessories B, A, C.
        /// </summary>
        public void LoadAccessories(bool raisePropertyChange = false)
        {
            var accessories = _accessoryProvider.GetAll();
            var accList = new List<Accessory>();

            _commonAccessories = new List<Accessory>();

            // A null or empty result leaves both lists empty, which then removes every default
            // accessory in the loop below.
            if (accessories != null && accessories.Count > 0)
            {
                foreach (var a in accessories)
                {
                    if (a.IsCommon)
                    {
                        _commonAccessories.Add(a);
                    }
                    else
                    {
                        accList.Add(a);
                    }
                }
            }

            // Walks backwards so that removing an item does not shift the entries still to be
            // checked.
            for (int i = _equipmentType.DefaultAccessories.Count - 1; i >= 0; i--)
            {
                if (accList.FirstOrDefault(x => x.Description == _equipmentType.DefaultAccessories[i].Description) == null)
                {
                    _equipmentType.DefaultAccessories.Remove(_equipmentType.DefaultAccessories[i]);
                }                
            }

            // Defaults keep their own instances and come first; matching against the provider's
            // accessories is by Description, not by reference.
            accessories = new List<Accessory>(_equipmentType.DefaultAccessories);
            accessories.AddRange(accList.Where(x => accessories.FirstOrDefault(y => y.Description == x.Description) == null));
            _allAccessories = new ObservableCollection<Accessory>(accessories);

            // Callers that swap the record pass true so bound views pick up the new lists; the
            // constructor passes false.
            if (raisePropertyChange)
            {
                RaisePropertyChanged("AllAccessories");
                RaisePropertyChanged("DefaultAccessories");
                RaisePropertyChanged("CommonAccessories");
            }
        }

		/// <summary>
		/// Same merge as LoadAccessories, applied to intervention tasks: DefaultTasks first, then
		/// each presenter task whose Description is not among them. Unlike accessories, defaults
		/// are not trimmed against the presenter's list, and there is no common split.
		/// </summary>
		public void LoadTasks(bool raisePropertyChange = false)
        {
            var taskList = _tasksPresenter.GetEntityList(false);
            var tasks = new List<InterventionTask>(_equipmentType.DefaultTasks);
            tasks.AddRange(taskList.Where(x => tasks.FirstOrDefault(y => y.Description == x.Description) == null));
            _allTasks = new ObservableCollection<InterventionTask>(tasks);

            if (raisePropertyChange)
            {
                RaisePropertyChanged("AllTasks");
                RaisePropertyChanged("DefaultTasks");
            }
        }

		public override bool CanReceivePresenter
        {
            get { return true; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return false; }
        }

        protected override bool AllowViewConfig
        {
            get { return true; }
        }

        /// <summary>
        /// Does nothing on an empty list, leaving the current record and index unchanged.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.EquipmentTypeList.Count > 0)
            {
                _currentIndex = 0;
                SetEquipmentType(_presenter.EquipmentTypeList[0]);
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.EquipmentTypeList.Count > 0)
            {
                _currentIndex = _presenter.EquipmentTypeList.Count - 1;
                SetEquipmentType(_presenter.EquipmentTypeList[_currentIndex]);
            }
        }

        /// <summary>
        /// At the last record, or with an index past the end, this wraps round to the first. From
        /// index -1 the check passes and the step lands on index 0.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_currentIndex < (_presenter.EquipmentTypeList.Count - 1))
            {
                _currentIndex++;
                SetEquipmentType(_presenter.EquipmentTypeList[_currentIndex]);
            }
            else
            {
                this.NavigateFirst();
            }
        }

        /// <summary>
        /// Wraps to the last record when the index is 0, -1 or beyond the end of the list.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_currentIndex > 0 && _currentIndex < _presenter.EquipmentTypeList.Count)
            {
                _currentIndex--;
                SetEquipmentType(_presenter.EquipmentTypeList[_currentIndex]);
            }
            else
            {
                this.NavigateLast();
            }
        }

        #endregion Public methods

        #region Events

        /// <summary>
        /// Raised by the editAccessories menu button, with this view model as sender.
        /// </summary>
        public event EventHandler EditAccessoriesRequest;

        #endregion Events

        #region Properties

        /// <summary>
        /// On first access this takes the base menu, adds an accessories subgroup with one button
        /// to its first group, and caches the result. The base menu must therefore contain at least
        /// one group.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = base.Menu;
                    var group1 = _menu.Items[0];
                    MenuGroup subGroup1 = new MenuGroup("equipmentTypeAccessories", Language.Translate(38757));
                    subGroup1.Items.Add(CreateMenuButton("editAccessories", Language.Translate(38757), "editAccessories", "16x16/serviceOrder.png", "32x32/serviceOrder.png", EditAccessories));

                    group1.Items.Add(subGroup1);
                }
                return _menu;
            }
        }

        /// <summary>
        /// Setting a key loads that record. If the presenter returns one with an empty KeyId, the
        /// key is treated as free and a new record with that key is started; otherwise the stored
        /// record is shown and its list position is looked up. Unlike SetEquipmentType, the
        /// presenter's object is used directly, without a JSON copy.
        /// </summary>
        public string KeyId
        {
            get { return _equipmentType.KeyId; }
            set
            {
                if (_equipmentType != null)
                {
                    var m = _presenter.Get(value);
                    if (string.IsNullOrEmpty(m.KeyId))
                    {
                        m = new EquipmentType();
                        m.KeyId = value;
                        _isNew = true;
                        // A new record has no list position, so Next goes to the first record
                        // and Previous to the last.
                        _currentIndex = -1;
                    }
                    else
                    {
                        // FindIndex gives -1 if the key is missing from EquipmentTypeList.
                        _currentIndex = _presenter.EquipmentTypeList.FindIndex(x => x.KeyId == value);
                        _isNew = false;
                    }

                    _equipmentType = m;
                    RaiseProperties();
                    // The lists are rebuilt after the swap because the merge reads the new
                    // record's defaults.
                    LoadAccessories(true);
                    LoadTasks(true);
                }
            }
        }

        public string Description
        {
            get { return _equipmentType.Description; }
            set
            {
                _equipmentType.Description = value;
                RaisePropertyChanged("Description");
            }
        }

        public ObservableCollection<Accessory> AllAccessories
        {
            get { return _allAccessories; }
            set
            {
                _allAccessories = value;
                RaisePropertyChanged("AllAccessories");
            }
        }

        /// <summary>
        /// Exposes the record's own collection, so edits made through bindings change the object
        /// that Save stores.
        /// </summary>
        public ObservableCollection<Accessory> DefaultAccessories
        {
            get { return _equipmentType.DefaultAccessories; }
            set
            {
                _equipmentType.DefaultAccessories = value;
                RaisePropertyChanged("DefaultAccessories");
            }
        }

        public List<Accessory> CommonAccessories
        {
            get { return _commonAccessories; }
            set
            {
                _commonAccessories = value;
                RaisePropertyChanged("CommonAccessories");
            }
        }

		public ObservableCollection<InterventionTask> AllTasks
        {
            get { return _allTasks; }
            set
            {
                _allTasks = value;
                RaisePropertyChanged("AllTasks");
            }
        }

		public ObservableCollection<InterventionTask> DefaultTasks
		{
			get { return _equipmentType.DefaultTasks; }
			set
			{
				_equipmentType.DefaultTasks = value;
				RaisePropertyChanged("DefaultTasks");
			}
		}

        /// <summary>
        /// Checks the field rules first and shows any failures. For an existing record, it asks for
        /// confirmation when the user's preferences request it, unless ExtraData is "onClose",
        /// which counts as Yes. Validate and the presenter save then run, and success clears _isNew
        /// and refreshes the list, model and title.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (!CanSaveType(true))
            {
                return;
            }
            try
            {
                MessageResult messageResult = MessageResult.None;
                string extraData = string.Empty;
                // Any failure while reading ExtraData leaves extraData empty, so the normal
                // confirmation path is used.
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        extraData = param.ExtraData.ToString();
                    }
                }
				catch { }
                if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraData != "onClose")
                {
                    messageResult = MessageDispatcher.Show(Language.Translate(42540), Language.Translate(33433), MessageButton.YesNo, MessageImage.Question);
                }

                if (extraData == "onClose")
                {
                    messageResult = MessageResult.Yes;
                }
                
                // Saving goes ahead for a new record, for a confirmed update, or when confirmation
                // is turned off. A No answer ends the method with nothing changed.
                if (_isNew || messageResult == MessageResult.Yes || SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation == false)
                {
                    FunctionResponse validateModelResult = Validate(param);
                    // The presenter Save is called only when Validate succeeds, because the &&
                    // short-circuits.
                    if (validateModelResult.Success && _presenter.Save(_equipmentType, _isNew))
                    {
                        if (_isNew)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(42541));
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(42542));
                        }

                        // Cleared before Title is raised so the title switches from its new-record
                        // form to the edit form.
                        _isNew = false;
                        RaiseRefreshData();
                        SetModel(_equipmentType);
                        OnEntitySaved(_equipmentType);

                        RaisePropertyChanged("Title");
                    }
                    else
                    {
                        OnResponseUnsuccess(validateModelResult);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Starts a new record only if CanCloseRecord allows leaving the current one. The key comes
        /// from GetNextFreeKeyId, and the pick lists are rebuilt from the new record's defaults.
        /// </summary>
        public override void NewEntity(CommandParameter param = null)
        {
            if (CanCloseRecord())
            {
                _equipmentType = new EquipmentType();
                _equipmentType.KeyId = _presenter.GetNextFreeKeyId();
                _isNew = true;

                RaiseProperties();
                LoadAccessories(true);
                LoadTasks(true);
            }
        }

        /// <summary>
        /// Unsaved records are refused through CanDeleteType. After a successful delete, the list
        /// is refreshed, the model is cleared and the view is closed.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!CanDeleteType(true))
            {
                return;
            }
            try
            {
                if (_presenter.Delete(_equipmentType))
                {
                    RaiseRefreshData();
                    SetModel(null);
                    CloseView(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Properties

        #region MODELVIEW_ABSTRACTED_PROPERTIES

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return null; }
        }

        public override EquipmentType Model
        {
            get { return _equipmentType; }
        }

        public override PresenterBase<EquipmentType> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(EquipmentType); }
        }

        /// <summary>
        /// Built by SetTitle from a new-record text and an edit text ending in the current
        /// Description, so it has to be raised whenever _isNew or Description changes.
        /// </summary>
        public override string Title
        {
            get
            {
                if (_equipmentType != null)
                {
                    return RalnoRa.GC.Core.Utils.Utils.SetTitle(_isNew, Language.Translate(42543), Language.Translate(42544) + ": " + _equipmentType.Description);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Navigation commands need a non-empty list and a position that can move, and all four are
        /// enabled while _isNew is true. Example: with three records at index 2, lastIndex is 2, so
        /// next and last are off while previous and first are on.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                var lastIndex = _presenter.EquipmentTypeList.Count - 1;
                switch (param.Action)
                {
                    case "save":
                        {
                            return CanSaveType(false);
                        }
                    case "delete":
                        {
                            return CanDeleteType(false);
                        }
                    case "next":
                        {
                            return (_currentIndex < lastIndex && lastIndex >= 0) || _isNew;
                        }
                    case "previous":
                        {
                            return (_currentIndex > 0 && lastIndex >= 0) || _isNew;
                        }
                    case "first":
                        {
                            return (_currentIndex > 0 && lastIndex >= 0) || _isNew;
                        }
                    case "last":
                        {
                            return (_currentIndex < lastIndex && lastIndex >= 0) || _isNew;
                        }
                    case "close":
                        {
                            // Close is blocked while the view is Linked.
                            return !this.Linked;
                        }
                    // Unknown actions, like a null parameter, are allowed.
                    default:
                        {
                            return true;
                        }
                }
            }
            else
            {
                return true;
            }
        }

        #endregion MODELVIEW_ABSTRACTED_PROPERTIES

        #region ENTITY_VALIDATIONS

        /// <summary>
        /// KeyId must be 1 to 10 characters and Description 1 to 50. Every failing rule is
        /// collected so that one message lists them all. CanExecute polls this with showMessage
        /// false so no dialog appears.
        /// </summary>
        private bool CanSaveType(bool showMessage = true)
        {
            List<string> validationMessages = new List<string>();

            if (string.IsNullOrEmpty(_equipmentType.KeyId))
            {
                validationMessages.Add(Language.Translate(37423));
            }
            else if (_equipmentType.KeyId.Length > 10)
            {
                validationMessages.Add(Language.Translate(37590));
            }
            if (string.IsNullOrEmpty(_equipmentType.Description))
            {
                validationMessages.Add(Language.Translate(37424));
            }
            else if (_equipmentType.Description.Length > 50)
            {
                validationMessages.Add(Language.Translate(37591));
            }

            if (validationMessages.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32349), Language.Translate(32339), validationMessages, ViewMessageImage.Error, false);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// The only rule is that an unsaved record cannot be deleted.
        /// </summary>
        private bool CanDeleteType(bool showMessage = true)
        {
            List<string> validationMessages = new List<string>();
            if (_isNew)
            {
                validationMessages.Add(Language.Translate(44986));
            }
            if (validationMessages.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(32290), Language.Translate(32338), Language.Translate(32339), validationMessages, ViewMessageImage.Error, false);
                }
                return false;
            }
            return true;
        }

        #endregion ENTITY_VALIDATIONS

        #region BasePresenter

        public override PresenterBase BasePresenter => _presenter;
        public override object BaseModel => _equipmentType;
        #endregion BasePresenter


        /// <summary>
        /// Raises EditAccessoriesRequest only when it has a subscriber.
        /// </summary>
        private void EditAccessories(CommandParameter obj)
        {
            if (EditAccessoriesRequest != null)
            {
                EditAccessoriesRequest.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// A JSON round trip gives a separate copy, so edits in the view do not alter the instance
        /// held in EquipmentTypeList. The index is looked up again by KeyId after the lists are
        /// rebuilt.
        /// </summary>
        public void SetEquipmentType(EquipmentType equipmentType)
        {
            _isNew = false;
            _equipmentType = JsonConvert.DeserializeObject<EquipmentType>(JsonConvert.SerializeObject(equipmentType));
            base.SetModel(_equipmentType);
            RaiseProperties();
            LoadAccessories(true);
            LoadTasks(true);
            _currentIndex = _presenter.EquipmentTypeList.FindIndex(x => x.KeyId == _equipmentType.KeyId);
        }

        /// <summary>
        /// Title is included because it shows Description and depends on _isNew.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("KeyId");
            RaisePropertyChanged("Description");
            RaisePropertyChanged("Title");
        }

        /// <summary>
        /// Record-level message for IDataErrorInfo with the same limits as CanSaveType, but holding
        /// one message only. When both fields fail, the Description message is returned because it
        /// is assigned last.
        /// </summary>
        public string Error
        {
            get {
                    string error = string.Empty;
                    if (_equipmentType != null)
                    {
                        if (string.IsNullOrEmpty(_equipmentType.KeyId))
                    {
                        error = Language.Translate(37580);
                    }
                    else if (_equipmentType.KeyId.Length > 10) 
                    {
                        error = Language.Translate(37581);
                    }
                    if (string.IsNullOrEmpty(_equipmentType.Description))
                    {
                        error = Language.Translate(37582);
                    }
                    else if (_equipmentType.Description.Length > 50) 
                    {
                        error = Language.Translate(37583);
                    }
                }
                return error;
            }
        }

        /// <summary>
        /// Per-property message for IDataErrorInfo. Both nameof cases yield "KeyId" and
        /// "Description", so only those names are checked and any other name returns an empty
        /// string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;
                if (_equipmentType != null)
                {
                    switch (columnName)
                    {
                        case nameof(_equipmentType.KeyId):
                            {
                                if (string.IsNullOrEmpty(_equipmentType.KeyId))
                                {
                                    error = Language.Translate(37580);
                                }
                                else if (_equipmentType.KeyId.Length > 10)
                                {
                                    error = Language.Translate(37581);
                                }
                                break;
                            }
                        case nameof(Description):
                            {
                                if (string.IsNullOrEmpty(_equipmentType.Description))
                                {
                                    error = Language.Translate(37582);
                                }
                                else if (_equipmentType.Description.Length > 50)
                                {
                                    error = Language.Translate(37583);
                                }
                                break;
                            }
                    }                    
                }
                return error;
            }
		}
    }
}
