/*
 * Fills an IEntityExtraFieldData with extra-field tables and fields taken from global
 * dictionaries, and saves its current lists through ConfigHelper. The non-generic Save and Load
 * use reflection to build the generic SaveSettings or LoadSettings for the object's runtime
 * EntityType, so callers need not know that type at compile time.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public static class EntityExtraFieldHelper
    {
        #region Save
        /// <summary>
        /// Looks up table templates by the entity type's Name, clones each table, and gathers the
        /// fields registered under each table's full name. The field objects are added as found
        /// rather than cloned. With no templates for the type, both lists are set empty. An
        /// exception raised before the two assignments is logged, shown as a warning, and leaves
        /// the object's lists unchanged.
        /// </summary>
        public static void LoadSettings<T>(IEntityExtraFieldData iEntityExtraField)
        {
            try
            {
                List<EntityExtraField> extraFields = new List<EntityExtraField>();
                List<ExtraFieldsTable> extraTables = new List<ExtraFieldsTable>();

                if (Utils.GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(iEntityExtraField.EntityType.Name))
                {
                    Dictionary<string, ExtraFieldsTable> extraTableTemplates = Utils.GlobalVars.GlobalDictionaryExtraTablesByType[iEntityExtraField.EntityType.Name];

                    foreach (ExtraFieldsTable extraTable in extraTableTemplates.Values)
                    {
                        extraTables.Add(extraTable.Clone());
                        if (Utils.GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(extraTable.GetFullTableName()))
                        {
                            extraFields.AddRange(Utils.GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()].Values);
                        }
                    }
                }

                iEntityExtraField.ExtraFields = extraFields;
                iEntityExtraField.ExtraFieldsTables = extraTables;

            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Utils.Localization.Language.Translate(33101), Utils.Localization.Language.Translate(33129) + ex.Message);
            }
        }

        /// <summary>
        /// Stores each list under its own primary id, with the settings class name as the secondary
        /// id. For entity type Customer that gives Customer.ExtraFields / EntityExtraFieldsSettings
        /// and Customer.ExtraFieldsTables / ExtraFieldsTablesSettings.
        /// </summary>
        public static void SaveSettings<T>(IEntityExtraFieldData iEntityExtraField)
        {
            if (iEntityExtraField != null)
            {
                ExtraFieldsTablesSettings extraTablesSettings = new ExtraFieldsTablesSettings() { ExtraTables = iEntityExtraField.ExtraFieldsTables };
                EntityExtraFieldsSettings extraFieldsSettings = new EntityExtraFieldsSettings() { ExtraFields = iEntityExtraField.ExtraFields };

                ConfigHelper.Save(typeof(T).Name + ".ExtraFields", extraFieldsSettings, SecondaryIdMode.Type);
                ConfigHelper.Save(typeof(T).Name + ".ExtraFieldsTables", extraTablesSettings, SecondaryIdMode.Type);
            }
        }

        public static void Save(IEntityExtraFieldData iEntityExtraField)
        {
            if (iEntityExtraField != null && iEntityExtraField.ExtraFields != null && iEntityExtraField.EntityType != null)
            {
                // GetMethod finds the method by name alone, so adding another public SaveSettings
                // would make it throw AmbiguousMatchException. Exceptions from SaveSettings reach
                // the caller wrapped in TargetInvocationException.
                typeof(EntityExtraFieldHelper).GetMethod("SaveSettings").MakeGenericMethod(iEntityExtraField.EntityType).Invoke(iEntityExtraField, new object[] { iEntityExtraField });
            }
        }

        public static void Load(IEntityExtraFieldData iEntityExtraField)
        {
            // Unlike Save, this does not require ExtraFields to be set beforehand.
            if (iEntityExtraField != null && iEntityExtraField.EntityType != null)
            {
                typeof(EntityExtraFieldHelper).GetMethod("LoadSettings").MakeGenericMethod(iEntityExtraField.EntityType).Invoke(iEntityExtraField, new object[] { iEntityExtraField });
            }
        }
        #endregion
    }
}
