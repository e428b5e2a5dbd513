using System;
using System.Collections.Generic;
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
    /// The user's rights on the screen's entity: new, edit and delete, read from the actions
    /// "ViewModelName.new", ".edit" and ".delete" of the user's profile (the keys the permission
    /// tree gives each entity list). A screen may narrow them in its constructor.
    /// </summary>
    public class EntityPermission
    {
        public bool New { get; set; }
        public bool Edit { get; set; }
        public bool Delete { get; set; }

        public bool Any
        {
            get { return New || Edit || Delete; }
        }
    }

    /// <summary>
    /// Arguments of <see cref="EntityViewModel{T}.OnEntitySavedEvent"/>: the entity as saved.
    /// </summary>
    public class EntitySavedEventArgs<T> : EventArgs
    {
        public EntitySavedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; private set; }
    }

    /// <summary>
    /// Base of the screens that edit one entity (item, customer, tax, series...). It gives the
    /// screen its ribbon (new, save, delete, record navigation, close), whose commands call the
    /// overridable NewEntity/SaveEntity/DeleteEntity and Navigate* members; the user's rights on the
    /// entity; the entity's extra fields and extra-field registries; and the entity scripts
    /// (<see cref="IEntityScript"/>) attached to the screen, which are told of each new, saved and
    /// deleted entity and can refuse a save or a delete.
    /// </summary>
    public abstract class EntityViewModel<T> : ViewModelBase<T>, IEntityExtraFieldData
    {
        private MenuGroups _menu;
        private object _currentModel;
        private List<EntityExtraField> _extraFields = new List<EntityExtraField>();
        private List<ExtraFieldsTable> _extraFieldsTables = new List<ExtraFieldsTable>();
        private readonly EntityPermission _permission = new EntityPermission();

        /// <summary>The entity scripts attached to this screen.</summary>
        protected readonly List<IEntityScript> EntityScripts = new List<IEntityScript>();

        public EventHandler<EntitySavedEventArgs<T>> OnEntitySavedEvent;

        protected EntityViewModel()
        {
            ViewId = GetType().Name;
            UserBE user = SystemSettings.CurrentUser;
            if (user != null)
            {
                string name = GetType().Name;
                _permission.New = user.CheckActionPermission(name + ".new");
                _permission.Edit = user.CheckActionPermission(name + ".edit");
                _permission.Delete = user.CheckActionPermission(name + ".delete");
            }
        }

        #region Screen state

        public EntityPermission Permission
        {
            get { return _permission; }
        }

        /// <summary>True when the screen offers first/previous/next/last over the stored records.</summary>
        public bool SupportsNavigation { get; set; }

        /// <summary>True when the screen was opened from the entity list (it then follows the list's selection).</summary>
        public bool ForEntityList { get; set; }

        public virtual bool IsNew { get; protected set; }

        public virtual bool IsCRM
        {
            get { return false; }
        }

        public virtual bool ShowEditEntity
        {
            get { return true; }
        }

        protected virtual bool AllowExtraFieldsConfig
        {
            get { return true; }
        }

        protected virtual bool AllowViewConfig
        {
            get { return true; }
        }

        public new bool IsBeingEdited
        {
            get { return base.IsBeingEdited; }
            set { base.IsBeingEdited = value; }
        }

        /// <summary>
        /// The entity now shown: the view rebinds to it (BaseModelUpdated) and its extra fields follow it.
        /// </summary>
        public virtual void SetModel(object model)
        {
            _currentModel = model;
            RaisePropertyChanged("Model");
            RaisePropertyChanged("EntityKeysValues");
            BaseModelUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows another entity on this screen (from the list, a link or a saved entity model).</summary>
        public virtual void UpdateModel(object model, bool isEntityModel)
        {
        }

        /// <summary>Raises the change of every property the screen shows.</summary>
        protected virtual void RaiseProperties()
        {
        }

        public override void BaseSetModel(object model)
        {
            UpdateModel(model, false);
        }

        public override bool AllowEntityModel
        {
            get { return true; }
        }

        /// <summary>A saved entity model is read back as the screen's own entity type.</summary>
        public override void ApplyEntityModel(EntityModel entityModel)
        {
            UpdateModel(JsonConvert.DeserializeObject(entityModel.EntityData, ModelType), true);
        }

        public override Type ModelKeyType
        {
            get { return typeof(T); }
        }

        public override string ModelKeyString
        {
            get { return string.Join("|", BindingEntityKeysValues ?? new string[0]); }
        }

        /// <summary>The key values of the shown entity, as its links and extra fields name it.</summary>
        public abstract string[] BindingEntityKeysValues { get; }

        /// <summary>
        /// The notifications a screen that follows other entities (<see cref="ISubscriber"/>)
        /// listens to: none here.
        /// </summary>
        public virtual IEnumerable<Type> SubscribingTypes
        {
            get { return new Type[0]; }
        }

        public virtual string SubscriberKey
        {
            get { return ViewId; }
        }

        public virtual void Update(Type notifyingType, object entity, NotifyingAction action)
        {
        }

        #endregion

        #region Commands

        private MenuGroups _listExtraMenu;

        /// <summary>
        /// The entity list's extra buttons, one set per screen: empty until a screen adds its own to it
        /// (XConfigDocumentsCountersViewModel adds its group once; FamiliesViewModel puts them in its menu).
        /// </summary>
        public override MenuGroups EntityListExtraMenu => _listExtraMenu ?? (_listExtraMenu = new MenuGroups());

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = CreateEntityMenu();
                }
                return _menu;
            }
        }

        /// <summary>
        /// The entity ribbon: the edition group (new, save, delete), the navigation group when the
        /// screen supports it, and the close group as last item.
        /// </summary>
        private MenuGroups CreateEntityMenu()
        {
            MenuGroups menu = new MenuGroups();
            menu.Caption = Title;
            MenuGroup entityGroup = new MenuGroup("EntityGroup", Title);

            MenuGroup editGroup = new MenuGroup("edit", Language.Translate(30425));
            editGroup.Items.Add(GetNewEntityMenu());
            editGroup.Items.Add(CreateMenuButton("save", Language.Translate(30427), "save", "16x16/save.png", "32x32/save.png", SaveEntity));
            editGroup.Items.Add(CreateMenuButton("delete", Language.Translate(30428), "delete", "16x16/delete.png", "32x32/delete.png", DeleteEntity));
            entityGroup.Items.Add(editGroup);

            if (SupportsNavigation)
            {
                MenuGroup navigationGroup = new MenuGroup("navigation", Language.Translate(30331));
                navigationGroup.Items.Add(CreateMenuButton("first", string.Empty, "first", "16x16/first.png", "32x32/first.png", p => NavigateFirst()));
                navigationGroup.Items.Add(CreateMenuButton("previous", string.Empty, "previous", "16x16/previous.png", "32x32/previous.png", p => NavigatePrevious()));
                navigationGroup.Items.Add(CreateMenuButton("next", string.Empty, "next", "16x16/next.png", "32x32/next.png", p => NavigateNext()));
                navigationGroup.Items.Add(CreateMenuButton("last", string.Empty, "last", "16x16/last.png", "32x32/last.png", p => NavigateLast()));
                entityGroup.Items.Add(navigationGroup);
            }

            MenuGroup closeGroup = new MenuGroup("CloseGroup", Language.Translate(30429));
            closeGroup.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
            MenuGroups lastButtons = new MenuGroups();
            lastButtons.Items.Add(closeGroup);
            entityGroup.LastItem = lastButtons;

            menu.Items.Add(entityGroup);
            return menu;
        }

        /// <summary>
        /// The "new" button of the ribbon: a plain button, or (with models) a split button whose
        /// list offers the saved entity models of the screen's type.
        /// </summary>
        protected MenuItem BuildNewEntityMenu(CommandParameter parameter, string icon)
        {
            string image = string.IsNullOrEmpty(icon) ? "application-add.png" : icon;
            return CreateMenuButton("new", Language.Translate(30426), parameter ?? new CommandParameter("new"), "16x16/" + image, "32x32/" + image, NewEntity);
        }

        /// <summary>
        /// Puts the screen's reports in a "reports" group of the ribbon (first: ahead of the other
        /// groups, else last before closing).
        /// </summary>
        protected void AddToReportsMenu(List<MenuButton> reports, bool first)
        {
            if (reports == null || reports.Count == 0)
            {
                return;
            }
            MenuGroup reportsGroup = new MenuGroup("ReportsGroup", Language.Translate(32687));
            foreach (MenuButton report in reports)
            {
                reportsGroup.Items.Add(report);
            }
            MenuGroup entityGroup = Menu.Items.Count > 0 ? Menu.Items[0] as MenuGroup : null;
            if (entityGroup == null)
            {
                Menu.Items.Add(reportsGroup);
            }
            else if (first)
            {
                entityGroup.Items.Insert(Math.Min(1, entityGroup.Items.Count), reportsGroup);
            }
            else
            {
                entityGroup.Items.Add(reportsGroup);
            }
        }

        protected virtual MenuItem GetNewEntityMenu()
        {
            return CreateMenuButton("new", Language.Translate(30426), "new", "16x16/application-add.png", "32x32/application-add.png", NewEntity);
        }

        public virtual void NewEntity(CommandParameter param)
        {
        }

        public void NewEntity() => NewEntity(null);

        public virtual void SaveEntity(CommandParameter param)
        {
        }

        public virtual void DeleteEntity(CommandParameter param)
        {
        }

        public virtual void EditEntity(CommandParameter param)
        {
        }

        protected virtual void NavigateFirst()
        {
        }

        protected virtual void NavigatePrevious()
        {
        }

        protected virtual void NavigateNext()
        {
        }

        protected virtual void NavigateLast()
        {
        }

        public void CloseView(CommandParameter param = null)
        {
            RaiseViewClosureRequest();
        }

        #endregion

        #region Save flow

        /// <summary>A save went through.</summary>
        protected virtual void OnResponseSuccess()
        {
            IsBeingEdited = false;
        }

        /// <summary>A save or delete was refused: the reasons are shown to the user.</summary>
        protected virtual void OnResponseUnsuccess(FunctionResponse response)
        {
            if (response != null)
            {
                response.ShowErrorMessage(true);
            }
        }

        /// <summary>Tells who opened this screen for an entity that it was saved.</summary>
        protected void OnEntitySaved(T entity)
        {
            OnEntitySavedEvent?.Invoke(this, new EntitySavedEventArgs<T>(entity));
        }

        /// <summary>A new entity, filled from the entity model marked default for the screen's type when there is one.</summary>
        public void NewDefaultModel()
        {
            NewEntity(null);
            var models = new RalnoRa.Presenter.EntityModelPresenter();
            EntityModel model = models.GetDefaultModel(ModelType);
            if (model != null)
                UpdateModel(models.ApplyEntityModel(model, Model), true);
        }

        /// <summary>Asks the view to put the extra fields being edited into the entity.</summary>
        public EventHandler UpdateExtraFieldsValuesRequest;

        protected void UpdateExtraFieldsValues()
        {
            UpdateExtraFieldsValuesRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The attached scripts may refuse the save of the shown entity.</summary>
        protected FunctionResponse Validate(CommandParameter param)
        {
            return ValidateScripts(false);
        }

        /// <summary>The attached scripts may refuse the delete of the shown entity.</summary>
        public override FunctionResponse ValidateDeletion()
        {
            return ValidateScripts(true);
        }

        private FunctionResponse ValidateScripts(bool forDelete)
        {
            FunctionResponse response = new FunctionResponse(true);
            foreach (IEntityScript script in EntityScripts)
            {
                FunctionResponse scriptResponse = script.OnValidating(Model, forDelete);
                if (scriptResponse != null)
                {
                    response.Merge(scriptResponse);
                }
            }
            return response;
        }

        /// <summary>Gives the attached scripts the screen, once it is built.</summary>
        protected void Initialize()
        {
            foreach (IEntityScript script in EntityScripts)
            {
                script.Initialize(this);
            }
        }

        /// <summary>Gives the attached scripts the screen (the screen passes itself).</summary>
        protected void Initialize(object viewModel)
        {
            Initialize();
        }

        /// <summary>Lets the attached scripts release the screen (on close or when it is collected).</summary>
        protected void Finalize(object viewModel)
        {
            foreach (IEntityScript script in EntityScripts)
            {
                script.Finalize(this);
            }
        }

        protected void OnCreate(object entity)
        {
            foreach (IEntityScript script in EntityScripts)
            {
                script.OnCreate(entity);
            }
        }

        protected void OnSaved(object entity, bool isNew)
        {
            foreach (IEntityScript script in EntityScripts)
            {
                script.OnSaved(entity, isNew);
            }
        }

        protected void OnDelete(object entity)
        {
            foreach (IEntityScript script in EntityScripts)
            {
                script.OnDelete(entity);
            }
        }

        public override void ViewClosed()
        {
            foreach (IEntityScript script in EntityScripts)
            {
                script.Finalize(this);
            }
            base.ViewClosed();
        }

        #endregion

        #region Extra fields

        /// <summary>
        /// A new entity starts with empty extra-field values: the registries of the key it takes
        /// are removed, so that no values of an entity deleted under the same key come back.
        /// </summary>
        protected void NewExtraFieldsRegistries()
        {
            DeleteExtraFieldsRegistries();
        }

        /// <summary>Removes the extra-field registries of the shown entity, in every extra table of its type.</summary>
        protected void DeleteExtraFieldsRegistries()
        {
            string[] keys = EntityKeysValues;
            if (keys == null || keys.Length == 0 || keys.All(string.IsNullOrEmpty))
            {
                return;
            }
            ExtraFieldsRegistryProvider provider = new ExtraFieldsRegistryProvider(typeof(ExtraFieldsRegistry).GetKeys(true));
            provider.DeleteAll(EntityType.Name, keys.Cast<object>().ToArray());
        }

        public string BaseViewId
        {
            get { return ViewId; }
        }

        public Type EntityType
        {
            get { return ModelType; }
        }

        public virtual bool LinkToEntityType
        {
            get { return false; }
        }

        public virtual string EntityTableName
        {
            get { return ModelType.Name; }
        }

        public virtual string[] EntityKeysValues
        {
            get { return BindingEntityKeysValues; }
        }

        public virtual ExtraFieldRegistryType ExtraFieldRegistryType
        {
            get { return ExtraFieldRegistryType.Any; }
        }

        public ExtraFieldRegistryType RegistryType
        {
            get { return ExtraFieldRegistryType; }
        }

        public List<EntityExtraField> ExtraFields
        {
            get { return _extraFields; }
            set
            {
                _extraFields = value;
                RaisePropertyChanged("ExtraFields");
            }
        }

        public List<ExtraFieldsTable> ExtraFieldsTables
        {
            get { return _extraFieldsTables; }
            set
            {
                _extraFieldsTables = value ?? new List<ExtraFieldsTable>();
                RaisePropertyChanged("ExtraFieldsTables");
                RaisePropertyChanged("SingleExtraTables");
                RaisePropertyChanged("MultipleExtraTables");
            }
        }

        public List<ExtraFieldsTable> SingleExtraTables
        {
            get { return _extraFieldsTables.Where(x => !x.AllowMultipleRegistries && AppliesTo(x)).OrderBy(x => x.Order).ToList(); }
        }

        public List<ExtraFieldsTable> MultipleExtraTables
        {
            get { return _extraFieldsTables.Where(x => x.AllowMultipleRegistries && AppliesTo(x)).OrderBy(x => x.Order).ToList(); }
        }

        /// <summary>A table limited to some values of the filter property applies only to entities holding one of them.</summary>
        private bool AppliesTo(ExtraFieldsTable table)
        {
            if (!AllowPropertyFilter || table.AllowedValuesKeys == null || table.AllowedValuesKeys.Count == 0)
            {
                return true;
            }
            return table.AllowedValuesKeys.Contains(CurrentPropertyValue);
        }

        public void SetExtraTables(List<ExtraFieldsTable> extraTables)
        {
            ExtraFieldsTables = extraTables;
        }

        /// <summary>
        /// Reads the extra tables defined for the screen's entity type and their fields (the
        /// settings loaded in GlobalVars).
        /// </summary>
        protected void LoadExtraTableList()
        {
            var tables = new List<ExtraFieldsTable>();
            var fields = new List<EntityExtraField>();
            Dictionary<string, ExtraFieldsTable> byName;
            if (ModelType != null && GlobalVars.GlobalDictionaryExtraTablesByType != null
                && GlobalVars.GlobalDictionaryExtraTablesByType.TryGetValue(ModelType.Name, out byName))
            {
                foreach (ExtraFieldsTable table in byName.Values)
                {
                    tables.Add(table);
                    Dictionary<string, EntityExtraField> tableFields;
                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable != null && GlobalVars.GlobalDictionaryExtraFieldsByTable.TryGetValue(table.Name, out tableFields))
                    {
                        fields.AddRange(tableFields.Values);
                    }
                }
            }
            _extraFields = fields;
            ExtraFieldsTables = tables;
            RaisePropertyChanged("ExtraFields");
        }

        /// <summary>
        /// The base handling of a notification the screen subscribed to: a change of the extra
        /// tables or fields of its type reloads them.
        /// </summary>
        protected void SubscriberUpdate(Type notifyingType, object entity, NotifyingAction action)
        {
            if (notifyingType == typeof(ExtraFieldsTable) || notifyingType == typeof(EntityExtraField))
            {
                LoadExtraTableList();
            }
        }

        public virtual bool AllowPropertyFilter
        {
            get { return false; }
        }

        public virtual Type PropertyType
        {
            get { return null; }
        }

        public virtual string PropertyPath
        {
            get { return null; }
        }

        public virtual Type PropertyValueType
        {
            get { return null; }
        }

        public virtual string PropertyDescription
        {
            get { return null; }
        }

        public virtual string PropertyValueMember
        {
            get { return null; }
        }

        public virtual string PropertyDisplayMember
        {
            get { return null; }
        }

        public virtual object CurrentPropertyValue
        {
            get
            {
                object value = null;
                if (!string.IsNullOrEmpty(PropertyPath) && _currentModel != null)
                {
                    RalnoRa.GC.Core.Utils.Utils.GetValue(PropertyPath, _currentModel, out value);
                }
                return value;
            }
        }

        public virtual IEnumerable<object> AllowedPropertyValues
        {
            get { return null; }
        }

        #endregion
    }
}
