/*
 * Edits one Script entity at a time and drives its new, edit, save, delete, test and execute
 * actions through a ScriptPresenter. It also keeps the script's user-group permissions, which are
 * stored through AssetsGroupsPermissionsProvider under the script id as a string. The bound
 * properties read and write `_model` directly, so every place that replaces `_model` (NewEntity,
 * EditEntity, SetScriptFile) follows with RaiseProperties. `_isNew` decides which permission key a
 * save needs, whether a confirmation is asked, and what is passed to the presenter's Save. The
 * constructor ends by calling NewEntity, so a template model exists from construction on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bound fields get their validation text from the string indexer
    /// and the Error property.
    /// </summary>
    public class ScriptViewModel : EntityViewModel<Script>, IDataErrorInfo
    {
        private Script _model;
        /// <summary>
        /// Holds the groups written on save when ScriptPermissionType is UserGroups; it is reloaded
        /// from the provider each time the model is replaced.
        /// </summary>
        private List<UserGroupBE> _savedPermissionGroups = new List<UserGroupBE>();
        /// <summary>
        /// Built lazily by EntityListExtraMenu and then reused for later reads.
        /// </summary>
        private MenuGroups _entityListExtraMenu;
        private Presenter.ScriptPresenter _presenter;
        private DelegateCommand<CommandParameter> _permissionTypeSelected;
        /// <summary>
        /// True from NewEntity until the first successful save; EditEntity sets it false, and
        /// UpdateModel restores it after editing.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Raised after NewEntity or SetScriptFile swaps the script text, so the view can rebuild
        /// its folding.
        /// </summary>
        public EventHandler<EventArgs> RefreshFoldingManagerRequest;
        /// <summary>
        /// The open-file button only raises this event, and reading a file is left to the
        /// subscriber.
        /// </summary>
        public EventHandler OpenScript;
        public ScriptViewModel()
        {
            // Puts the open-file button at index 1 of the first group on the first menu tab.
            _presenter = new Presenter.ScriptPresenter();
            ((MenuGroup)Menu.Items[0].Items[0]).Items.Insert(1, CreateMenuButton("openScriptFile", Language.Translate(36509), "scriptFile",
                                                "16x16/folder_open.png", "32x32/folder_open.png", OpenScriptFile));

            // Appends a separate group with test and execute buttons to the first tab; both act on
            // the current model.
            MenuGroup testGroup = new MenuGroup("testGroup", Language.Translate(36510));
            testGroup.Items.Add(CreateMenuButton("testScript", Language.Translate(36511), "scriptCheck", "16x16/query-check.png", "32x32/query-check.png", TestScript));
            testGroup.Items.Add(CreateMenuButton("executeScript", Language.Translate(36512), "scriptExecute", "16x16/query-execute.png", "32x32/query-execute.png", ExecuteScript));
            Menu.Items[0].Items.Add(testGroup);

            _permissionTypeSelected = new DelegateCommand<CommandParameter>("permissionTypeSelected", OnPermissionTypeSelected);

            // Creates the template model, so the bindings have a target before any EditEntity
            // call.
            NewEntity(null);
        }


        /// <summary>
        /// The finalizer drops the command and both event delegates.
        /// </summary>
        ~ScriptViewModel()
        {
            _permissionTypeSelected = null;
            RefreshFoldingManagerRequest = null;
            OpenScript = null;
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        public void EditEntity(Script data)
        {
            _model = data;
            // Loads the stored groups for this script, keyed by the id's string form.
            SavedPermissionGroups = Data.AssetsGroupsPermissionsProvider.GetGroups(_model.Id.ToString());
            _isNew = false;
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            // The permission key is the class name plus ".new" or ".edit", e.g.
            // "ScriptViewModel.edit" when saving an existing script.
            bool allow = true;

            if (_isNew)
                allow = SystemSettings.CurrentUser.CheckActionPermission(typeof(ScriptViewModel).Name + ".new");
            else
                allow = SystemSettings.CurrentUser.CheckActionPermission(typeof(ScriptViewModel).Name + ".edit");

            if (allow)
            {
                // An empty result means Name, Description and ScriptData are all filled in.
                string mandatory = CanSave();
                if (string.IsNullOrEmpty(mandatory))
                {
                    MessageResult res = MessageResult.None;
                    string extraData = string.Empty;

                    // Any exception while reading ExtraData leaves extraData empty, so the save
                    // goes on as a normal save.
                    try
                    {
                        if (param != null && param.ExtraData != null)
                            extraData = param.ExtraData.ToString();
                    }
                    catch { }

                    // A confirmation is only asked for an existing script when the user preference
                    // is on and the save does not come from closing the view.
                    if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extraData != "onClose")
                        res = MessageDispatcher.Show(Language.Translate(36513), Language.Translate(36514), MessageButton.YesNo, MessageImage.Question);

                    // A save triggered on close counts as already confirmed.
                    if (extraData == "onClose")
                        res = MessageResult.Yes;

                    // Validate runs before the decision below, whether or not the save then goes
                    // ahead.
                    var response = Validate(param);

                    // Example: editing with the preference on and the user answering No leaves res
                    // at No, so all three conditions fail and nothing is saved or shown.
                    if (_isNew || res == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                    {
                        //Save Script
                        if (response.Success && _presenter.Save(_model, _isNew))
                        {
                            // From here on the script counts as existing, so the next save needs
                            // the ".edit" permission.
                            _isNew = false;
                            OnResponseSuccess();
                            //Save Permission Group
                            if (ScriptPermissionType == PermissionTypes.UserGroups)
                            {
                                // The stored rows are deleted and then rewritten from the list; an
                                // empty list first gets the current user's group, so at least one
                                // row is written.
                                RalnoRa.Data.AssetsGroupsPermissionsProvider.Delete(_model.Id.ToString());

                                if (SavedPermissionGroups == null)
                                    SavedPermissionGroups = new List<UserGroupBE>();

                                if (SavedPermissionGroups.Count == 0)
                                    SavedPermissionGroups.Add(new UserGroupBE() { Id = SystemSettings.CurrentUser.GroupId });

                                for (int g = 0; g < SavedPermissionGroups.Count; g++)
                                    RalnoRa.Data.AssetsGroupsPermissionsProvider.Save(_model.Id.ToString(), SavedPermissionGroups[g].Id);
                            }
                            else
                                RalnoRa.Data.AssetsGroupsPermissionsProvider.Delete(_model.Id.ToString());

                            // Notifies the main window that the "ScriptsGroup" menu changed, then
                            // refreshes the data and reports success.
                            MainWindowViewModel.OnMenuChanged(this, "ScriptsGroup", null);
                            RaiseRefreshData();
                            MessageDispatcher.ViewMessage(Language.Translate(36515), Language.Translate(36516));
                            OnEntitySaved(_model);
                        }
                        else if (!response.Success)
                        {
                            // Runs only on a validation failure; the message comes from the
                            // response.
                            OnResponseUnsuccess(response);
                        }
                    }
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36517), mandatory);
            }
            else
            {
                if (_isNew)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36518), Language.Translate(36519));
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36518), Language.Translate(36519));
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            _isNew = true;
            _model = new Script();
            _model.UserId = SystemSettings.CurrentUser.Id;
            // Default text: a static Execute(ScriptHost host) method inside class Script that
            // shows a message.
            _model.ScriptData = "using System;\nusing System.IO;\n\nnamespace ScriptSample\n{\n" +
                                       "       public class Script\n       {\n" +
                                       "               public static void Execute(ScriptHost host)\n               {\n" +
                                       "                       MessageDispatcher.Show(\"Hello World\");\n               }\n" +
                                       "       }\n}";
            // Group lookup uses the id of the freshly constructed Script.
            SavedPermissionGroups = Data.AssetsGroupsPermissionsProvider.GetGroups(_model.Id.ToString());
            RaiseProperties();
            if (RefreshFoldingManagerRequest != null)
                RefreshFoldingManagerRequest(this, null);

            // Also resets the extra-field registries for the new record.
            NewExtraFieldsRegistries();
        }

        public override void DeleteEntity(CommandParameter param)
        {
            // Needs the ".delete" permission; on a successful delete, extra fields are removed,
            // the list refreshed and the view closed, and if the presenter returns false nothing
            // else happens.
            if (SystemSettings.CurrentUser.CheckActionPermission(typeof(ScriptViewModel).Name + ".delete"))
            {
                if (_presenter.Delete(_model))
                {
                    DeleteExtraFieldsRegistries();
                    RaiseRefreshData();
                    CloseView(null);
                }
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36518), Language.Translate(36520));
        }

        public override string Title
        {
            get { return Language.Translate(45097); }
        }

        public override Script Model { get { return _model; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override MenuGroups EntityListExtraMenu
        {
            get
            {
                // The menu is built only on the first read.
                if (_entityListExtraMenu == null)
                {
                    _entityListExtraMenu = new MenuGroups();
                    MenuGroup executeGroup = new MenuGroup("ExecuteGroup", Language.Translate(30362));
                    executeGroup.InsertOrder = 1;

                    // The caption includes the shortcut text, so the button and its key binding
                    // are read from the same WindowTypes.Listing entry.
                    string name = Language.Translate(36512) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Listing, "executeButton");
                    executeGroup.Items.Add(CreateMenuButton("executeButton", name, "scriptExecute", "16x16/query-execute.png", "32x32/query-execute.png", ExecuteScriptFromList));
                    // The command registered for this view gets the same Listing shortcut keys
                    // that were used for the caption.
                    CommandBroker.Command("executeButton", ViewId).ActionKeys = GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.Listing, "executeButton");

                    _entityListExtraMenu.Items.Add(executeGroup);
                }

                return _entityListExtraMenu;
            }
        }

        #region Properties

        public override Type ModelType
        {
            get { return typeof(Script); }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override PresenterBase<Script> Presenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _model; }
        }

        public string Name
        {
            get { return _model.Name; }
            set
            {
                _model.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Description
        {
            get { return _model.Description; }
            set
            {
                _model.Description = value;
                RaisePropertyChanged("Description");
            }
        }

        public bool AddToRibbon
        {
            get { return _model.AddToRibbon; }
            set
            {
                _model.AddToRibbon = value;
                RaisePropertyChanged("AddToRibbon");
            }
        }

        public string ScriptData
        {
            get { return _model.ScriptData; }
            set
            {
                _model.ScriptData = value;
                RaisePropertyChanged("ScriptData");
            }
        }

        #endregion

        /// <summary>
        /// Notifies the four bound fields after a model swap; SavedPermissionGroups raises its own
        /// change through its setter.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("Name");
            RaisePropertyChanged("Description");
            RaisePropertyChanged("ScriptData");
            RaisePropertyChanged("ScriptPermissionType");
        }

        /// <summary>
        /// ExtraData can be a Script or a list view model whose selected entity is used; without a
        /// script or with empty text, a warning is shown instead.
        /// </summary>
        private void ExecuteScriptFromList(CommandParameter param)
        {
            Script script = param.ExtraData as Script;
            if (script == null)
            {
                var cvm = param.ExtraData as EntityListViewModel;
                if (cvm != null)
                    script = cvm.SelectedEntity as Script;
            }

            if (script != null && !string.IsNullOrEmpty(script.ScriptData))
            {
                _presenter.ExecuteScript(script);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42653), Language.Translate(42769));
            }
        }

        private void ExecuteScript(CommandParameter param)
        {
            // Runs the current model as it stands, with no check on empty text.
            _presenter.ExecuteScript(_model);
        }

        private void OpenScriptFile(CommandParameter obj)
        {
            if (OpenScript != null)
                OpenScript(this, new EventArgs());
        }

        /// <summary>
        /// The presenter returns "OK" on success, and any other text is shown after the failure
        /// message.
        /// </summary>
        private void TestScriptFromList(CommandParameter param)
        {
            string result = _presenter.TestScript(param.ExtraData as Script);
            if (result == "OK")
            {
                MessageDispatcher.ViewMessage(Language.Translate(36521), Language.Translate(36522));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36521),
                                          Language.Translate(36523) + "\n" + result);
            }
        }

        private void TestScript(CommandParameter param)
        {
            // Same result handling as TestScriptFromList, applied to the model being edited.
            string result = _presenter.TestScript(_model);
            if (result == "OK")
            {
                MessageDispatcher.ViewMessage(Language.Translate(36521), Language.Translate(36522));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36521),
                                          Language.Translate(36523) + "\n" + result);
            }
        }

        /// <summary>
        /// Replaces the model with one built from file lines. Name and Description both take the
        /// title, and `_isNew` is not changed here.
        /// </summary>
        public void SetScriptFile(string title, string[] data)
        {
            _model = new Script();
            _model.UserId = SystemSettings.CurrentUser.Id;
            _model.Name = title;
            _model.Description = title;
            _model.ScriptData = "";
            // Each line gets a trailing "\n", e.g. ["a","b"] gives "a\nb\n".
            for (int i = 0; i < data.Length; i++)
                _model.ScriptData += data[i] + "\n";

            SavedPermissionGroups = Data.AssetsGroupsPermissionsProvider.GetGroups(_model.Id.ToString());
            RaiseProperties();
            if (RefreshFoldingManagerRequest != null)
                RefreshFoldingManagerRequest(this, null);
        }

        /// <summary>
        /// Gathers one translated line per missing field, e.g. a missing Name and ScriptData give
        /// two lines, each ending in "\n".
        /// </summary>
        private string CanSave()
        {
            string mandatory = string.Empty;

            if (string.IsNullOrEmpty(Model.Name))
                mandatory += Language.Translate(36524) + "\n";
            if (string.IsNullOrEmpty(Model.Description))
                mandatory += Language.Translate(36525) + "\n";
            if (string.IsNullOrEmpty(Model.ScriptData))
                mandatory += Language.Translate(36526) + "\n";

            return mandatory;
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return false; }
        }

        public override string[] BindingEntityKeysValues
        {
            // Returns a single empty key.
            get { return new string[] { "" }; }
        }

        /// <summary>
        /// With no model, reads report AllUsers and writes only raise the change notification.
        /// </summary>
        public PermissionTypes ScriptPermissionType
        {
            // Falls back to AllUsers when no model exists.
            get
            {
                if (_model != null)
                    return _model.PermissionType;

                return PermissionTypes.AllUsers;
            }
            set
            {
                if (_model != null)
                    _model.PermissionType = value;

                RaisePropertyChanged("ScriptPermissionType");
            }
        }

        /// <summary>
        /// Any list assigned here raises a change notification; SaveEntity may replace a null value
        /// and add the user's group.
        /// </summary>
        public List<UserGroupBE> SavedPermissionGroups
        {
            get { return _savedPermissionGroups; }
            set
            {
                _savedPermissionGroups = value;
                RaisePropertyChanged("SavedPermissionGroups");
            }
        }

        #region Commands

        public DelegateCommand<CommandParameter> PermissionTypeSelected
        {
            get { return _permissionTypeSelected; }
            set { _permissionTypeSelected = value; }
        }

        #endregion CommandsRegion 

        /// <summary>
        /// ExtraData is cast directly, so a non-null value that is not a PermissionTypes throws.
        /// </summary>
        public void OnPermissionTypeSelected(CommandParameter param)
        {
            if (param != null && param.ExtraData != null)
                ScriptPermissionType = (PermissionTypes)param.ExtraData;
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Reports only the first missing field, checked in the order Name, Description,
        /// ScriptData.
        /// </summary>
        public string Error
        {
            get
            {
                if (string.IsNullOrEmpty(_model.Name))
                    return Language.Translate(36524);

                if (string.IsNullOrEmpty(_model.Description))
                    return Language.Translate(36525);

                if (string.IsNullOrEmpty(_model.ScriptData))
                    return Language.Translate(36526);

                return string.Empty;
            }
        }

        /// <summary>
        /// Checks only the three property names; any other column yields an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if (columnName == "Name")
                {
                    if (string.IsNullOrEmpty(_model.Name))
                        result = Language.Translate(36524);
                }
                else if (columnName == "Description")
                {
                    if (string.IsNullOrEmpty(_model.Description))
                        result = Language.Translate(36525);
                }
                else if (columnName == "ScriptData")
                {
                    if (string.IsNullOrEmpty(_model.ScriptData))
                        result = Language.Translate(36526);
                }
                return result;
            }
        }

        #endregion

        /// <summary>
        /// The setter is protected, so outside code only reads the flag.
        /// </summary>
        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override bool AllowEntityModel
        {
            get { return true; }
        }

        /// <summary>
        /// Keeps the current `_isNew` across EditEntity, which would otherwise set it false. A
        /// non-Script argument changes nothing.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            bool keepNew = _isNew;
            if (model is Script)
            {
                EditEntity(model as Script);
            }
            _isNew = keepNew;
        }
    }
}
