/*
 * Stores and reloads per-view and per-entity settings by packing them into small settings objects
 * and handing them to the static ConfigHelper.Save and ConfigHelper.Load with a string key and a
 * SecondaryIdMode. ConfigHelper<T> pairs a value with two identifiers and turns it into a JSON
 * string and back through Json.NET. EntityExtraFieldHelper builds an entity's extra-field and
 * extra-table lists from the GlobalVars dictionaries and saves them, reaching its generic methods
 * through reflection when only a runtime Type is known. EntityModelSettings saves and loads panel
 * layout, either under a view id or under a key built from the model type and the current
 * property-filter value, so the same key rule has to be used by every Save and Load that should
 * meet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Framework
{
    #region ConfigHelper
    /// <summary>
    /// Holds one settings value together with a primary and a secondary identifier; Serialize and
    /// Deserialize only touch Data, while Id and SecondaryId are fixed by the constructor, so an
    /// instance made with the default constructor keeps both as null because neither property has a
    /// setter.
    /// </summary>
    public class ConfigHelper<T> : IConfig
    {

        /// <summary>
        /// id для доступа к конфигурационным данным
        /// </summary>
        private string _id;

        /// <summary>
        /// Дополнительный id для работы с конфигурационными данными
        /// </summary>
        private string _secondaryId;

        /// <summary>
        /// Сохраняемые конфигурационные данные
        /// </summary>
        private T _data;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ConfigHelper()
        {
        }

        /// <summary>
        /// Конструктор класса ConfigHelper
        /// </summary>
        /// <param name="id">Идентификатор конфигурационных данных. Сюда обычно записывается тип или имя объекта (например, сущность, вьюшка и т.д. для которого предназначен конфиг) (вместе с id пользователя образует ключ)</param>
        /// <param name="secondaryId">Второй идентификатор конфигурационных данных. Под этим ключом обычно хранится id пользователя</param>
        public ConfigHelper(string id, string secondaryId)
        {
            this._id = id;
            this._secondaryId = secondaryId;
        }

        /// <summary>
        /// Конструктор класса ConfigHelper
        /// </summary>
        /// <param name="id">Идентификатор конфигурационных данных. Сюда обычно записывается тип или имя объекта (например, сущность, вьюшка и т.д. для которого предназначен конфиг) (вместе с id пользователя образует ключ)</param>
        /// <param name="secondaryId">Второй идентификатор конфигурационных данных. Под этим ключом обычно хранится id пользователя</param>
        /// <param name="data">Конфигурационные данные</param>
        public ConfigHelper(string id, string secondaryId, T data)
        {
            this._id = id;
            this._secondaryId = secondaryId;
            this._data = data;
        }

        /// <summary>
        /// Конфигурационные данные
        /// </summary>
        public T Data
        {
            get { return this._data; }
            set { this._data = value; }
        }

        /// <summary>
        /// idентификатор
        /// </summary>
        public string Id
        {
            get { return this._id; }
        }

        /// <summary>
        /// Доп. идентификатор
        /// </summary>
        public string SecondaryId
        {
            get { return this._secondaryId; }
        }

        /// <summary>
        /// Сериализация
        /// </summary>
        /// <returns>Строковое представление конфигурационных данных</returns>
        public string Serialize()
        {
            // Json.NET writes a null Data as the text "null", so an empty holder still gives a
            // string that Deserialize can read back.
            string result = JsonConvert.SerializeObject(this._data);
            return result;
        }

        /// <summary>
        /// Десериализация
        /// </summary>
        /// <param name="objectString">Строковое представление конфигурационных данных</param>
        /// <returns>Признак успешной десериализации</returns>
        public bool Deserialize(string objectString)
        {
            // Overwrites Data with whatever Json.NET builds from the text, and "null" gives
            // default(T); a parse error surfaces as an exception from JsonConvert rather than a
            // false result, so the caller has to be ready to catch it.
            this._data = JsonConvert.DeserializeObject<T>(objectString);
            return true;
        }
    }
    #endregion

    #region EntityModelSettings

    /// <summary>
    /// Настройки элемента модели сущности
    /// </summary>
    public abstract class DetailDescriptor : ICloneable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Идентификатор элемента настройки (автогенерируемое)
        /// </summary>
        private string _id;

        /// <summary>
        /// Идентификатор элемента настройки (автогенерируемое)
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Заголовок элемента
        /// </summary>
        private string _header;

        /// <summary>
        /// Заголовок элемента
        /// </summary>
        public string Header
        {
            get { return _header; }
            // Header and BindingFieldName raise PropertyChanged when set, so bound views refresh;
            // Id, DataTemplateUri and DataTemplateKey change without any notification.
            set { _header = value; this.OnPropertyChanged("Header"); }
        }

        /// <summary>
        /// Связанное поле бины
        /// </summary>
        private string _bindingFieldName;

        /// <summary>
        /// Связанное поле бины
        /// </summary>
        public string BindingFieldName
        {
            get { return _bindingFieldName; }
            set { _bindingFieldName = value; this.OnPropertyChanged("BindingFieldName"); }
        }

        /// <summary>
        /// Uri на дататемплейт для поля на детайле (поле, а не группа полей)
        /// </summary>
        private string _dataTemplateUri;

        /// <summary>
        /// Uri на дататемплейт для поля на детайле (поле, а не группа полей)
        /// </summary>
        public string DataTemplateUri
        {
            get { return _dataTemplateUri; }
            set { _dataTemplateUri = value; }
        }

        /// <summary>
        /// Ключ в словаре ресурсов на дататемплейт для поля на детайле
        /// </summary>
        private string _dataTemplateKey;

        /// <summary>
        /// Ключ в словаре ресурсов на дататемплейт для поля на детайле
        /// </summary>
        public string DataTemplateKey
        {
            get { return _dataTemplateKey; }
            set { _dataTemplateKey = value; }
        }

        /// <summary>
        /// Each new descriptor gets a fresh GUID string as its Id, so two descriptors made with the
        /// same field and header still differ by Id; header may be left null.
        /// </summary>
        public DetailDescriptor(string bindingFieldName,string header=null)
        {
            this._id = Guid.NewGuid().ToString();
            this._bindingFieldName = bindingFieldName;
            this._header = header;
        }

        /// <summary>
        /// Each concrete descriptor decides how deep its copy goes.
        /// </summary>
        public abstract object Clone();


        /// <summary>
        /// The values start at 1, so the default 0 of this enum matches none of the named kinds.
        /// </summary>
        public enum DetailDescriptorTypes
        {
            Grid = 1,
            Extrafields = 2,
            Card = 3
        }

        /// <summary>
        /// Lets code branch on the kind of a descriptor (grid, extra fields or card) without
        /// checking its concrete type.
        /// </summary>
        public abstract DetailDescriptorTypes DetailDescriptorType{get;}

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // Reading the event into the check and then invoking it separately means a handler
            // removed between the two steps could leave a null delegate; with no subscribers
            // nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    #endregion
    #region ExtraFieldsTablesSettings
    /// <summary>
    /// Настройки для доп. таблиц
    /// </summary>
    public class ExtraFieldsTablesSettings
    {
        /// <summary>
        /// Список доп. таблиц
        /// </summary>
        private List<ExtraFieldsTable> _extraTables;

        /// <summary>
        /// Список доп. таблиц
        /// </summary>
        public List<ExtraFieldsTable> ExtraTables
        {
            // Wrapper that exists so the table list can be passed to ConfigHelper.Save as one
            // object under its own key.
            get { return _extraTables; }
            set { _extraTables = value; }

        }
    }
    #endregion
    #region EntityExtraFieldsSettings
    /// <summary>
    /// Доп. поля для сущности
    /// </summary>
    public class EntityExtraFieldsSettings
    {
        /// <summary>
        /// Список доп. полей
        /// </summary>
        private List<EntityExtraField> _extraFields;

        /// <summary>
        /// Список доп. полей
        /// </summary>
        public List<EntityExtraField> ExtraFields
        {
            // Wrapper that exists so the field list can be passed to ConfigHelper.Save as one
            // object under its own key.
            get { return _extraFields; }
            set { _extraFields = value; }
        }
    }
    #endregion
    /// <summary>
    /// Помочник по работе с доп. полями и таблицами
    /// </summary>
    public static class EntityExtraFieldHelper
    {
        /// <summary>
        /// Fills ExtraFields and ExtraFieldsTables from the global caches, keyed by the entity
        /// type's Name; the type parameter is what lets Load reach this method through
        /// MakeGenericMethod.
        /// </summary>
        public static void LoadSettings<T>(IEntityExtraFieldData iEntityExtraField)
        {
            try
            {
                List<EntityExtraField> lstExtraFields = new List<EntityExtraField>();
                List<ExtraFieldsTable> lstExtraFieldsTables = new List<ExtraFieldsTable>();
                // An entity type with no entry in the table cache ends up with two empty lists
                // instead of null.
                if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(iEntityExtraField.EntityType.Name))
                {
                    Dictionary<string, ExtraFieldsTable> dict = GlobalVars.GlobalDictionaryExtraTablesByType[iEntityExtraField.EntityType.Name];
                    foreach (ExtraFieldsTable extraTable in dict.Values)
                    {
                        // Tables are cloned before they are handed to the entity, so edits on the
                        // entity's list do not change the entries kept in GlobalVars.
                        lstExtraFieldsTables.Add(extraTable.Clone());
                        // Fields are looked up by the table's full name; a table with no entry in
                        // the field cache adds no fields but is still listed.
                        if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(extraTable.GetFullTableName()))
                        {
                            lstExtraFields.AddRange(GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()].Values);
                        }
                    }
                }

                // Both lists are assigned only after both have been built, so a failure part way
                // leaves the entity's earlier lists in place.
                iEntityExtraField.ExtraFields = lstExtraFields;
                iEntityExtraField.ExtraFieldsTables = lstExtraFieldsTables;
            }
            catch (Exception ex)
            {
                // The error is logged and shown to the user rather than rethrown, so the caller of
                // Load does not see it.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(33101), Language.Translate(33129) + ex.Message);
            }
        }

        /// <summary>
        /// Saves the two lists under keys built from the entity type name, for example type Order
        /// gives "Order.ExtraFields" and "Order.ExtraFieldsTables", both with SecondaryIdMode.Type.
        /// </summary>
        public static void SaveSettings<T>(IEntityExtraFieldData iEntityExtraField)
        {
            if (iEntityExtraField != null)
            {
                // The wrappers hold the entity's own list references; the lists are passed as they
                // are.
                ExtraFieldsTablesSettings settingsExtraFieldsTables = new ExtraFieldsTablesSettings() { ExtraTables = iEntityExtraField.ExtraFieldsTables };
                EntityExtraFieldsSettings settingsExtraFields = new EntityExtraFieldsSettings() { ExtraFields = iEntityExtraField.ExtraFields };

                //ExtraFields
                ConfigHelper.Save<EntityExtraFieldsSettings>(typeof(T).Name + ".ExtraFields", settingsExtraFields, SecondaryIdMode.Type);
                ConfigHelper.Save<ExtraFieldsTablesSettings>(typeof(T).Name + ".ExtraFieldsTables", settingsExtraFieldsTables, SecondaryIdMode.Type);
            }
        }

        /// <summary>
        /// Сохранение настроек для иммитированной сущности
        /// </summary>
        /// <param name="iEntityExtraField"></param>
        public static void Save(IEntityExtraFieldData iEntityExtraField)
        {
            // Saving needs a non-null ExtraFields list and a known EntityType; when
            // ExtraFieldsTables is null it is still wrapped and saved.
            if (iEntityExtraField != null && iEntityExtraField.ExtraFields != null && iEntityExtraField.EntityType != null)
            {
                // GetMethod by name finds the public static SaveSettings, and MakeGenericMethod
                // binds T to the runtime entity type so typeof(T).Name in the keys becomes that
                // type's name.
                MethodInfo method = typeof(EntityExtraFieldHelper).GetMethod("SaveSettings").MakeGenericMethod(iEntityExtraField.EntityType);
                // For a static method the target argument of Invoke is ignored; the entity is
                // passed again as the only parameter.
                method.Invoke(iEntityExtraField, new object[] { iEntityExtraField });
            }
        }

        /// <summary>
        /// Загрузка доп. таблиц и полей для сущности 
        /// </summary>
        /// <param name="iEntityExtraField"></param>
        public static void Load(IEntityExtraFieldData iEntityExtraField)
        {
            // Same reflective route as Save, binding LoadSettings<T> to the runtime entity type;
            // nothing happens when the entity or its type is null.
            if (iEntityExtraField != null && iEntityExtraField.EntityType != null)
            {
                MethodInfo method = typeof(EntityExtraFieldHelper).GetMethod("LoadSettings").MakeGenericMethod(iEntityExtraField.EntityType);
                method.Invoke(iEntityExtraField, new object[] { iEntityExtraField });
            }
        }
    }

    /// <summary>
    /// Настройки для визуальной модели сущности (количество экранов детайла и их содержимое (пока только для КМ))
    /// </summary>
    public class EntityModelSettings
    {
        /// <summary>
        /// Количество детайлов (не считая понели управления)
        /// </summary>
        private int _panelsCount;

        /// <summary>
        /// Количество детайлов (не считая понели управления)
        /// </summary>
        public int PanelsCount
        {
            get { return _panelsCount; }
            set { _panelsCount = value; }

        }

        /// <summary>
        /// Состав детайлов, используемых с данном представлении
        /// </summary>
        private List<string> _savedPanels;

        /// <summary>
        /// Состав детайлов, используемых с данном представлении
        /// </summary>
        public List<string> SavedPanels
        {
            get { return _savedPanels; }
            set { _savedPanels = value; }

        }

        /// <summary>
        /// Строковое описание списка и его параметров поиска
        /// </summary>
        private string _layoutManagerString;

        /// <summary>
        /// Строковое описание списка и его параметров поиска
        /// </summary>
        public string LayoutManagerString
        {
            get { return _layoutManagerString; }
            set { _layoutManagerString = value; }
        }


        /// <summary>
        /// Only builds an EntityModelSettings from the three values and returns it; nothing is
        /// written to storage here.
        /// </summary>
        public static EntityModelSettings SaveDefaultSettings(string layoutManagerString, List<string> savedPanels, int panelsCount)
        {
            EntityModelSettings ems = new EntityModelSettings() { PanelsCount = panelsCount, SavedPanels = savedPanels, LayoutManagerString = layoutManagerString };
            return ems;
        }

        /// <summary>
        /// Chooses a storage key and saves synchronously; the key rule here has to match the one in
        /// Load, or saved layouts will not be found.
        /// </summary>
        public static void Save(ViewModelBase viewModel, EntityModelSettings ems, bool useViewId = false, string SettingViewId = null)
        {
            
            if (useViewId)
            {
                // With useViewId the key is the view's ViewId, unless a non-empty SettingViewId is
                // given, which then wins.
                string key = viewModel.ViewId;
                if (!String.IsNullOrEmpty(SettingViewId))
                {
                    key = SettingViewId;
                }
                ConfigHelper.Save<EntityModelSettings>(key, ems, SecondaryIdMode.User);
            }
            else
            {
                // Default key, for example model type Order gives "Order.EntityModelSettings"; it
                // is used when the view model is not IEntityExtraFieldData, when property
                // filtering is off, or when CurrentPropertyValue is null.
                string key = viewModel.ModelType.Name + "." + typeof(EntityModelSettings).Name;
                IEntityExtraFieldData iEntityExtraField = viewModel as IEntityExtraFieldData;
                if (iEntityExtraField != null)
                {
                    if (iEntityExtraField.AllowPropertyFilter && iEntityExtraField.CurrentPropertyValue != null)
                    {
                        Type type = iEntityExtraField.CurrentPropertyValue.GetType();
                        var types = type.GetInterfaces();
                        if (types.Count() > 0)
                        {
                            bool refreshKey=false;
                            foreach (var t in types)
                            {
                                // A filter value that implements IDictionary<,> for some type
                                // arguments is keyed by its dictionary keys rather than by its
                                // ToString text.
                                if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                                {
                                    string keyDictEntityExtraField = "";
                                    IDictionary currentPropertyDictionary = (IDictionary)iEntityExtraField.CurrentPropertyValue;
                                    foreach (var currKey in currentPropertyDictionary.Keys)
                                    {
                                        // Keys are joined in the order the dictionary lists them,
                                        // each followed by an underscore.
                                        keyDictEntityExtraField += currKey + "_";
                                    }
                                    // Keys "A" and "B" on model Order give
                                    // "Order_A_B_EntityModelSettings"; an empty dictionary gives
                                    // "Order_EntityModelSettings", and in this form no dot comes
                                    // before the type name.
                                    key = viewModel.ModelType.Name + "_" + keyDictEntityExtraField + typeof(EntityModelSettings).Name;
                                    refreshKey = true;
                                }
                            }
                            if (!refreshKey)
                            {
                                // A filter value of 5 on model Order gives
                                // "Order_5.EntityModelSettings", using the value's string form.
                                key = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, iEntityExtraField.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                            }
                        }
                        else
                        {
                            // A type with no interfaces at all gets the same value-based key as
                            // the non-dictionary case.
                            key = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, iEntityExtraField.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                        }
                    }
                }
           
                // Every non-view-id route ends here with SecondaryIdMode.User, so settings are
                // stored per user.
                ConfigHelper.Save<EntityModelSettings>(key, ems, SecondaryIdMode.User);
            }
        }
        /// <summary>
        /// Same key rule as the other Save, but the settings object is built and stored on a
        /// BackgroundWorker thread, and the method returns before anything is written.
        /// </summary>
        public static void Save(ViewModelBase viewModel, string layoutSettings, List<string> savedPanels, int panelsCount, bool useViewId = false, string SettingViewId = null)
        {
            // No RunWorkerCompleted handler is attached, so the caller gets no signal when the
            // save ends or fails.
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += (param0, param1) =>
            {
                // The lambda captures savedPanels by reference, so changes made to that list
                // before the worker runs are what gets saved.
                EntityModelSettings ems = new EntityModelSettings() { PanelsCount = panelsCount, SavedPanels = savedPanels, LayoutManagerString = layoutSettings };
                if (useViewId)
                {
                    string key = viewModel.ViewId;
                    if (!String.IsNullOrEmpty(SettingViewId))
                    {
                        key = SettingViewId;
                    }
                    ConfigHelper.Save<EntityModelSettings>(key, ems, SecondaryIdMode.User);
                }
                else
                {
                    string key = viewModel.ModelType.Name + "." + typeof(EntityModelSettings).Name;
                    IEntityExtraFieldData iEntityExtraField = viewModel as IEntityExtraFieldData;
                    if (iEntityExtraField != null)
                    {
                        if (iEntityExtraField.AllowPropertyFilter && iEntityExtraField.CurrentPropertyValue != null)
                        {

                            Type type = iEntityExtraField.CurrentPropertyValue.GetType();
                            var types = type.GetInterfaces();
                            if (types.Count() > 0)
                            {
                                bool refreshKey = false;
                                foreach (var t in types)
                                {
                                    if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                                    {
                                        string keyDictEntityExtraField = "";
                                        IDictionary currentPropertyDictionary = (IDictionary)iEntityExtraField.CurrentPropertyValue;
                                        foreach (var currKey in currentPropertyDictionary.Keys)
                                        {
                                            keyDictEntityExtraField += currKey + "_";
                                        }
                                        key = viewModel.ModelType.Name + "_" + keyDictEntityExtraField + typeof(EntityModelSettings).Name;
                                        refreshKey = true;
                                    }
                                }
                                if (!refreshKey)
                                {
                                    key = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, iEntityExtraField.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                                }
                            }
                            else
                            {
                                key = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, iEntityExtraField.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                            }
                           
                        }
                    }
                    ConfigHelper.Save<EntityModelSettings>(key, ems, SecondaryIdMode.User);
                }
            };
            // Starts the work on a thread-pool thread; viewModel is read from that thread while
            // building the key.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Mirrors the key rule of Save, so a layout saved with a given viewModel, filter value and
        /// view-id choice is found again with the same arguments.
        /// </summary>
        public static EntityModelSettings Load(ViewModelBase viewModel, bool useViewId = false, string SettingViewId = null)
        {
            EntityModelSettings ems = null;

            if (useViewId)
            {
                string key = viewModel.ViewId;
                if (!String.IsNullOrEmpty(SettingViewId))
                {
                    key = SettingViewId;
                }
                // Any failure while loading is swallowed and leaves the result null, the same as
                // when nothing has been saved yet.
                try
                {
                    ems = ConfigHelper.Load<EntityModelSettings>(key, SecondaryIdMode.User);
                }
                catch { }
            }
            else
            {
                // Default key "Model.EntityModelSettings", replaced below by the dictionary-keys
                // form or the value form when property filtering is on and a filter value is set.
                string key = viewModel.ModelType.Name + "." + typeof(EntityModelSettings).Name;
                IEntityExtraFieldData iEntityExtraField = viewModel as IEntityExtraFieldData;
                if (iEntityExtraField != null)
                {
                    if (iEntityExtraField.AllowPropertyFilter && iEntityExtraField.CurrentPropertyValue != null)
                    {

                        Type type = iEntityExtraField.CurrentPropertyValue.GetType();
                        var types = type.GetInterfaces();
                        if (types.Count() > 0)
                        {
                            bool refreshKey = false;
                            foreach (var t in types)
                            {
                                if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                                {
                                    string keyDictEntityExtraField = "";
                                    IDictionary currentPropertyDictionary = (IDictionary)iEntityExtraField.CurrentPropertyValue;
                                    foreach (var currKey in currentPropertyDictionary.Keys)
                                    {
                                        keyDictEntityExtraField += currKey + "_";
                                    }
                                    key = viewModel.ModelType.Name + "_" + keyDictEntityExtraField + typeof(EntityModelSettings).Name;
                                    refreshKey = true;
                                }
                            }
                            if (!refreshKey)
                            {
                                key = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, iEntityExtraField.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                            }
                        }
                        else
                        {
                            key = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, iEntityExtraField.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                        }
                    }
                }

                // An error here, for example unreadable stored data, is ignored and the method
                // returns null.
                try
                {
                    ems = ConfigHelper.Load<EntityModelSettings>(key, SecondaryIdMode.User);
                }
                catch { }
            }
            // Callers have to treat null as "no saved layout" and fall back to their defaults.
            return ems;
        }
    }
}
