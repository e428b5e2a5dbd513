using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Keeps the extra tables of one entity type and their fields (ExtraFieldsManagerView). Each
    /// table and each field is one row of ExtraTablesAndFieldsSettings (AssetsType ExtraTable or
    /// ExtraField, the definition as JSON in Data, TypeName the entity type's name); a field's
    /// TableName is its table's Name, as the extra fields view models read them. After every change
    /// the global dictionaries and the entity's lists are built again.
    /// </summary>
    public class ExtraFieldsManagerViewModel : BindableBase
    {
        private readonly IEntityExtraFieldData _data;
        private readonly bool _onlyInDocuments;
        private readonly ExtraTablesAndFieldsSettingsProvider _provider = new ExtraTablesAndFieldsSettingsProvider();
        private ObservableCollection<ExtraFieldsTable> _extraTables = new ObservableCollection<ExtraFieldsTable>();
        private ObservableCollection<EntityExtraField> _extraFields = new ObservableCollection<EntityExtraField>();
        private ExtraFieldsTable _selectedExtraTable;
        private EntityExtraField _selectedExtraField;
        private List<UserGroupBE> _savedPermissionGroups = new List<UserGroupBE>();
        private List<object> _extraTableSelectedAllowedValues = new List<object>();
        private bool _isNewTable;
        private bool _isNewField;

        /// <param name="onlyInDocuments">Lists only the tables allowed in documents.</param>
        public ExtraFieldsManagerViewModel(IEntityExtraFieldData data, bool onlyInDocuments)
        {
            _data = data;
            _onlyInDocuments = onlyInDocuments;
            LoadTables();
        }

        private string TypeName => _data.EntityType.Name;

        public IEntityExtraFieldData Data => _data;

        public ObservableCollection<ExtraFieldsTable> ExtraTables
        {
            get { return _extraTables; }
            private set { _extraTables = value; RaisePropertyChanged("ExtraTables"); }
        }

        public ObservableCollection<EntityExtraField> ExtraFields
        {
            get { return _extraFields; }
            private set { _extraFields = value; RaisePropertyChanged("ExtraFields"); }
        }

        public ExtraFieldsTable SelectedExtraTable
        {
            get { return _selectedExtraTable; }
            set
            {
                _selectedExtraTable = value;
                RaisePropertyChanged("SelectedExtraTable");
                LoadFields();
                SavedPermissionGroups = value == null || _isNewTable ? new List<UserGroupBE>() : AssetsGroupsPermissionsProvider.GetGroups(value.Guid);
            }
        }

        public EntityExtraField SelectedExtraField
        {
            get { return _selectedExtraField; }
            set { _selectedExtraField = value; RaisePropertyChanged("SelectedExtraField"); }
        }

        /// <summary>The groups that see the selected table when it is given to groups.</summary>
        public List<UserGroupBE> SavedPermissionGroups
        {
            get { return _savedPermissionGroups; }
            set { _savedPermissionGroups = value; RaisePropertyChanged("SavedPermissionGroups"); }
        }

        /// <summary>The values of the entity's property (document types, ...) the selected table applies to.</summary>
        public IEnumerable<object> AllowedPropertyValues => _data.AllowedPropertyValues;

        public List<object> ExtraTableSelectedAllowedValues
        {
            get { return _extraTableSelectedAllowedValues; }
            set { _extraTableSelectedAllowedValues = value; RaisePropertyChanged("ExtraTableSelectedAllowedValues"); }
        }

        private void LoadTables()
        {
            List<ExtraFieldsTable> tables = _provider.GetAll(TypeName, AssetsType.ExtraTable, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId, _onlyInDocuments)
                .Select(x => JsonConvert.DeserializeObject<ExtraFieldsTable>(x.Data)).Where(x => x != null).OrderBy(x => x.Order).ToList();
            ExtraTables = new ObservableCollection<ExtraFieldsTable>(tables);
            _isNewTable = false;
            SelectedExtraTable = _selectedExtraTable == null ? null : tables.FirstOrDefault(x => x.Guid == _selectedExtraTable.Guid);
        }

        private void LoadFields()
        {
            List<EntityExtraField> fields = _selectedExtraTable == null || _isNewTable ? new List<EntityExtraField>()
                : _provider.GetAll(TypeName, (int)AssetsType.ExtraField).Select(x => JsonConvert.DeserializeObject<EntityExtraField>(x.Data))
                    .Where(x => x != null && x.TableName == _selectedExtraTable.Name).OrderBy(x => x.Order).ToList();
            _isNewField = false;
            ExtraFields = new ObservableCollection<EntityExtraField>(fields);
            SelectedExtraField = null;
        }

        /// <summary>The global dictionaries and the entity's tables and fields follow the saved definitions.</summary>
        private void Refresh()
        {
            GlobalVars.BuildExtraTablesDictionary();
            GlobalVars.BuildExtraFieldsDictionary();
            EntityExtraFieldHelper.Load(_data);
        }

        private bool SaveSetting(string guid, string description, int permissionType, bool allowInDocuments, AssetsType assetsType, object definition, bool isNew)
        {
            return _provider.Save(new ExtraTablesAndFieldsSettings
            {
                Guid = guid, Description = description, UserId = SystemSettings.CurrentUser.Id, TypeName = TypeName,
                PermissionType = permissionType, AllowInDocuments = allowInDocuments, AssetsType = assetsType, Data = JsonConvert.SerializeObject(definition)
            }, isNew);
        }

        public void NewTable()
        {
            _isNewTable = true;
            SelectedExtraTable = new ExtraFieldsTable
            {
                Guid = Guid.NewGuid().ToString(), TypeName = TypeName, AllowInDocuments = _onlyInDocuments,
                Order = _extraTables.Count == 0 ? 1 : _extraTables.Max(x => x.Order) + 1
            };
        }

        /// <summary>Drops the unsaved changes of the table.</summary>
        public void CancelTable()
        {
            LoadTables();
        }

        public void SaveTable()
        {
            ExtraFieldsTable table = _selectedExtraTable;
            if (table == null)
            {
                return;
            }
            if (SaveSetting(table.Guid, table.Description, table.PermissionType, table.AllowInDocuments, AssetsType.ExtraTable, table, _isNewTable))
            {
                // As the other shared settings: only a table given to groups keeps group rows.
                AssetsGroupsPermissionsProvider.Delete(table.Guid);
                if (table.PermissionType == (int)PermissionTypes.UserGroups)
                {
                    foreach (UserGroupBE group in _savedPermissionGroups ?? new List<UserGroupBE>())
                    {
                        AssetsGroupsPermissionsProvider.Save(table.Guid, group.Id);
                    }
                }
                Refresh();
                LoadTables();
                MessageDispatcher.ViewMessage("", Language.Translate(34694));
            }
        }

        /// <summary>Deletes the selected table and its fields.</summary>
        public void DeleteTable()
        {
            foreach (EntityExtraField field in _extraFields)
            {
                _provider.Delete(field.Guid);
            }
            _provider.Delete(_selectedExtraTable.Guid);
            _selectedExtraTable = null;
            Refresh();
            LoadTables();
        }

        /// <summary>A new field of the selected table; false when the table is not saved yet.</summary>
        public bool NewExtraField()
        {
            if (_selectedExtraTable == null || _isNewTable)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(31581), Language.Translate(31580));
                return false;
            }
            _isNewField = true;
            SelectedExtraField = new EntityExtraField
            {
                Guid = Guid.NewGuid().ToString(), TableName = _selectedExtraTable.Name, EntityType = _data.EntityType, FieldType = typeof(string),
                Order = _extraFields.Count == 0 ? 1 : _extraFields.Max(x => x.Order) + 1
            };
            return true;
        }

        public bool SaveExtraField()
        {
            EntityExtraField field = _selectedExtraField;
            if (field == null || !SaveSetting(field.Guid, field.Description, _selectedExtraTable.PermissionType, _selectedExtraTable.AllowInDocuments, AssetsType.ExtraField, field, _isNewField))
            {
                return false;
            }
            if (_isNewField)
            {
                _extraFields.Add(field);
                _isNewField = false;
            }
            Refresh();
            return true;
        }

        public void CancelExtraField()
        {
            LoadFields();
        }

        public void DeleteExtraField()
        {
            _provider.Delete(_selectedExtraField.Guid);
            Refresh();
            LoadFields();
        }

        public void ExtraFieldOrderUp()
        {
            SwapFieldOrder(-1);
        }

        public void ExtraFieldOrderDown()
        {
            SwapFieldOrder(1);
        }

        public void ExtraTableOrderUp()
        {
            SwapTableOrder(-1);
        }

        public void ExtraTableOrderDown()
        {
            SwapTableOrder(1);
        }

        private void SwapFieldOrder(int step)
        {
            int index = _extraFields.IndexOf(_selectedExtraField);
            if (index < 0 || index + step < 0 || index + step >= _extraFields.Count)
            {
                return;
            }
            EntityExtraField field = _selectedExtraField, other = _extraFields[index + step];
            int order = field.Order;
            field.Order = other.Order;
            other.Order = order;
            foreach (EntityExtraField f in new[] { field, other })
            {
                SaveSetting(f.Guid, f.Description, _selectedExtraTable.PermissionType, _selectedExtraTable.AllowInDocuments, AssetsType.ExtraField, f, false);
            }
            _extraFields.Move(index, index + step);
            Refresh();
        }

        private void SwapTableOrder(int step)
        {
            int index = _extraTables.IndexOf(_selectedExtraTable);
            if (_isNewTable || index < 0 || index + step < 0 || index + step >= _extraTables.Count)
            {
                return;
            }
            ExtraFieldsTable table = _selectedExtraTable, other = _extraTables[index + step];
            int order = table.Order;
            table.Order = other.Order;
            other.Order = order;
            foreach (ExtraFieldsTable t in new[] { table, other })
            {
                SaveSetting(t.Guid, t.Description, t.PermissionType, t.AllowInDocuments, AssetsType.ExtraTable, t, false);
            }
            _extraTables.Move(index, index + step);
            Refresh();
        }

        /// <summary>The allowed values of the selected table, from its keys, for the list editor.</summary>
        public void FillExtraTableSelectedAllowedValues()
        {
            List<object> keys = _selectedExtraTable?.AllowedValuesKeys ?? new List<object>();
            ExtraTableSelectedAllowedValues = (AllowedPropertyValues ?? new List<object>())
                .Where(x => keys.Any(k => Equals(k?.ToString(), KeyOf(x)?.ToString()))).ToList();
        }

        /// <summary>Keeps the chosen values' keys in the selected table; false without a table.</summary>
        public bool VerifyExtraTableSelectedAllowedValues()
        {
            if (_selectedExtraTable == null)
            {
                return false;
            }
            _selectedExtraTable.AllowedValuesKeys = (_extraTableSelectedAllowedValues ?? new List<object>()).Select(KeyOf).ToList();
            return true;
        }

        private object KeyOf(object value)
        {
            return value?.GetType().GetProperty(_data.PropertyValueMember)?.GetValue(value);
        }

        /// <summary>Lets go of the lists when the view closes.</summary>
        public void Clear()
        {
            _extraTables.Clear();
            _extraFields.Clear();
            _selectedExtraTable = null;
            _selectedExtraField = null;
        }
    }
}
