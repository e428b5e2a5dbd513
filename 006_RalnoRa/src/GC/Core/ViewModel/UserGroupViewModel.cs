/*
 * Drives the editing screen for one user group. Assigning UserGroup stores a JSON deep copy of the
 * group, resets the member lists and marks the permission tree from the group's Permissions
 * dictionary. A key present in that dictionary means the node is unchecked. For non-admin users,
 * the setter also locks tree nodes according to the current user's own group. SaveEntity checks
 * rights and validity, rebuilds Permissions from the unchecked nodes, saves the group through the
 * presenter, and then reassigns users' GroupId from SelectedUsers. Navigation walks groups by
 * index through the presenter. _isnew must be set before UserGroup is assigned, because the setter
 * reads it when locking nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel
{
    public class UserGroupViewModel : EntityViewModel<UserGroupBE>
    {
        #region Fields

        /// <summary>
        /// Holds the JSON round-trip copy made in the UserGroup setter, so tree edits and save
        /// preparation never modify the object that was passed in.
        /// </summary>
        private RalnoRa.Entities.UserGroupBE _userGroup;
        /// <summary>
        /// Scratch object that SetDictionaryPermissions reuses for each entry it builds. It does
        /// not hold state between calls.
        /// </summary>
        private UserActionConfigBE _userActionConfig;

        /// <summary>
        /// Points at the global employee list; the UserGroup setter briefly sets it to null so
        /// bindings see a change.
        /// </summary>
        private List<UserBE> _listUsers;

        /// <summary>
        /// Users to be assigned to this group on save. It is cleared on every load, on navigation
        /// and after a successful save.
        /// </summary>
        private ObservableCollection<UserBE> _selectedUsers;
        private RalnoRa.GC.Core.Utils.TreeBuilder _treeBuilder;
        /// <summary>
        /// Permissions dictionary of the current user's own group, loaded in the UserGroup setter
        /// and used to lock tree nodes for non-admins.
        /// </summary>
        private Dictionary<string, UserActionConfigBE> userActionConfigUser;


        private UserBE _currentUser;

        private UserGroupPresenter _presenter = new UserGroupPresenter();
        private UserActionsConfigPresenter _userActionPresenter = new UserActionsConfigPresenter();

        /// <summary>
        /// True from NewEntity or DuplicateGroup until a successful save or a navigation step.
        /// </summary>
        private bool _isnew;

        //Entity navigation
        private int _currentIndex;
        /// <summary>
        /// Set by UpdateModel after the group is loaded; the UserGroup setter clears it on the next
        /// load.
        /// </summary>
        private bool _isModel;

        /// <summary>
        /// The UserGroup setter writes this field directly, so clearing the search on load does not
        /// raise ActivateCustomeNodeFilterRequest.
        /// </summary>
        private string _searchString;

        /// <summary>
        /// Raised only from the SearchStringFind setter, so a view can reapply its node filter.
        /// </summary>
        public System.EventHandler<System.EventArgs> ActivateCustomeNodeFilterRequest;
        #endregion

        #region Constructors

        public UserGroupViewModel()
            : this(false)
        {
        }

        /// <summary>
        /// When the view model is not used for an entity list, it adds a duplicate button to the
        /// first group of the first menu item. This relies on that menu structure existing.
        /// </summary>
        public UserGroupViewModel(bool forEntityList)
        {
            base.AllowMultipleInstances = true;

            this.SupportsNavigation = true;
            this.ForEntityList = forEntityList;

            _currentUser = SystemSettings.CurrentUser;
            _listUsers = GlobalVars.GlobalListEmployee;

            _selectedUsers = new ObservableCollection<UserBE>();
            _treeBuilder = new TreeBuilder(false);
            if (!forEntityList)
            {
                (this.Menu.Items[0].Items[0] as MenuGroup).Items.Add(this.CreateMenuButton("duplicateItem", Language.Translate(42182), "duplicate", "16x16/clip_copy.png", "32x32/clip_copy.png", DuplicateGroup));
            }
        }

        /// <summary>
        /// Turns the current group into a new, unsaved copy, provided the current record may be
        /// discarded. _isnew is set before the copy is assigned so the UserGroup setter treats it
        /// as new when locking nodes.
        /// </summary>
        private void DuplicateGroup(CommandParameter obj)
        {
            if (this.CanCloseRecord())
            {
                try
                {
                    _isnew = true;
                    var duplicateUserGroup = _userGroup.Clone();
                    // An empty description makes CanSaveUserGroup refuse to save until a new name
                    // is entered. Id 0 marks the copy as a record that does not yet exist.
                    duplicateUserGroup.Description = string.Empty;
                    duplicateUserGroup.Id = 0;
                    // The copy starts with no selected members, so saving it adds no users unless
                    // some are picked.
                    _selectedUsers.Clear();
                    UserGroup = duplicateUserGroup;
                    SetModel(_userGroup);
                    this.NewExtraFieldsRegistries();
                    RaisePropertyChanged("ListUsers");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion
        #region Destructors

        ~UserGroupViewModel()
        {
            this.ActivateCustomeNodeFilterRequest = null;
        }

        #endregion

        #region EntityViewModel

        public RalnoRa.Entities.UserGroupBE UserGroup
        {
            get { return _userGroup; }
            set
            {

                IsBeingEdited = false;
                // CheckModelEdition is only reached when the user holds some permission; value.Id
                // is read before the copy is made.
                if (Permission.Any)
                    CheckModelEdition(value.Id);

                _searchString = "";
                RaisePropertyChanged("SearchStringFind");
                // A serialize/deserialize round trip gives an independent copy, including the
                // Permissions dictionary.
                _userGroup = JsonConvert.DeserializeObject<UserGroupBE>(JsonConvert.SerializeObject(value));
                // Setting the list to null and then back, with a notification each time, forces
                // bindings to refresh even though the same list is reassigned.
                _listUsers = null;
                _selectedUsers.Clear();
                RaisePropertyChanged("ListUsers");
                _listUsers = GlobalVars.GlobalListEmployee;
                RaisePropertyChanged("ListUsers");

                RaisePropertyChanged("UserGroup");

                // A node whose key is in the group's dictionary becomes unchecked, and every other
                // node becomes checked. CheckNodes then runs over the result.
                buildTreeWithPermissions(TreeBuilder.Nodes, _userGroup.Permissions);
                TreeBuilder.CheckNodes(TreeBuilder.Nodes);

                // When the current user's group cannot be loaded, an empty dictionary is used, so
                // setEnablePermissionsUser enables every node.
                RalnoRa.Entities.UserGroupBE groupConfig = _presenter.GetUserGroup(_currentUser.GroupId);
                if (groupConfig != null)
                {
                    userActionConfigUser = groupConfig.Permissions;
                }
                else
                {
                    userActionConfigUser = new Dictionary<string, UserActionConfigBE>();
                }
                // Non-admins who edit another group, while belonging to a nonzero group, can only
                // change nodes their own group is not denied. If they edit their own group or have
                // GroupId 0, every node is disabled. For example, a user in group 2 editing group
                // 5 gets locked nodes for each key in group 2's dictionary.
                if ((!_currentUser.IsAdmin))
                {
                    if (UserGroup.Id != _currentUser.GroupId && _currentUser.GroupId != 0)
                    {
                        setEnablePermissionsUser(TreeBuilder.Nodes, userActionConfigUser);
                    }
                    else
                    {
                        setDisableAllPermissionsUser(TreeBuilder.Nodes);
                    }
                }

                _currentIndex = _presenter.GetUserGroupIndex(_userGroup);

                if (_isModel)
                {
                    _isModel = false;
                }

                // The base model is set only after the tree and the index are updated, and Title
                // is refreshed last because it reads _isnew and the description.
                base.SetModel(_userGroup);
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Saves the current group. A new group needs the ".new" action permission and an existing
        /// group needs ".edit"; in both cases non-admins with GroupId 0 are refused. After that
        /// come the validity checks, the confirmation prompt and the actual save.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                if (_isnew)
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(UserGroupViewModel).Name + ".new") || (_currentUser.GroupId == 0 && !_currentUser.IsAdmin))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }
                else
                {
                    if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(UserGroupViewModel).Name + ".edit") || (_currentUser.GroupId == 0 && !_currentUser.IsAdmin))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                        return;
                    }
                }

                if (!CanSaveUserGroup(true)) return;

                MessageResult mresult = MessageResult.None;

                // An ExtraData value of "onClose" marks a save triggered by closing the view. Any
                // failure while reading ExtraData leaves flow empty.
                string flow = string.Empty;
                try
                {
                    if (param != null && param.ExtraData != null)
                    {
                        flow = param.ExtraData.ToString();
                    }
                }
                catch
                {

                }

                // Asks for confirmation only when an existing group is updated, the user's
                // preference asks for it, and the save does not come from closing.
                if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && flow != "onClose")
                {
                    mresult = MessageDispatcher.Show(Language.Translate(32435), Language.Translate(32436), MessageButton.YesNo, MessageImage.Question);
                }
				
				if(flow == "onClose")
				{
                    mresult = MessageResult.Yes;
                }

                // Proceeds for new groups, confirmed updates, or when the preference is off. If
                // the user answers No, nothing is saved and no refresh is raised.
                if (_isnew || mresult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    FunctionResponse response = this.Validate(param);

                    if (response.Success)
                    {
                        // Permissions is rebuilt from the tree right before the presenter save, so
                        // it reflects the current check marks.
                        PrepareDictionaryPermissions();

                        if (_presenter.Save(_userGroup, _isnew))
                        {
                            OnResponseSuccess();

                            UpdateUserGroup();

                            this.SetModel(_userGroup);

                            // Once any saved permission key starts with "xdpos_", the global flag
                            // is set and persisted. This code never sets it back to false.
                            if (!GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups)
                            {
                                if (_userGroup.Permissions.Any(kvp => kvp.Key.StartsWith("xdpos_")))
                                {
                                    GlobalVars.GlobalXConfigBE.OtherConfigurations.PosUsesPermissionGroups = true;
                                    new ConfigProvider().Save(GlobalVars.GlobalXConfigBE.OtherConfigurations);
                                }
                            }

                            OnEntitySaved(_userGroup);

                            if (_isnew)
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32437) + " \"" + _userGroup.Description + "\" " + Language.Translate(32438));
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32437) + " \"" + _userGroup.Description + "\" " + Language.Translate(32439));
                            }

                            // _isnew is cleared only after the message, so the message can choose
                            // the new-versus-updated wording.
                            _isnew = false;
                            _selectedUsers.Clear();
                        }
                        else
                        {
                            OnResponseUnsuccess(response);
                        }
                    }
                    RaisePropertyChanged("ListUsers");
                    RaiseRefreshData();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears Permissions and refills it from the tree. It first captures the first key
        /// starting with "SensitiveData_Show", then puts that entry back if the rebuild produced
        /// none. FirstOrDefault on the dictionary returns a default pair whose Value is null when
        /// no entry exists, which is why the Value is checked.
        /// </summary>
        private void PrepareDictionaryPermissions()
        {
            var showSensitiveDataPermission = _userGroup.Permissions.FirstOrDefault(x => x.Key.StartsWith("SensitiveData_Show"));
            _userGroup.Permissions.Clear();

            SetDictionaryPermissions(TreeBuilder.Nodes);

            var showSensitiveDataPermissionNew = _userGroup.Permissions.FirstOrDefault(x => x.Key.StartsWith("SensitiveData_Show"));

            // The sensitive data permissions must be kept because they are not listed in the treeview
            if (showSensitiveDataPermission.Value != null && showSensitiveDataPermissionNew.Value == null)
            {
                _userGroup.Permissions.Add(showSensitiveDataPermission.Key, showSensitiveDataPermission.Value);
            }
        }

        /// <summary>
        /// Gathers every blocking reason, either an empty description or offline mode, into one
        /// message. A null group passes the description check.
        /// </summary>
        private bool CanSaveUserGroup(bool showMessage = true)
        {
            string reason = "";
            if (_userGroup != null && string.IsNullOrEmpty(_userGroup.Description))
            {
                reason += Language.Translate(32440) + "\n";
            }
            if (GlobalVars.IsOffline)
            {
                reason += Language.Translate(38543);
            }
            if (reason != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32301),
                                               reason);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// _isnew is set before assignment so the setter locks and unchecks nodes as it does for a
        /// new group.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            //Check if current object can be discarded
            if (this.CanCloseRecord())
            {
                try
                {
                    _isnew = true;
                    UserGroup = new RalnoRa.Entities.UserGroupBE();

                    this.SetModel(_userGroup);
                    this.NewExtraFieldsRegistries();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Deletes only after CanDeleteUserGroup passes. On success it removes extra-field
        /// registries, refreshes, clears the model and closes the view. If the presenter returns
        /// false, nothing changes.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (!CanDeleteUserGroup(true)) return;

                if (_presenter.Delete(_userGroup))
                {
                    //Delete extra fields registries
                    this.DeleteExtraFieldsRegistries();

                    this.RaiseRefreshData();
                    this.SetModel(null);

                    CloseView(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refuses deletion of an unsaved group, of the group the current user belongs to, and
        /// while offline. All applicable reasons are shown together.
        /// </summary>
        private bool CanDeleteUserGroup(bool showMessage = true)
        {
            string reason = "";
            if (_isnew)
            {
                reason += Language.Translate(32441) + "\n";
            }
            if (_userGroup != null && SystemSettings.CurrentUser.GroupId == _userGroup.Id)
            {
                reason += Language.Translate(32442) + "\n";
            }
            if (GlobalVars.IsOffline)
            {
                reason += Language.Translate(38543);
            }
            if (reason != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305),
                                             reason);
                }
                return false;
            }
            return true;
        }

        public override UserGroupBE Model
        {
            get { return _userGroup; }
        }

        public override PresenterBase<UserGroupBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(UserGroupBE); }
        }

        public override string Title
        {
            get
            {
                if (_userGroup != null)
                {
                    return RalnoRa.GC.Core.Utils.Utils.SetTitle(_isnew, Language.Translate(38396), Language.Translate(31121) + _userGroup.Description);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// A null parameter or an unknown action is always allowed. LastUserGroupIndex &gt;= 0
        /// means at least one group exists, and a new group enables all navigation. For example,
        /// with index 0 and last index 3, next and last are enabled while previous and first are
        /// not.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null) return true;

            switch (param.Action)
            {
                case "save":
                    return CanSaveUserGroup(false);
                case "delete":
                    return CanDeleteUserGroup(false);
                case "next":
                    return (_currentIndex < _presenter.LastUserGroupIndex && _presenter.LastUserGroupIndex >= 0) || _isnew;
                case "previous":
                    return (_currentIndex > 0 && _presenter.LastUserGroupIndex >= 0) || _isnew;
                case "first":
                    return (_currentIndex > 0 && _presenter.LastUserGroupIndex >= 0) || _isnew;
                case "last":
                    return (_currentIndex < _presenter.LastUserGroupIndex && _presenter.LastUserGroupIndex >= 0) || _isnew;

            }
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _userGroup; }
        }

        public UserBE CurrentUser
        {
            get { return _currentUser; }
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        /// <summary>
        /// Syncs group membership after a save. For example, if users A and B are in the group and
        /// SelectedUsers holds B and C, then B is removed from the temporary list, A gets GroupId
        /// 0, B and C get this group's Id, and A, B and C are each saved. Each saved user is looked
        /// up by Id in the global list to refresh its in-memory actions.
        /// </summary>
        private void UpdateUserGroup()
        {

            var userPresenter = new UserPresenter();
            List<UserBE> listUsersTmp = GlobalVars.GlobalListEmployee.FindAll(x => x.GroupId == UserGroup.Id);

            foreach (UserBE user in _selectedUsers)
            {
                user.GroupId = UserGroup.Id;
                int index = listUsersTmp.FindIndex(x => x.Id == user.Id);
                if (index > -1)
                {
                    listUsersTmp.RemoveAt(index);
                }
            }

            listUsersTmp.ForEach(x => x.GroupId = 0);
            listUsersTmp.AddRange(_selectedUsers);

            foreach (UserBE user in listUsersTmp)
            {
                userPresenter.Save(user, false);
                var index = GlobalVars.GlobalListEmployee.FindIndex(x => x.Id == user.Id);
                userPresenter.UpdateInMemoryUserActions(GlobalVars.GlobalListEmployee[index]);
            }

        }

        /// <summary>
        /// Walks the tree recursively, adding one entry per denied node. The first entry stored for
        /// a key wins, and later duplicates are skipped.
        /// </summary>
        public void SetDictionaryPermissions(ObservableCollection<Node> Nodes)
        {
            foreach (Node nodo in Nodes)
            {
                // Sensitive-data nodes that have a CommandId are stored whatever their check
                // state. A numeric CommandId above 1 is appended to the key, for example
                // "SensitiveData_Show_3", while 1 or a non-numeric id keeps the bare key.
                if (nodo.Key == "SensitiveData_Show" && nodo.CommandId != null)
                {
                    _userActionConfig = new UserActionConfigBE();
                    _userActionConfig.GroupId = UserGroup.Id;
                    _userActionConfig.ActionKey = nodo.Key;
                    int idb;
                    if (int.TryParse(nodo.CommandId, out idb))
                    {
                        if (idb > 1)
                            _userActionConfig.ActionKey = _userActionConfig.ActionKey + "_" + nodo.CommandId;
                    }
                    if (!_userGroup.Permissions.ContainsKey(_userActionConfig.ActionKey))
                    {
                        _userGroup.Permissions.Add(_userActionConfig.ActionKey, _userActionConfig);
                    }
                }
                else if (nodo.IsChecked == false)
                {
                    _userActionConfig = new UserActionConfigBE();
                    _userActionConfig.GroupId = UserGroup.Id;
                    _userActionConfig.ActionKey = nodo.Key;
                    if (!_userGroup.Permissions.ContainsKey(_userActionConfig.ActionKey))
                    {
                        _userGroup.Permissions.Add(_userActionConfig.ActionKey, _userActionConfig);
                    }
                }
                if (nodo.Children.Count != 0)
                {
                    SetDictionaryPermissions(nodo.Children);
                }
            }

        }

        /// <summary>
        /// Recursively checks every node that is unchecked; it does not touch enabled state.
        /// </summary>
        public void checkAllTree(ObservableCollection<Node> Nodes)
        {
            foreach (Node nodo in Nodes)
            {
                if (nodo.IsChecked == false)
                    nodo.SetIsChecked(true);

                if (nodo.Children.Count != 0)
                {
                    checkAllTree(nodo.Children);
                }
            }
        }

        public List<UserBE> ListUsers
        {
            get
            {
                return _listUsers;
            }
        }

        public ObservableCollection<UserBE> SelectedUsers
        {
            get { return _selectedUsers; }
            set { _selectedUsers = value; }

        }

        public RalnoRa.GC.Core.Utils.TreeBuilder TreeBuilder
        {
            get
            {
                return _treeBuilder;
            }
            set
            {
                _treeBuilder = value;
            }
        }

        public string SearchStringFind
        {
            get { return _searchString; }
            set
            {
                _searchString = value;

                if (this.ActivateCustomeNodeFilterRequest != null)
                    this.ActivateCustomeNodeFilterRequest(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sensitive-data nodes are skipped here, but their children are still visited.
        /// </summary>
        private void buildTreeWithPermissions(ObservableCollection<RalnoRa.GC.Core.Utils.Node> Nodes, Dictionary<string, UserActionConfigBE> userActionConfigGroup)
        {
            foreach (RalnoRa.GC.Core.Utils.Node nodo in Nodes)
            {
                // A sensitive data is attached to an actual permission. We don't want to display this key within the tree because it is not an actual permission
                if (!nodo.Key.StartsWith("SensitiveData_Show"))
                {
                    if (userActionConfigGroup.ContainsKey(nodo.Key))
                    {
                        nodo.SetIsChecked(false);
                    }
                    else
                    {
                        nodo.SetIsChecked(true);
                    }
                }

                if (nodo.Children.Count != 0)
                {
                    buildTreeWithPermissions(nodo.Children, userActionConfigGroup);
                }
            }

        }

        /// <summary>
        /// Nodes whose key is denied to the current user's group become disabled, and for a new
        /// group they are also unchecked. All other nodes are enabled. A null dictionary enables
        /// every node.
        /// </summary>
        private void setEnablePermissionsUser(ObservableCollection<RalnoRa.GC.Core.Utils.Node> Nodes, Dictionary<string, UserActionConfigBE> userActionConfigUser)
        {
            foreach (RalnoRa.GC.Core.Utils.Node nodo in Nodes)
            {
                if (userActionConfigUser != null && userActionConfigUser.ContainsKey(nodo.Key))
                {
                    nodo.IsEnable = false;
                    if (_isnew)
                    {
                        nodo.SetIsChecked(false);
                    }
                }
                else
                {
                    nodo.IsEnable = true;
                }

                if (nodo.Children.Count != 0)
                {
                    setEnablePermissionsUser(nodo.Children, userActionConfigUser);
                }
            }

        }

        private void setDisableAllPermissionsUser(ObservableCollection<Node> Nodes)
        {
            foreach (RalnoRa.GC.Core.Utils.Node nodo in Nodes)
            {
                nodo.IsEnable = false;
                if (nodo.Children.Count != 0)
                {
                    setDisableAllPermissionsUser(nodo.Children);
                }
            }

        }

        #endregion

        #region Methods

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        
        /// <summary>
        /// Casting a non-string KeyId, or a null _userGroup, throws, and the catch turns that into
        /// false. Otherwise it matches ids as strings and requires a saved group and some
        /// permission.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string newid = (string)KeyId;
                string strid = this._userGroup.Id.ToString();
                return this._userGroup != null && !this._isnew && strid == newid && Permission.Any;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a single empty key while no model is loaded.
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
        #endregion

        #region INavigable members

        /// <summary>
        /// Each navigation step clears _isnew before loading, so the setter does not treat the
        /// loaded group as new, and it clears the selection afterwards.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.LastUserGroupIndex >= 0)
            {
                _isnew = false;
                _currentIndex = 0;
                this.UserGroup = _presenter.Get(_currentIndex);
                _selectedUsers.Clear();
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastUserGroupIndex >= 0)
            {
                _isnew = false;
                _currentIndex = _presenter.LastUserGroupIndex;
                this.UserGroup = _presenter.Get(_currentIndex);
                _selectedUsers.Clear();
            }
        }

        /// <summary>
        /// At the last index, or when no groups exist, NavigateNext wraps to NavigateFirst, which
        /// does nothing if the list is empty.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastUserGroupIndex >= 0 && _currentIndex < _presenter.LastUserGroupIndex)
            {
                _isnew = false;
                _currentIndex++;
                this.UserGroup = _presenter.Get(_currentIndex);
                _selectedUsers.Clear();
            }
            else
            {
                this.NavigateFirst();
            }
        }

        /// <summary>
        /// At index 0, NavigatePrevious wraps to the last group.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastUserGroupIndex >= 0 && _currentIndex > 0)
            {
                _isnew = false;
                _currentIndex--;
                this.UserGroup = _presenter.Get(_currentIndex);
                _selectedUsers.Clear();
            }
            else
            {
                this.NavigateLast();
            }
        }

        #endregion

        #region Entity Model members

        public override bool IsNew
        {
            get
            {
                return _isnew;
            }
            protected set
            {
                _isnew = value;
            }
        }

        public override bool AllowEntityModel
        {
            get
            {
                return true;
            }
        }



        /// <summary>
        /// Ignores any model that is not a UserGroupBE. The flag is stored after loading so that
        /// the setter's reset does not clear it.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is UserGroupBE)
            {
                UserGroup = (UserGroupBE)model;
                _isModel = isEntityModel;
            }
        }
        #endregion
    }
}
