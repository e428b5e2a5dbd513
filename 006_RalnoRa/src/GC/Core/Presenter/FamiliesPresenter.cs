/*
 * Serves item groups (families) to the rest of the program from the shared in-memory list
 * GlobalVars.GlobalListItemGroups, and keeps that list in step with the database. Save, Delete and
 * UpdateIdParent call ItemGroupProvider first, then raise DataOperationsManager events and change
 * the cached list only when the provider reports success. Lookups read only the cached list. The
 * import members build a grid column set from Config.Fields and turn each DataRow into an
 * ItemGroupBE. Parse creates either a clone of an existing group or a new group preset from the
 * default entity model. The Find overloads run the shared search and return the chosen id and
 * description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    public class FamiliesPresenter : PresenterBase<ItemGroupBE>, ISwiftImport, RalnoRa.GC.Reports.Utils.IEntityLookup<ItemGroupBE, int>
    {
        private ItemGroupProvider itemGroupProvider = new ItemGroupProvider();
        private EntityModelPresenter _modelPresenter;
        
        #region Metodos
        
        /// <summary>
        /// Returns the shared global list itself, not a copy, so any change a caller makes to it
        /// changes the cache every other presenter reads.
        /// </summary>
        public override List<ItemGroupBE> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalListItemGroups;
        }

        /// <summary>
        /// The generic key is turned into a string and then parsed as an int, so the key 12 and the
        /// key "12" both find Id 12; a key that does not parse returns null without searching.
        /// </summary>
        public override ItemGroupBE GetEntity<K>(K id)
        {
            if (int.TryParse((string)Convert.ChangeType(id, typeof(string)), out int idNum))
            {
                return GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == idNum);
            }
            return null;
        }

        /// <summary>
        /// The cache is touched only after the provider save succeeds. Any exception, including one
        /// from the cache update, makes the method return false.
        /// </summary>
        public override bool Save(ItemGroupBE value, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    if (itemGroupProvider.Save(value, true))
                    {
                        DataOperationsManager.OnCreate(value);
                        GlobalVars.GlobalListItemGroups.Add(value);
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (itemGroupProvider.Save(value, false))
                    {
                        DataOperationsManager.OnUpdate(value);
                        // The group is found by Id and its slot is replaced with the saved
                        // instance, so later lookups return the same object that was saved.
                        int index = GlobalVars.GlobalListItemGroups.FindIndex(x => x.Id == value.Id);
                        GlobalVars.GlobalListItemGroups[index] = value;
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// When the user's preference asks for confirmation, deletion goes ahead only on a Yes
        /// answer. Otherwise result keeps its Yes default and the delete runs without a prompt.
        /// </summary>
        public override bool Delete(ItemGroupBE value)
        {
            MessageResult result = MessageResult.Yes;
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate("Configurations_cm_ConfirmDelete"), Language.Translate("Configurations_cm_SelectedFamily"), MessageButton.YesNo, MessageImage.Question);
            }
            if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                try
                {
                    // The provider delete runs first; the event, the removal from the cache and
                    // the success message follow only if it returns true.
                    if (itemGroupProvider.Delete(value))
                    {
                        DataOperationsManager.OnDelete(value);
                        int index = GlobalVars.GlobalListItemGroups.FindIndex(x => x.Id == value.Id);
                        GlobalVars.GlobalListItemGroups.RemoveAt(index);
                        MessageDispatcher.ViewMessage(Language.Translate("Common_cm_ApplicationNameFull"), Language.Translate("LastPhoto_Configurations_cm_PovoacaoSuccessDelete") + " \"" + value.Description + "\" " + Language.Translate("NationalitiesPresenter_Deleted"));
                        return true;
                    }
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate("Common_cm_ApplicationNameFull"), Language.Translate("LastPhoto_Configurations_cm_PovoacaoNotDeleted"));
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// The untyped overloads cast with as, so a value of another type reaches the typed method
        /// as null.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save(value as ItemGroupBE, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete(value as ItemGroupBE);
        }

        public ItemGroupBE GetItemGroupByid(int id)
        {
            return GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// The suggestion comes from the provider, not from the cached list.
        /// </summary>
        public int GetNextFreeItemGroupId()
        {
            return itemGroupProvider.GetNextSugestedId();
        }

        #endregion

        #region Propriedades

        public override bool AllowTreeViewSearch
        {
            get
            {
                return true;
            }
        }

        #endregion

        public override string KeyFieldName
        {
            get { return "Id"; }
        }

        /// <summary>
        /// KeyFieldName and ParentFieldName name the ItemGroupBE properties that link each group to
        /// its parent, which the tree view search uses.
        /// </summary>
        public override string ParentFieldName
        {
            get { return "IdParent"; }
        }

        public Type ModelType => typeof(ItemGroupBE);

        public PresenterBase Presenter => this;

        public SwiftImportConfig Config { get; set; }
        public SwiftImportDataSource Source { get; set; }

        /// <summary>
        /// Import validation accepts every entity.
        /// </summary>
        public FunctionResponse Validate(object entity)
        {
            return new FunctionResponse() { Success = true };
        }

        #region Mover Familia

        /// <summary>
        /// Moves a family under a new parent. The database is updated first, and then the cached
        /// item is updated in place. It returns true only when both steps succeed, so a group
        /// missing from the cache gives false even after the provider update.
        /// </summary>
        internal bool UpdateIdParent(int sourceId, int parentId)
        {
            if (itemGroupProvider.UpdateIdParent(sourceId, parentId))
            {
                ItemGroupBE item = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == sourceId);
                if (item != null)
                {
                    item.IdParent = parentId;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Import Config

        public List<ImportDataField> GetFields()
        {
            return new List<ImportDataField>(RalnoRa.Utils.Extensions.GetSwiftImportFields(typeof(ItemGroupBE), true, true));
        }

        /// <summary>
        /// Builds one column per configured field that has a DataHeader and names a property of
        /// ItemGroupBE. VisibleIndex is taken from columns.Count, so the indexes stay in field
        /// order with no gaps: if fields A, B and C are configured and B has no header, A gets 0
        /// and C gets 1.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Column> GetColumns()
        {
            System.Collections.ObjectModel.ObservableCollection<Column> columns = new System.Collections.ObjectModel.ObservableCollection<Column>();
            List<ImportDataField> fields = Config.Fields;
            var properties = TypeDescriptor.GetProperties(typeof(ItemGroupBE));
            for (int i = 0; i < fields.Count; i++)
            {
                if (!string.IsNullOrEmpty(fields[i].DataHeader))
                {
                    // The descriptor lookup ignores case, but GetProperty matches exactly. A field
                    // whose name differs only in case therefore falls to the plain 100-wide column
                    // below.
                    PropertyDescriptor prop = properties.Find(fields[i].FieldName, true);
                    if (prop != null)
                    {
                        PropertyInfo info = prop.ComponentType.GetProperty(fields[i].FieldName);
                        if (info != null)
                        {
                            Column c = info.GetColumn();
                            if (c != null)
                            {
                                c.VisibleIndex = columns.Count;
                                columns.Add(c);
                            }
                        }
                        else
                        {
                            Column col = new Column(true)
                            {
                                FieldName = prop.Name,
                                FieldCaption = prop.Name,
                                PropertyType = prop.PropertyType,
                                Width = 100,
                                VisibleIndex = columns.Count
                            };
                            columns.Add(col);
                        }
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// Needs a configured field named "id" (any case) whose header is a column of the row. A
        /// missing column, a value that does not parse as an int, or the value 0 all give id 0, and
        /// the row yields null.
        /// </summary>
        public object Parse(DataRow tableRow, out bool isNew)
        {
            isNew = true;
            int id = 0;
            List<ImportDataField> fields = Config.Fields;
            ImportDataField keyField = fields.FirstOrDefault(x => x.FieldName.Equals("id", StringComparison.InvariantCultureIgnoreCase));
            if (keyField != null)
            {
                if (tableRow.Table.Columns.Contains(keyField.DataHeader))
                {
                    int.TryParse(tableRow[keyField.DataHeader].ToString(), out id);
                }
            }
            if (id == 0)
            {
                return null;
            }

            ItemGroupBE existeItemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == id);
            if (existeItemGroup != null)
            {
                // An existing group is cloned, so the values imported below do not change the
                // cached instance before it is saved; isNew becomes false so the caller updates
                // rather than inserts.
                existeItemGroup = existeItemGroup.Clone();
                isNew = false;
            }
            else
            {
                existeItemGroup = new ItemGroupBE();
                // A new group starts from the default entity model when one exists, so imported
                // columns overwrite only the fields they carry.
                EntityModel model = ModelPresenter.GetDefaultModel(existeItemGroup.GetType());
                if (model != null)
                {
                    existeItemGroup = ModelPresenter.ApplyEntityModel(model, existeItemGroup);
                }
            }

            var properties = TypeDescriptor.GetProperties(typeof(ItemGroupBE));
            foreach (DataColumn column in tableRow.Table.Columns)
            {
                string colName = column.ColumnName;
                // Several fields may share one header, so a single column can fill more than one
                // property.
                foreach (ImportDataField field in fields.FindAll(x => x.DataHeader != null && x.DataHeader.Equals(colName)))
                {
                    PropertyDescriptor prop = properties.Find(field.FieldName, true);
                    if (prop != null)
                    {
                        object value = tableRow[colName];
                        // For nullable properties, DBNull becomes null and any other value is
                        // converted to the underlying type.
                        if (Nullable.GetUnderlyingType(prop.PropertyType) != null)
                        {
                            if (value is DBNull)
                            {
                                value = null;
                            }
                            else
                            {
                                // Boolean columns may hold text digits. "1" is parsed to the int
                                // 1, and Convert.ChangeType then turns 1 into true and 0 into
                                // false.
                                if (value is string && Nullable.GetUnderlyingType(prop.PropertyType) == typeof(bool) && int.TryParse((string)value, out int val))
                                {
                                    value = val;
                                }

                                value = Convert.ChangeType(value, Nullable.GetUnderlyingType(prop.PropertyType));
                            }
                        }
                        else
                        {
                            if (value is string && prop.PropertyType == typeof(bool) && int.TryParse((string)value, out int val))
                            {
                                value = val;
                            }

                            value = Convert.ChangeType(value, prop.PropertyType);
                        }

                        prop.SetValue(existeItemGroup, value);
                    }
                }
            }
            return existeItemGroup;
        }

        public bool ShowMessages => true;

        /// <summary>
        /// Created on first use, so only imports that create new groups pay for the model
        /// presenter.
        /// </summary>
        private EntityModelPresenter ModelPresenter
        {
            get
            {
                if (_modelPresenter == null)
                {
                    _modelPresenter = new EntityModelPresenter();
                }
                return _modelPresenter;
            }
        }

        #endregion

        /// <summary>
        /// The parent argument is ignored, so this overload searches exactly as the overload
        /// without it does.
        /// </summary>
        public ItemGroupBE Find(object parent, string searchString, out int id, out string description)
        {
            return Find(searchString, out id, out description);
        }
        public ItemGroupBE Find(string searchString, out int FamilyId, out string description)
        {
            FamilyId = 0; description = string.Empty;
            ItemGroupBE entity = new ItemGroupBE();
            // Runs the shared entity search over this presenter. When nothing is chosen, the
            // outputs stay 0 and empty.
            entity = Search.FindEntity(this, entity, searchString, false, false, false);
            if (entity != null)
            {
                FamilyId = entity.Id; description = entity.Description;
            }
            return entity;
        }
        public ItemGroupBE Find(object parent, List<ItemGroupBE> list, string searchString, out int FamilyId, out string description)
        {
            FamilyId = 0; description = string.Empty;
            ItemGroupBE entity = new ItemGroupBE();
            // Same as above, but searches only the supplied list instead of the presenter's data.
            entity = Search.FindEntity(list, entity, searchString, false, null);
            if (entity != null)
            {
                FamilyId = entity.Id; description = entity.Description;
            }
            return entity;
        }
        public string GetDescription(ref int Id, out ItemGroupBE Entity)
        {
            // The entity is fetched through the lookup service's presenter for ItemGroupBE, not
            // directly from this instance. Id is read but not changed, and an unknown id gives an
            // empty description and a null Entity.
            ItemGroupBE value = ((PresenterBase<ItemGroupBE>)Services.EntityLookupService.GetService(typeof(ItemGroupBE))).GetEntity(Id);
            Entity = value;
            if (value != null)
            {
                return value.Description;
            }
            else
            {
                return "";
            }
        }
        public void GetKeyAndDescription(ItemGroupBE value, out int Id, out string Description)
        {
            Id = 0; Description = "";
            if (value != null)
            {
                Id = value.Id; Description = value.Description;
            }
        }
    }

}
