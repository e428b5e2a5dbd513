/*
 * Lets the user pick a security group, edit its member list and its tree of permitted actions, and
 * write both back to the database. The constructor loads every group, selects the given or first
 * one, builds three columns (groups grid, users grid, permission checkbox tree) and calls
 * RefreshData, which reloads the tree and members for the selected group. Permissions are stored
 * in reverse: the group's config rows list the actions it is denied, so an unticked node is saved
 * as a row and a ticked one as none, and a sensitive-data level is encoded in an extra key. Edits
 * live only in memory, flagged by _isChanged, until SaveCurrentGroup runs from OK or after
 * VerifySaveChanges asks before a group switch, a group edit or exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;
using HollyLibrary;

namespace XRest
{
    public class UserGroupUI : CommonFormUI
    {
        UserProvider _userProvider;
        UserGroupProvider _userGroupProvider;
        UserActionsConfigProvider _userActionsConfigProvider;
        /// <summary>
        /// Group whose permissions and members are shown; null leaves the tree and users grid
        /// empty.
        /// </summary>
        UserGroupBE _currentUserGroup;
        DataGridList<UserGroupBE> dataGridGroups;
        List<UserGroupBE> _groupList = null;
        DataGridList<UserBE> dataGridUsers;
        /// <summary>
        /// Members shown for the current group; replaced wholesale by the users picker and written
        /// back by UpdateUser.
        /// </summary>
        List<UserBE> _userList = null;

        /// <summary>
        /// Config rows of the current group keyed by action key; a key present here means that
        /// action is denied, plus an optional "SensitiveData_Show_&lt;level&gt;" entry.
        /// </summary>
        Dictionary<string, UserActionConfigBE> _dictionaryConfig = null;
        /// <summary>
        /// Maps each node in the permission tree back to its action id, so handlers and the save
        /// pass can tell which action a node stands for.
        /// </summary>
        Dictionary<HTreeNode, string> _dictionaryCurrent = null;

        HTreeView treePermissions = null;

        HBox mainHBox;
        XDctrButtonWT buttonNewGroup;
        XDctrButtonWT buttonChangeGroup;
        XDctrButtonWT buttonUsers;

        /// <summary>
        /// Sensitive-data level to save with a ticked SensitiveData_Show node; loaded from the
        /// stored key or set by the level dialog.
        /// </summary>
        private int _currentRGPDLevel = 0;
        /// <summary>
        /// Set by any tree cursor move or user selection and cleared by RefreshData; drives the
        /// save prompt in VerifySaveChanges.
        /// </summary>
        private bool _isChanged = false;

        public UserGroupUI(Gtk.Window parent, UserGroupBE userGroup = null) : base(parent, 800, 600, "XRest.UserGroupUI", Language.Translate(39182))//Security groups and user permissions
        {
            _currentUserGroup = userGroup;
            Initialize(FormType.OkCancelForm, true);
            InitializeData();

            // Without a group passed in, the first loaded group is preselected so the form opens
            // with data.
            if (_currentUserGroup == null && _groupList != null && _groupList.Count > 0)
            {
                _currentUserGroup = _groupList[0];
            }


            // MyBuild must run before RefreshData, which clears and fills treePermissions and
            // dataGridUsers created there.
            MyBuild();
            RefreshData();
        }

        public void InitializeData()
        {
            _userProvider = new UserProvider();
            _userGroupProvider = new UserGroupProvider();
            _userActionsConfigProvider = new UserActionsConfigProvider();
            // The list object given to the groups grid; RefreshGroups replaces it after an add or
            // edit.
            _groupList = _userGroupProvider.GetAll();
            _userList = new List<UserBE>();
        }

        public void MyBuild()
        {
            mainHBox = new HBox();

            BuildGroups();
            BuildUsers();
            BuildPermissions();

            Content.PackStart(mainHBox, true, true, 0);
            BuildButtons();
        }

        public void BuildGroups()
        {
            VBox content = new VBox();
            content.PackStart(GetNewLabel(Language.Translate(30009), -1, 0.5f, true, SkinUtilsUI.Font.FontSize.H2), false, false, 6);//Groups of users
            dataGridGroups = new DataGridList<UserGroupBE>(_groupList, Language.Translate(14189) + ",Description,left,100");//Name
            content.PackStart(dataGridGroups, true, true, 6);
            mainHBox.PackStart(content, false, false, 6);

            // Selecting a row switches the current group, see TreeView_CursorChanged.
            dataGridGroups.TreeView.CursorChanged += TreeView_CursorChanged;
        }

        public void BuildUsers()
        {
            VBox content = new VBox();
            content.PackStart(GetNewLabel(Language.Translate(30008), -1, 0.5f, true, SkinUtilsUI.Font.FontSize.H2), false, false, 6);
            // Bound to an empty list at first; RefreshData and the users button swap in the real
            // members later.
            dataGridUsers = new DataGridList<UserBE>(_userList, "Id,Id,left,50", Language.Translate(2501) + ",Name,left,100");//User //Name
            content.PackStart(dataGridUsers, true, true, 6);
            mainHBox.PackStart(content, false, false, 6);
        }

        public void BuildPermissions()
        {
            VBox content = new VBox();
            content.PackStart(GetNewLabel(Language.Translate(4322), -1, 0.5f, true, SkinUtilsUI.Font.FontSize.H2), false, false, 6);//Permission/Actions

            var scrolledwindow = new ScrolledWindow();
            treePermissions = new HTreeView()
            {
                NodeIconVisible = true,
                IsCheckBoxTree = true,
                Editable = false,
                ShowExpanders = true,
            };
            // Any cursor move in the tree counts as a change, since checkbox toggles are not
            // tracked separately here.
            treePermissions.CursorChanged += TreePermissions_CursorChanged;

            scrolledwindow.Add(treePermissions);


            content.PackStart(scrolledwindow, true, true, 6);
            mainHBox.PackStart(content, true, true, 6);
        }

        void TreePermissions_CursorChanged(object sender, EventArgs e)
        {
            _isChanged = true;

            HTreeNode _currentNode = (sender as HTreeView).SelectedNode;

            // Only the sensitive-data node gets extra handling: a level dialog whose result
            // decides its tick and icon.
            if (_dictionaryCurrent[_currentNode].Equals("SensitiveData_Show"))
            {
                int _initialValue = 0;

                // The dialog starts from the level stored for the group, not from
                // _currentRGPDLevel, so a level picked earlier in this session and not yet saved
                // is not shown again. A key "SensitiveData_Show_2" splits into three parts and
                // gives 2.
                foreach (var itemConfig in _dictionaryConfig)
                {
                    if (itemConfig.Key.Contains("SensitiveData_Show_"))
                    {
                        string[] aux = itemConfig.Key.Split(Convert.ToChar("_"));

                        if (aux.Length == 3)
                        {
                            _initialValue = Convert.ToInt32(aux[2]);
                        }
                    }
                }

                SensitiveDataLevelSelectionWT _window = new SensitiveDataLevelSelectionWT(this, _initialValue);
                _window.Run();

                _currentRGPDLevel = _window.LevelStatus;


                // Level 0 unticks the node and clears its icon, so on save it becomes a denied row
                // with no level row.
                _currentNode.Checked = (_currentRGPDLevel == 0) ? false : true;

                _currentNode.Icon = (_currentRGPDLevel == 0) ? null : SensitiveDataWT.GetPixbuf(_currentRGPDLevel);
            }
        }

        public void BuildButtons()
        {
            buttonNewGroup = new XDctrButtonWT(ButtonType.Add);
            buttonNewGroup.Text = Language.Translate(38396);//New groups
            buttonNewGroup.Clicked += delegate (XDctrButtonWT btn)
            {
                // With no group given the edit window creates a new group; the third argument
                // tells it whether any users are listed.
                UserGroupEditUI win = new UserGroupEditUI(this, null, _userList != null && _userList.Count > 0);

                win.Destroyed += delegate (object sender, EventArgs e)
                {
                    // Runs after the edit window closes: offers to save pending edits of the
                    // current group, then reloads all groups, which also clears the selection.
                    VerifySaveChanges();
                    RefreshGroups();
                };
                win.Modal = true;
                win.ShowAll();
            };
            ContentButtons.PackStart(buttonNewGroup, false, false, 6);


            buttonChangeGroup = new XDctrButtonWT(ButtonType.Edit);
            buttonChangeGroup.Text = Language.Translate(39183);//Change group
            buttonChangeGroup.Clicked += delegate (XDctrButtonWT btn)
            {
                if (_currentUserGroup == null)
                    return;

                UserGroupEditUI win = new UserGroupEditUI(this, _currentUserGroup, true);

                win.Destroyed += delegate (object sender, EventArgs e)
                {
                    VerifySaveChanges();
                    RefreshGroups();
                };
                win.Modal = true;
                win.ShowAll();
            };
            ContentButtons.PackStart(buttonChangeGroup, false, false, 6);

            buttonUsers = new XDctrButtonWT(ButtonType.Users);
            buttonUsers.Text = Language.Translate(30008);//Users
            buttonUsers.Clicked += delegate (XDctrButtonWT btn)
            {
                // Shows every user with multi-select; the result replaces the member list only in
                // memory, and nothing is written until the group is saved.
                QuickListSearchUI<UserBE> _QuickListSearchUI = new QuickListSearchUI<UserBE>(this, _userProvider.GetAll(), QuickSearchTypes.UsersMultiSelect);
                _QuickListSearchUI.Run();

                if (_QuickListSearchUI.Canceled)
                    return;

                _userList = _QuickListSearchUI.GetSelectedList();
                dataGridUsers.ModifyList(_userList);
                dataGridUsers.ReConnectData();

                _isChanged = true;
            };
            ContentButtons.PackStart(buttonUsers, false, false, 6);
        }

        public void RefreshGroups()
        {
            // Clearing the group makes the following RefreshData show an empty tree and no users
            // until a row is picked again.
            _currentUserGroup = null;
            _groupList = _userGroupProvider.GetAll();
            dataGridGroups.ModifyList(_groupList);
            dataGridGroups.ReConnectData();

            RefreshData();
        }

        public void RefreshData()
        {

            // Resets all per-group state first, so with no current group the form ends up empty.
            treePermissions.Nodes.Clear();
            _currentRGPDLevel = 0;
            _dictionaryConfig = new Dictionary<string, UserActionConfigBE>();
            _userList = new List<UserBE>();
            dataGridUsers.ModifyList(_userList);
            dataGridUsers.ReConnectData();

            if (_currentUserGroup != null)
            {
                // Must be loaded before AddPermission, which reads it to decide each node's tick
                // and the stored sensitive-data level.
                _dictionaryConfig = _userActionsConfigProvider.GetUserActionConfigGroup(_currentUserGroup.Id);


                // Builds the whole tree from one root action; SaveCurrentGroup later walks from
                // Nodes[0], this root.
                AddPermission(GlobalVars.GlobalXDPosActions, null);
                treePermissions.ExpandAll();

                // Members are found by filtering all users on GroupId rather than by a group
                // query.
                _userList = _userProvider.GetAll().Where(o => o.GroupId == _currentUserGroup.Id).ToList();

                if(_userList == null)
                {
                    _userList = new List<UserBE>();
                }

                dataGridUsers.ModifyList(_userList);
                dataGridUsers.ReConnectData();
            }

            // The tree and grid were just rebuilt from storage, so nothing is pending.
            _isChanged = false;
        }

        public void AddPermission(UserActionBE action, HTreeNode parentNode)
        {
            // Ticked means allowed: a node is ticked only when the group has no config row for its
            // action.
            bool _isChecked = !_dictionaryConfig.ContainsKey(action.Id);

            HTreeNode _mainNode = new HTreeNode(action.Description, _isChecked);

            // If several level keys exist, the last one enumerated sets both the icon and
            // _currentRGPDLevel.
            if (action.Id.Equals("SensitiveData_Show"))
            {
                foreach (var itemConfig in _dictionaryConfig)
                {
                    if (itemConfig.Key.Contains("SensitiveData_Show_"))
                    {
                        string[] aux = itemConfig.Key.Split(Convert.ToChar("_"));

                        if (aux.Length == 3)
                        {
                            _mainNode.Icon = (Convert.ToInt32(aux[2]) == 0) ? null : SensitiveDataWT.GetPixbuf(Convert.ToInt32(aux[2]));
                            _currentRGPDLevel = Convert.ToInt32(aux[2]);

                        }
                    }
                }
            }



            if (parentNode != null)
            {
                parentNode.Nodes.Add(_mainNode);
            }
            else
            {
                treePermissions.Nodes.Add(_mainNode);

                // The map is created when the root node is added, before the root's own entry
                // below, so each rebuild starts from a fresh map.
                _dictionaryCurrent = new Dictionary<HTreeNode, string>();
            }

            _dictionaryCurrent.Add(_mainNode, action.Id);

            // Depth-first recursion: each child is added under this node with the same rules.
            if (action.ChildActions != null && action.ChildActions.Count > 0)
            {
                for (int i = 0; i < action.ChildActions.Count; i++)
                {
                    AddPermission(action.ChildActions[i], _mainNode);
                }
            }

        }

        private void SaveCurrentGroup()
        {
            if (_currentUserGroup == null)
                return;

            // Clears the group's stored rows in these key families so the tree walk below can
            // write the full current state; rows with other keys are kept.
            Db.CurrentDatabase.ExecuteCommand(string.Format("delete from usersactionsconfig where actionkey like 'xdpos%' and groupid = {0}", _currentUserGroup.Id));
            Db.CurrentDatabase.ExecuteCommand(string.Format("delete from usersactionsconfig where actionkey like 'SensitiveData%' and groupid = {0}", _currentUserGroup.Id));

            // Scheduler rows are cleared only when running as XRest.
            if (SolroMex.XDProgram == RalnoRa.License.XDProg.XRest)
            {
                Db.CurrentDatabase.ExecuteCommand(string.Format("delete from usersactionsconfig where actionkey like 'Scheduler%' and groupid = {0}", _currentUserGroup.Id));
            }


            SaveActionIfRequired(treePermissions.Nodes[0]);

            // Members are saved after the permissions and use the same current group.
            UpdateUser();
        }

        /// <summary>
        /// Recursive, depth-first from the root: each unticked node saves one denied row with its
        /// action id as key. A ticked SensitiveData_Show node with level 3 saves
        /// "SensitiveData_Show_3".
        /// </summary>
        private void SaveActionIfRequired(HTreeNode node)
        {
            // A ticked sensitive-data node stores an extra row whose key carries the level, taken
            // from _currentRGPDLevel as loaded for the group or last set by the level dialog.
            if (_dictionaryCurrent[node].Equals("SensitiveData_Show") && node.Checked)
            {
                UserActionConfigBE userAction = new UserActionConfigBE();
                userAction.ActionId = 0;
                userAction.ActionKey = "SensitiveData_Show_" + _currentRGPDLevel;
                userAction.GroupId = _currentUserGroup.Id;

                DataOperationsManager.Save<UserActionConfigBE>(_userActionsConfigProvider, userAction, true);
            }



            // Runs for every node, so an unticked SensitiveData_Show saves only its plain key.
            if (!node.Checked)
            {
                UserActionConfigBE userAction = new UserActionConfigBE();
                userAction.ActionId = 0;
                userAction.ActionKey = _dictionaryCurrent[node];
                userAction.GroupId = _currentUserGroup.Id;

                DataOperationsManager.Save<UserActionConfigBE>(_userActionsConfigProvider, userAction, true);
            }

            if (node.Nodes != null && node.Nodes.Count > 0)
            {
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    SaveActionIfRequired(node.Nodes[i]);
                }
            }
        }

        private void TreeView_CursorChanged(object sender, EventArgs e)
        {
            // Must come before the selection is read: the prompt and any save apply to the group
            // being left, not the one just clicked.
            VerifySaveChanges();
            _currentUserGroup = dataGridGroups.GetSelectedDocument();
            RefreshData();
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            // OK saves the current group without asking, even when nothing changed.
            SaveCurrentGroup();
            Destroy();
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            VerifySaveChanges();
            Destroy();
        }

        public override void Destroy()
        {
            // Reloads the shared user list on close so other screens see the group changes.
            GlobalVars.GlobalListEmployee = new RalnoRa.Data.UserProvider().GetAll();

            base.Destroy();
        }

        void VerifySaveChanges()
        {
            // Asks only when there are edits and a group is selected; answering No drops the edits
            // at the next refresh.
            if (_isChanged && _currentUserGroup != null && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, string.Format(Language.Translate(39184), _currentUserGroup.Description)) == MessageDG.MessageResponse.Yes)
            {
                SaveCurrentGroup();
            }
        }

        private void UpdateUser()
        {
            // Users the shared list holds in this group before the save; whoever of them is not in
            // _userList gets removed below.
            List<UserBE> _list = GlobalVars.GlobalListEmployee.FindAll((x) => x.GroupId == _currentUserGroup.Id);

            foreach (var user in _userList)
            {
                user.GroupId = _currentUserGroup.Id;

                int _index = _list.FindIndex(x => x.Id == user.Id);

                if (_index > -1)
                {
                    _list.RemoveAt(_index);
                }
            }

            // Example: the group held users 1, 2 and 3 and the list now has 2 and 4; 1 and 3 get
            // GroupId 0, 2 and 4 get this group, and all four are saved.
            _list.ForEach(x => x.GroupId = 0);

            _list.AddRange(_userList);
            foreach (var user in _list)
            {
                DataOperationsManager.Save(_userProvider, user, false);
            }
        }
    }
}
