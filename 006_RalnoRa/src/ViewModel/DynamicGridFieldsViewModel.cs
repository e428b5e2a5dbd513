/*
 * Edits the user-defined grid fields (name, value type, expression, description and who may see
 * them) for one entity type, loading the stored set once in the constructor through
 * DynamicGridFieldsConfigProvider. Exactly one field configuration is selected at a time: a fresh
 * one from NewField (_isNew true) or one picked from DynamicFields (_isNew false), and the Field*
 * properties read and write straight through to it. SaveField runs CanSave, which joins the
 * IDataErrorInfo rules with a clash check against the entity's own columns and a group check, then
 * copies SelectedGroups into the field's GroupsId before persisting. The stored list, the
 * observable binding list and the set of used names are separate structures that SaveField and
 * Delete keep in step by hand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bound editors get a per-property message from the indexer,
    /// while Error gives the first failing rule for the whole field.
    /// </summary>
    public class DynamicGridFieldsViewModel : BindableBase, IDataErrorInfo
    {
        /// <summary>
        /// True only while the selected field came from NewField and has not been saved yet; it
        /// decides whether SaveField adds or updates and whether a name already in _fieldNames
        /// counts as a duplicate.
        /// </summary>
        private bool _isNew;
        private Type _entityType;
        private DynamicGridFieldConfiguration _selectedGridField;
        /// <summary>
        /// Names of stored fields, compared case-sensitively by the default string comparer; read
        /// only by the duplicate-name rule.
        /// </summary>
        private HashSet<string> _fieldNames;
        /// <summary>
        /// Allowed value types mapped to their translated display names; the validation rules also
        /// use its keys to refuse any other type.
        /// </summary>
        private Dictionary<Type, string> _fieldTypes;
        /// <summary>
        /// Its DynamicFields list is what the provider loads and what SaveField and Delete change;
        /// _bindingFields is a separate observable list shown by the view.
        /// </summary>
        private DynamicGridFieldsConfiguration _fieldsConfig;
        private ObservableCollection<DynamicGridFieldConfiguration> _bindingFields;
        /// <summary>
        /// The entity's own columns; a field name equal to a non-dynamic column name, ignoring
        /// case, is refused in CanSave.
        /// </summary>
        private ObservableCollection<Column> _modelColumns;

        /// <summary>
        /// Refers to the global group list; SetLoadedGroupsForSelectedElement looks groups up in it
        /// by Id.
        /// </summary>
        public List<UserGroupBE> GroupsList { get; } = GlobalVars.GlobalListEmployeeGroup;

        /// <summary>
        /// Filled by the view, cleared on every change of selection, and copied into GroupsId by
        /// SaveSelectedGroups when saving.
        /// </summary>
        public ObservableCollection<UserGroupBE> SelectedGroups { get; set; } = new ObservableCollection<UserGroupBE>();

        public ObservableCollection<UserGroupBE> LoadedGroupsForSelectedElement { get; private set; } = new ObservableCollection<UserGroupBE>();

        /// <summary>
        /// The guid goes into the configuration together with the entity type; the constructor
        /// always ends on a blank new field so the editor opens ready for input.
        /// </summary>
        public DynamicGridFieldsViewModel(ObservableCollection<Column> modelColumns, Type entityType, string guid = "")
        {
            _entityType = entityType;
            _modelColumns = modelColumns;

            _fieldTypes = new Dictionary<Type, string>()
            {
                { typeof(string), Language.Translate(41944) },
                { typeof(int), Language.Translate(41945) },
                { typeof(decimal), Language.Translate(41946) },
                { typeof(Date), Language.Translate(41947) },
                { typeof(DateTime), Language.Translate(41948) },
                { typeof(AmountCellTemplateAttribute), Language.Translate(41949) }
            };

            _fieldNames = new HashSet<string>();

            _fieldsConfig = new DynamicGridFieldsConfiguration(_entityType, guid);

            // The provider is handed _fieldsConfig and, on a true result, its DynamicFields are
            // read; on false the editor starts with an empty list.
            if (new DynamicGridFieldsConfigProvider().Get(_fieldsConfig))
            {
                _bindingFields = new ObservableCollection<DynamicGridFieldConfiguration>(_fieldsConfig.DynamicFields);

                foreach (DynamicGridFieldConfiguration item in _fieldsConfig.DynamicFields)
                {
                    DynamicGridField dynField = item.DynamicField;
                    if (!_fieldNames.Contains(dynField.Name))
                    {
                        _fieldNames.Add(dynField.Name);
                    }
                }
            }
            else
            {
                _bindingFields = new ObservableCollection<DynamicGridFieldConfiguration>();
            }

            NewField();
        }

        /// <summary>
        /// Setting stores only the type's full name in TypeName, and a null value is ignored; the
        /// change is raised anyway so the view re-reads and re-validates. With nothing selected it
        /// reads as string.
        /// </summary>
        public Type FieldType
        {
            get
            {
                if (_selectedGridField != null)
                {
                    return _selectedGridField.DynamicField.Type;
                }
                return typeof(string);
            }
            set
            {
                if (value != null && _selectedGridField != null)
                {
                    _selectedGridField.DynamicField.TypeName = value.FullName;
                }
                RaisePropertyChanged("FieldType");
            }
        }

        /// <summary>
        /// Like the other Field* properties, it writes through to the selected field and raises the
        /// change even when nothing is selected, so the view falls back to the empty default.
        /// </summary>
        public string FieldName
        {
            get
            {
                if (_selectedGridField != null)
                {
                    return _selectedGridField.DynamicField.Name;
                }
                return string.Empty;
            }
            set
            {
                if (_selectedGridField != null)
                {
                    _selectedGridField.DynamicField.Name = value;
                }
                RaisePropertyChanged("FieldName");
            }
        }

        public string FieldExpression
        {
            get
            {
                if (_selectedGridField != null)
                {
                    return _selectedGridField.DynamicField.Expression;
                }
                return string.Empty;
            }
            set
            {
                if (_selectedGridField != null)
                {
                    _selectedGridField.DynamicField.Expression = value;
                }
                RaisePropertyChanged("FieldExpression");
            }
        }

        public string FieldDescription
        {
            get
            {
                if (_selectedGridField != null)
                {
                    return _selectedGridField.DynamicField.Description;
                }
                return string.Empty;
            }
            set
            {
                if (_selectedGridField != null)
                {
                    _selectedGridField.DynamicField.Description = value;
                }
                RaisePropertyChanged("FieldDescription");
            }
        }

        /// <summary>
        /// Exposed as an int for binding and cast to PermissionTypes without a range check; with
        /// nothing selected it reads as CurrenUser.
        /// </summary>
        public int FieldPermissionType
        {
            get
            {
                if (_selectedGridField != null)
                {
                    return (int)_selectedGridField.PermissionType;
                }
                return (int)PermissionTypes.CurrenUser;
            }
            set
            {
                if (_selectedGridField != null)
                {
                    _selectedGridField.PermissionType = (PermissionTypes)value;
                }
                RaisePropertyChanged("FieldPermissionType");
            }
        }

        public DynamicGridFieldConfiguration SelectedGridField
        {
            get => _selectedGridField;
            // Picking an existing field marks it as not new, drops the previous group choice and
            // reloads its stored groups; when set to null, SetLoadedGroupsForSelectedElement
            // returns early and the loaded groups keep their old contents.
            set
            {
                _selectedGridField = value;
                _isNew = false;
                SelectedGroups.Clear();
                SetLoadedGroupsForSelectedElement();
                RaiseProperties();
            }
        }

        public Dictionary<Type, string> FieldTypes => _fieldTypes;

        public DynamicGridFieldsConfiguration FieldsConfig
        {
            get => _fieldsConfig;
            set => _fieldsConfig = value;
        }

        public ObservableCollection<DynamicGridFieldConfiguration> DynamicFields => _bindingFields;

        /// <summary>
        /// The new configuration comes from _fieldsConfig but is not put into DynamicFields here;
        /// only a successful SaveField adds it.
        /// </summary>
        public void NewField()
        {
            _selectedGridField = _fieldsConfig.NewDynamicGridFieldConfiguration();
            _isNew = true;
            SelectedGroups.Clear();
            SetLoadedGroupsForSelectedElement();
            RaiseProperties();
        }

        public bool SaveField()
        {
            string error = string.Empty;

            if (CanSave(out error))
            {
                // Groups are copied into GroupsId before the provider call so they are persisted
                // with the field.
                SaveSelectedGroups();
                if (_isNew)
                {
                    // Added before the provider save; if that save fails, the entry just added is
                    // the last one, so the failure branch removes it by index.
                    _fieldsConfig.DynamicFields.Add(_selectedGridField);
                    if (new DynamicGridFieldsConfigProvider().Save(_selectedGridField))
                    {
                        if (!_fieldNames.Contains(_selectedGridField.DynamicField.Name))
                        {
                            _fieldNames.Add(_selectedGridField.DynamicField.Name);
                        }

                        // The binding list receives the same instance that was saved, so the view
                        // shows it without a rebuild.
                        _bindingFields.Add(_selectedGridField);
                        _isNew = false;

                        // The global save behaviour decides whether a fresh field follows a
                        // successful save or the saved field stays selected with a confirmation
                        // message.
                        if (GlobalVars.GlobalXConfigBE.OtherConfigurations.OnEntitySaveBehavior == EntitySaveBehavior.CreateNew)
                        {
                            NewField();
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage("", Language.Translate(41950));
                        }

                        return true;
                    }
                    else
                    {
                        // error!!
                        _fieldsConfig.DynamicFields.RemoveAt(_fieldsConfig.DynamicFields.Count - 1);
                        MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(41780), Language.Translate(41951));

                        return false;
                    }
                }
                else
                {
                    // An existing field is already in DynamicFields by reference, so the edits are
                    // applied in memory and this call only persists them.
                    if (new DynamicGridFieldsConfigProvider().Save(_selectedGridField))
                    {
                        if (!_fieldNames.Contains(_selectedGridField.DynamicField.Name))
                        {
                            _fieldNames.Add(_selectedGridField.DynamicField.Name);
                        }

                        // The binding list is rebuilt as a new collection, so the DynamicFields
                        // change must be raised for the view to pick up the new instance.
                        _bindingFields = new ObservableCollection<DynamicGridFieldConfiguration>(_fieldsConfig.DynamicFields);
                        RaisePropertyChanged("DynamicFields");

                        if (GlobalVars.GlobalXConfigBE.OtherConfigurations.OnEntitySaveBehavior == EntitySaveBehavior.CreateNew)
                        {
                            NewField();
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage("", Language.Translate(41950));
                        }

                        return true;
                    }
                    else
                    {   
                        MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(41780), Language.Translate(41951));
                        return false;
                    }
                }
            }

            MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(41780), error);
            return false;
        }

        /// <summary>
        /// Removes the field from the stored list by Guid, from the binding list by reference, then
        /// from storage. Afterwards the last remaining field is selected only while more than one
        /// remains: with 3 fields, deleting one leaves 2 and selects the second; deleting another
        /// leaves 1 and starts a new field instead.
        /// </summary>
        public void Delete(DynamicGridFieldConfiguration field)
        {
            if (field != null)
            {
                string name = field.DynamicField.Name;

                _fieldsConfig.DynamicFields.RemoveAll(x => x.DynamicField.Guid.Equals(field.DynamicField.Guid));

                _bindingFields.Remove(field);

                new DynamicGridFieldsConfigProvider().Delete(field);

                if (_fieldNames.Contains(name))
                {
                    _fieldNames.Remove(name);
                }

                if (_bindingFields.Count > 1)
                {
                    SelectedGridField = _bindingFields[_bindingFields.Count - 1];
                }
                else
                {
                    NewField();
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(41780), Language.Translate(41952));
            }
        }

        /// <summary>
        /// Later checks overwrite earlier messages, so the text returned is the last rule that
        /// applies: a name that matches an entity column with UserGroups permission and no groups
        /// chosen yields the group message. True only when no message is left.
        /// </summary>
        public bool CanSave(out string error)
        {
            error = string.Empty;
            if (_selectedGridField != null)
            {
                // This column clash applies to existing fields as well as new ones.
                Column model = _modelColumns.FirstOrDefault(x => !x.IsDynamicGridField && x.FieldName.Equals(_selectedGridField.DynamicField.Name, StringComparison.InvariantCultureIgnoreCase));
                if (model != null)
                {
                    error = Language.Translate(41953);
                }
                else
                {
                    error = Error;
                }

                if (_selectedGridField.PermissionType == PermissionTypes.UserGroups &&
                    (SelectedGroups == null || SelectedGroups.Count == 0))
                {
                    error = Language.Translate(36302);
                }
            }
            else
            {
                error = Language.Translate(41954);
            }
            return string.IsNullOrEmpty(error);
        }

        /// <summary> 
        /// Get Error string. 
        /// </summary> 
        public string Error
        {
            // Name rules run first, then description, type and expression, and only the first
            // failing message is returned. The pattern lets letters, digits and whitespace
            // through, so "Net Total" passes it but fails the space rule, while "Net-Total" fails
            // the pattern itself. The duplicate rule applies only while _isNew, so an existing
            // field saved under its own name passes.
            get
            {
                string err = string.Empty;
                if (_selectedGridField != null)
                {
                    if (string.IsNullOrEmpty(_selectedGridField.DynamicField.Name))
                    {
                        err = Language.Translate(41955);
                    }
                    else
                    {
                        Regex specialChars = new Regex(@"[^a-zA-Z0-9\s]");
                        if (specialChars.IsMatch(_selectedGridField.DynamicField.Name))
                        {
                            err = Language.Translate(35668);
                        }
                        else if (_selectedGridField.DynamicField.Name.Contains(" "))
                        {
                            err = Language.Translate(35670);
                        }
                        else if (_fieldNames.Contains(_selectedGridField.DynamicField.Name) && _isNew)
                        {
                            err = Language.Translate(41956);
                        }
                    }

                    if (string.IsNullOrEmpty(err))
                    {
                        if (string.IsNullOrEmpty(_selectedGridField.DynamicField.Description))
                        {
                            err = Language.Translate(41957);
                        }
                        else if (string.IsNullOrEmpty(_selectedGridField.DynamicField.TypeName))
                        {
                            err = Language.Translate(41958);
                        }
                        else if (!_fieldTypes.ContainsKey(_selectedGridField.DynamicField.Type))
                        {
                            err = Language.Translate(41959);
                        }
                        else if (string.IsNullOrEmpty(_selectedGridField.DynamicField.Expression))
                        {
                            err = Language.Translate(41960);
                        }
                    }
                }
                return err;
            }
        }

        /// <summary> 
        /// Gets error message for the property with the given name. 
        /// </summary> 
        public string this[string columnName]
        {
            // Repeats the rules of Error split by bound property name, so the two must be changed
            // together; any other property name yields no message.
            get
            {
                string err = string.Empty;

                if (_selectedGridField != null)
                {
                    switch (columnName)
                    {
                        case "FieldName":
                            if (string.IsNullOrEmpty(_selectedGridField.DynamicField.Name))
                            {
                                err = Language.Translate(41955);
                            }
                            else
                            {
                                Regex specialChars = new Regex(@"[^a-zA-Z0-9\s]");
                                if (specialChars.IsMatch(_selectedGridField.DynamicField.Name))
                                {
                                    err = Language.Translate(35668);
                                }
                                else if (_selectedGridField.DynamicField.Name.Contains(" "))
                                {
                                    err = Language.Translate(35670);
                                }
                                else if (_fieldNames.Contains(_selectedGridField.DynamicField.Name) && _isNew)
                                {
                                    err = Language.Translate(41956);
                                }
                            }
                            break;
                        case "FieldDescription":
                            if (string.IsNullOrEmpty(_selectedGridField.DynamicField.Description))
                            {
                                err = Language.Translate(41957);
                            }
                            break;
                        case "FieldType":
                            if (string.IsNullOrEmpty(_selectedGridField.DynamicField.TypeName))
                            {
                                err = Language.Translate(41958);
                            }
                            else if (!_fieldTypes.ContainsKey(_selectedGridField.DynamicField.Type))
                            {
                                err = Language.Translate(41959);
                            }
                            break;
                        case "FieldExpression":
                            if (string.IsNullOrEmpty(_selectedGridField.DynamicField.Expression))
                            {
                                err = Language.Translate(41960);
                            }
                            break;
                        default:
                            break;
                    }
                }
                return err;
            }
        }

        /// <summary>
        /// Group ids with no match in GroupsList are skipped.
        /// </summary>
        private void SetLoadedGroupsForSelectedElement()
        {
            if (_selectedGridField == null)
            {
                return;
            }
            LoadedGroupsForSelectedElement.Clear();
            UserGroupBE userGroupBE = null;
            foreach (int groupId in _selectedGridField.GroupsId)
            {
                userGroupBE = GroupsList.Find(x => x.Id == groupId);
                if (userGroupBE != null)
                {
                    // To prevent reference problems in the "SelectedGroups" and "LoadedGroupsForSelectedElement" - We need the same objects, not references
                    LoadedGroupsForSelectedElement.Add(userGroupBE.Clone());
                }
            }
        }

        /// <summary>
        /// GroupsId is emptied in every case and refilled only for UserGroups permission, so
        /// switching a field to another permission type drops its stored groups on save.
        /// </summary>
        private void SaveSelectedGroups()
        {
            if (_selectedGridField == null)
            {
                return;
            }
            _selectedGridField.GroupsId.Clear();
            if (_selectedGridField.PermissionType == PermissionTypes.UserGroups && SelectedGroups != null)
            {
                foreach (UserGroupBE groupItem in SelectedGroups)
                {
                    _selectedGridField.GroupsId.Add(groupItem.Id);
                }
            }
        }

        /// <summary>
        /// Returns the current user's group id.
        /// </summary>
        public int IsMyGroup
        {
            get
            {
                return SystemSettings.CurrentUser.GroupId;
            }
        }

        public bool IsNew
        {
            get
            {
                return _isNew;
            }
        }

        /// <summary>
        /// Notifies every property that reads from the selected field, so bindings re-read and
        /// validation runs again whenever the selected instance is replaced.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("SelectedGridField");
            RaisePropertyChanged("FieldName");
            RaisePropertyChanged("FieldDescription");
            RaisePropertyChanged("FieldType");
            RaisePropertyChanged("FieldExpression");
            RaisePropertyChanged("FieldPermissionType");
            RaisePropertyChanged("GroupsList");
        }
    }
}
