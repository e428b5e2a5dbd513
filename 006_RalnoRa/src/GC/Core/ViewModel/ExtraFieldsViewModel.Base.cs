using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The registries of one extra table (table "name_type_extrafields") for the entity the owner
    /// shows: the owner's EntityKeysValues are linked into LinkingEntityKeysValues, and the
    /// registries whose key columns hold those values are listed, made, saved and deleted here.
    /// While the owner's entity is new (temporary mode) the registries are kept in memory and
    /// written by SaveTemporaryValues once the entity has its keys.
    /// </summary>
    public class ExtraFieldsViewModel : ViewModelBase<ExtraFieldsRegistry>, ISubscriber
    {
        private readonly IEntityExtraFieldData _data;
        private readonly ExtraFieldsTable _table;
        private readonly ExtraFieldsRegistryPresenter _presenter;
        private readonly List<string> _entityKeys;
        private ObservableCollection<ExtraFieldsRegistry> _registries = new ObservableCollection<ExtraFieldsRegistry>();
        private ExtraFieldsRegistry _currentRegistry;
        private string[] _linkingEntityKeysValues;
        private bool _temporaryMode;
        private MenuGroups _menu;

        /// <summary>Raised after NewEntity made a registry, for the view to select it.</summary>
        public EventHandler NewRegistryCreated;

        /// <summary>Raised by OpenSelectedRegistry for the view to show the registry's form.</summary>
        public EventHandler OpenRegistryRequest;

        public ExtraFieldsViewModel(IEntityExtraFieldData data, ExtraFieldsTable table)
        {
            _data = data;
            _table = table;
            AllowMultipleInstances = true;
            _entityKeys = data?.EntityType != null ? RalnoRa.Utils.Extensions.GetKeys(data.EntityType, true) : new List<string>();
            _presenter = new ExtraFieldsRegistryPresenter(table.GetFullTableName(), _entityKeys);
            ViewId = (data?.BaseViewId ?? string.Empty) + "." + table.Name;
            _linkingEntityKeysValues = data?.EntityKeysValues;
            Reload();
        }

        public IEntityExtraFieldData Data => _data;

        public ExtraFieldsTable ExtraTable => _table;

        /// <summary>The table's name, as panels and menus show it.</summary>
        public string ExtraTableName => string.IsNullOrEmpty(_table.Description) ? _table.Name : _table.Description;

        /// <summary>The name of the type the extra fields belong to (its translated class name when it has one).</summary>
        public string EntityTypeName
        {
            get
            {
                Type type = _data?.EntityType;
                if (type == null)
                    return string.Empty;
                var translation = (ClassTranslation)Attribute.GetCustomAttribute(type, typeof(ClassTranslation));
                return translation != null && !string.IsNullOrEmpty(translation.SingularName) ? translation.SingularName : type.Name;
            }
        }

        /// <summary>The fields of this table, in their order.</summary>
        public List<EntityExtraField> ExtraFields
        {
            get
            {
                IEnumerable<EntityExtraField> fields = _data?.ExtraFields;
                Dictionary<string, EntityExtraField> byTable;
                if ((fields == null || !fields.Any(x => x.TableName == _table.Name)) && GlobalVars.GlobalDictionaryExtraFieldsByTable != null
                    && GlobalVars.GlobalDictionaryExtraFieldsByTable.TryGetValue(_table.Name, out byTable))
                    fields = byTable.Values;
                return (fields ?? new List<EntityExtraField>()).Where(x => !x.Inactive && x.TableName == _table.Name).OrderBy(x => x.Order).ToList();
            }
        }

        public ObservableCollection<ExtraFieldsRegistry> Registries
        {
            get { return _registries; }
            private set { SetProperty(ref _registries, value, "Registries"); }
        }

        public ExtraFieldsRegistry CurrentRegistry
        {
            get { return _currentRegistry; }
            set
            {
                _currentRegistry = value;
                RaisePropertyChanged("CurrentRegistry");
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// The owner's entity keys (linked from its EntityKeysValues): setting them lists the
        /// registries of that entity.
        /// </summary>
        public string[] LinkingEntityKeysValues
        {
            get { return _linkingEntityKeysValues; }
            set
            {
                _linkingEntityKeysValues = value;
                RaisePropertyChanged("LinkingEntityKeysValues");
                if (!_temporaryMode)
                    Reload();
            }
        }

        public bool TemporaryMode => _temporaryMode;

        /// <summary>Registries are kept in memory until SaveTemporaryValues (the entity is not saved yet).</summary>
        public void EnableTemporaryMode()
        {
            _temporaryMode = true;
        }

        public void DisableTemporaryMode()
        {
            _temporaryMode = false;
        }

        private bool HasKeys => _linkingEntityKeysValues != null && _linkingEntityKeysValues.Length > 0 && _linkingEntityKeysValues.All(x => !string.IsNullOrEmpty(x));

        /// <summary>The owner's extra field definitions changed: the field list is read again.</summary>
        public virtual void OnBaseExtraFieldsChanged()
        {
            RaisePropertyChanged("ExtraFields");
        }

        /// <summary>Reads the registries of the linked entity again.</summary>
        public void Reload()
        {
            try
            {
                Registries = HasKeys
                    ? new ObservableCollection<ExtraFieldsRegistry>(new RalnoRa.Data.ExtraFieldsRegistryProvider(_table.GetFullTableName(), _entityKeys).GetAll(_linkingEntityKeysValues))
                    : new ObservableCollection<ExtraFieldsRegistry>();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Registries = new ObservableCollection<ExtraFieldsRegistry>();
            }
            CurrentRegistry = _registries.FirstOrDefault();
        }

        /// <summary>Forgets the registries shown (a new owner entity is coming).</summary>
        public virtual void Reset()
        {
            _linkingEntityKeysValues = null;
            Registries = new ObservableCollection<ExtraFieldsRegistry>();
            CurrentRegistry = null;
        }

        /// <summary>A registry with the entity's keys and the fields empty.</summary>
        public void NewEntity(CommandParameter param = null)
        {
            var registry = new ExtraFieldsRegistry { Id = 0, Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) };
            registry.Values["Id"] = 0;
            for (int i = 0; i < _entityKeys.Count; i++)
                registry.Values[_entityKeys[i]] = _linkingEntityKeysValues != null && i < _linkingEntityKeysValues.Length ? _linkingEntityKeysValues[i] : null;
            foreach (EntityExtraField field in ExtraFields)
                registry.Values[field.Name] = null;
            _registries.Add(registry);
            CurrentRegistry = registry;
            NewRegistryCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Saves the current registry (kept in memory in temporary mode).</summary>
        public void SaveEntity(CommandParameter param = null)
        {
            if (_currentRegistry == null || _temporaryMode)
                return;
            FunctionResponse valid = ValidateRegistry(_currentRegistry);
            if (!valid.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30427), string.Join(Environment.NewLine, valid.ErrorList));
                return;
            }
            SaveRegistry(_currentRegistry);
        }

        private bool SaveRegistry(ExtraFieldsRegistry registry)
        {
            bool isNew = registry.Id == 0;
            if (isNew)
            {
                registry.Id = _presenter.GetNextFreeId();
                registry.Values["Id"] = registry.Id;
            }
            for (int i = 0; i < _entityKeys.Count && _linkingEntityKeysValues != null && i < _linkingEntityKeysValues.Length; i++)
                registry.Values[_entityKeys[i]] = _linkingEntityKeysValues[i];
            bool saved = _presenter.Save(registry, isNew);
            if (!saved && isNew)
                registry.Id = 0;
            return saved;
        }

        public void DeleteEntity(CommandParameter param = null)
        {
            if (_currentRegistry == null)
                return;
            if (_currentRegistry.Id == 0 || _temporaryMode || _presenter.Delete(_currentRegistry))
            {
                _registries.Remove(_currentRegistry);
                CurrentRegistry = _registries.FirstOrDefault();
            }
        }

        public void OpenSelectedRegistry(CommandParameter param = null)
        {
            if (_currentRegistry != null)
                OpenRegistryRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the registries kept while the owner's entity was new, now that it is saved
        /// (isNew: the entity was new, so every kept registry is inserted).
        /// </summary>
        public void SaveTemporaryValues(CommandParameter param, bool isNew)
        {
            _linkingEntityKeysValues = _data?.EntityKeysValues ?? _linkingEntityKeysValues;
            if (!HasKeys)
                return;
            foreach (ExtraFieldsRegistry registry in _registries.ToList())
            {
                if (isNew)
                    registry.Id = 0;
                SaveRegistry(registry);
            }
        }

        protected FunctionResponse ValidateRegistry(ExtraFieldsRegistry registry)
        {
            var response = new FunctionResponse { Success = true };
            foreach (EntityExtraField field in ExtraFields.Where(x => x.Required))
            {
                object value;
                if (registry.Values == null || !registry.Values.TryGetValue(field.Name, out value) || value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString()))
                {
                    response.Success = false;
                    response.ErrorList.Add(string.Format("{0}: {1}", ExtraTableName, string.IsNullOrEmpty(field.Description) ? field.Name : field.Description));
                }
            }
            return response;
        }

        /// <summary>
        /// The required fields of this table that have no value in the record being edited.
        /// </summary>
        public virtual FunctionResponse ValidateExtraFields()
        {
            return ValidateRegistry(CurrentRegistry ?? new ExtraFieldsRegistry { Values = new Dictionary<string, object>() });
        }

        /// <summary>
        /// The required extra fields (of every table of the entity's type) that the entity has no
        /// value for.
        /// </summary>
        public static FunctionResponse Validate(object entity)
        {
            var response = new FunctionResponse { Success = true };
            var extendable = entity as ExtendableObject;
            if (extendable == null)
                return response;
            Dictionary<string, ExtraFieldsTable> tables;
            if (GlobalVars.GlobalDictionaryExtraTablesByType == null || !GlobalVars.GlobalDictionaryExtraTablesByType.TryGetValue(entity.GetType().Name, out tables))
                return response;
            foreach (ExtraFieldsTable table in tables.Values.Where(t => !t.AllowMultipleRegistries))
            {
                Dictionary<string, EntityExtraField> fields;
                if (GlobalVars.GlobalDictionaryExtraFieldsByTable == null || !GlobalVars.GlobalDictionaryExtraFieldsByTable.TryGetValue(table.Name, out fields))
                    continue;
                foreach (EntityExtraField field in fields.Values.Where(x => x.Required && !x.Inactive))
                {
                    object value = extendable[field.FieldName];
                    if (value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString()))
                    {
                        response.Success = false;
                        response.ErrorList.Add(string.IsNullOrEmpty(field.Description) ? field.Name : field.Description);
                    }
                }
            }
            return response;
        }

        #region ViewModelBase

        public override ExtraFieldsRegistry Model => _currentRegistry;

        public override PresenterBase<ExtraFieldsRegistry> Presenter => _presenter;

        public override Type ModelType => typeof(ExtraFieldsRegistry);

        public override string Title => ExtraTableName;

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => _currentRegistry;

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    var options = new MenuGroup("Options", Language.Translate(30326));
                    var edit = new MenuGroup("EditGroup", Language.Translate(30425));
                    edit.Items.Add(CreateMenuButton("new", Language.Translate(30426), "new", "16x16/new.png", "32x32/new.png", NewEntity));
                    edit.Items.Add(CreateMenuButton("save", Language.Translate(30427), "save", "16x16/save.png", "32x32/save.png", SaveEntity));
                    edit.Items.Add(CreateMenuButton("delete", Language.Translate(30428), "delete", "16x16/delete.png", "32x32/delete.png", DeleteEntity));
                    options.Items.Add(edit);
                    _menu.Items.Add(options);
                }
                return _menu;
            }
        }

        #endregion

        #region ISubscriber

        private readonly string _subscriberKey = Guid.NewGuid().ToString();

        /// <summary>A field of this table was defined, changed or removed: the field list is read again.</summary>
        void ISubscriber.Update(Type notifyingType, object entity, NotifyingAction action)
        {
            if ((entity as EntityExtraField)?.TableName == _table.Name)
                OnBaseExtraFieldsChanged();
        }

        IEnumerable<Type> ISubscriber.SubscribingTypes => new[] { typeof(EntityExtraField) };

        string ISubscriber.SubscriberKey => _subscriberKey;

        #endregion
    }

    /// <summary>
    /// A single-registry extra table whose values live on an object (the document, the line, the
    /// company...): its CustomValues hold the table's fields. ExtObject is linked from the owner;
    /// the values are edited in Values and written back by UpdateObjectValues.
    /// </summary>
    public class ExtendableExtraFieldsViewModel : ExtraFieldsViewModel
    {
        private ExtendableObject _extObject;
        private Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ExtendableExtraFieldsViewModel(IEntityExtraFieldData data, ExtraFieldsTable table)
            : base(data, table)
        {
        }

        /// <summary>
        /// True while a sales document hands its object over (the values are then only read, the
        /// document's own change tracking is not triggered).
        /// </summary>
        public bool SuppressWriteBackToObject { get; set; }

        public ExtendableObject ExtObject
        {
            get { return _extObject; }
            set
            {
                _extObject = value;
                OnExtObjectChanged();
            }
        }

        /// <summary>The table's field values being edited, by field name.</summary>
        public Dictionary<string, object> Values
        {
            get { return _values; }
        }

        public object this[string fieldName]
        {
            get { return _values.TryGetValue(fieldName, out object value) ? value : null; }
            set
            {
                _values[fieldName] = value;
                if (!SuppressWriteBackToObject)
                    UpdateObjectValues();
                RaisePropertyChanged("Values");
            }
        }

        /// <summary>Reads the table's fields from ExtObject again.</summary>
        public void OnExtObjectChanged()
        {
            _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (_extObject != null && _extObject.CustomValues != null)
            {
                foreach (EntityExtraField field in ExtraFields)
                {
                    if (_extObject.CustomValues.TryGetValue(field.FieldName, out object value))
                        _values[field.Name] = value;
                }
            }
            RaisePropertyChanged("ExtObject");
            RaisePropertyChanged("Values");
        }

        /// <summary>Writes the edited values into ExtObject's custom values.</summary>
        public void UpdateObjectValues()
        {
            if (_extObject == null)
                return;
            if (_extObject.CustomValues == null)
                _extObject.CustomValues = new Dictionary<string, object>();
            foreach (var value in _values)
                _extObject.CustomValues[ExtraTable.Name + "." + value.Key] = value.Value;
        }

        /// <summary>The required fields of this table ExtObject has no value for.</summary>
        public override FunctionResponse ValidateExtraFields()
        {
            var registry = new ExtraFieldsRegistry { Values = new Dictionary<string, object>(_values, StringComparer.OrdinalIgnoreCase) };
            return ValidateRegistry(registry);
        }

        public override void Reset()
        {
            base.Reset();
            _extObject = null;
            _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            RaisePropertyChanged("Values");
        }
    }
}
