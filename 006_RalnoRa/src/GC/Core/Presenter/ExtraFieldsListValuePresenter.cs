/*
 * Edits the list of choices stored in one extra field's Values dictionary, presenting each
 * key/value pair as an ExtraFieldsListValue row with Id taken from the key. Save and Delete first
 * change the dictionary in memory. SaveSettings then writes the whole field as JSON into its
 * settings record and replaces the copy cached in GlobalVars, so the stored record and the cache
 * follow the same edits. A new entry gets a key one above the current largest key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class ExtraFieldsListValuePresenter : RalnoRa.Framework.PresenterBase<ExtraFieldsListValue>
    {

        #region variables

        /// <summary>
        /// Set once by the constructor; every method reads or mutates this field's Values
        /// dictionary.
        /// </summary>
        EntityExtraField _extraField;

        #endregion variables
        #region constructor

        /// <summary>
        /// Inicializa uma nova instancia da classe <see cref="ExtraFieldsListValuePresenter"/>.
        /// </summary>
        public ExtraFieldsListValuePresenter(EntityExtraField field)
        {
            _extraField = field;
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Looks up the settings record by the field's Guid string; when none exists nothing is
        /// stored or cached, although the in-memory change stays. The cache replacement happens
        /// only when the field's Name is already present under the table key, and that key itself
        /// must exist in the outer dictionary or the indexer throws.
        /// </summary>
        private void SaveSettings()
        {
            ExtraTablesAndFieldsSettingsProvider etfProvider = new ExtraTablesAndFieldsSettingsProvider();

            ExtraTablesAndFieldsSettings etfSettings = etfProvider.Get(_extraField.Guid.ToString());

            if (etfSettings != null)
            {
                etfSettings.Data = Newtonsoft.Json.JsonConvert.SerializeObject(_extraField);

                etfProvider.Save(etfSettings, false);

                // For example, TableName "Items" and TypeName "T" give the cache key
                // "Items_T_extrafields".
                string key = string.Format("{0}_{1}_extrafields", _extraField.TableName, etfSettings.TypeName);

                if (GlobalVars.GlobalDictionaryExtraFieldsByTable[key].ContainsKey(_extraField.Name))
                {
                    GlobalVars.GlobalDictionaryExtraFieldsByTable[key][_extraField.Name] = _extraField;
                }
            }
        }

        /// <summary>
        /// Builds a new list on every call, in dictionary enumeration order, so edits to the
        /// returned objects reach the field only through Save.
        /// </summary>
        public override List<ExtraFieldsListValue> GetEntityList(bool LoadFullData = false)
        {
            var valueList = new List<ExtraFieldsListValue>();

            foreach (var item in _extraField.Values)
            {
                ExtraFieldsListValue newItem = new ExtraFieldsListValue()
                {
                    Id = item.Key,
                    Value = item.Value
                };

                valueList.Add(newItem);
            }

            return valueList;
        }

        public override bool Save(ExtraFieldsListValue value, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    // Keys {1, 2, 5} give 6; gaps left by deletions are never reused, and an empty
                    // dictionary starts at 1. value.Id is set so the caller sees the assigned key.
                    if (_extraField.Values.Count > 0)
                    {
                        int maxKey = _extraField.Values.Max(x => x.Key);

                        _extraField.Values.Add(maxKey + 1, value.Value);

                        value.Id = maxKey + 1;
                    }
                    else
                    {
                        _extraField.Values.Add(1, value.Value);

                        value.Id = 1;
                    }
                }
                else
                {
                    // An update for an Id that is not present changes nothing, yet SaveSettings
                    // still runs and true is returned.
                    if (_extraField.Values.ContainsKey(value.Id))
                    {
                        _extraField.Values[value.Id] = value.Value;
                    }
                }
                
                SaveSettings();

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public override bool Delete(ExtraFieldsListValue value)
        {
            // An unknown Id returns false without storing anything; exceptions from SaveSettings
            // are not caught here.
            if (_extraField.Values.ContainsKey(value.Id))
            {
                _extraField.Values.Remove(value.Id);

                SaveSettings();

                return true;
            }

            return false;
        }
               
        /// <summary>        
        /// Busca de todos os valores da lista do campo extra
        /// </summary>
        /// <param name="LoadFullData">Se os dados devem ser carregados completamente</param>
        /// <returns>Lista de valores do campo extra</returns>
        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            // LoadFullData is ignored; the list is always built from the in-memory dictionary.
            return GetEntityList(false);
        }

        /// <param name="value">valor</param>
        /// <returns>verdadeiro se salvar com sucesso</returns>
        public override bool Save(object value, bool isNew)
        {
            return Save((ExtraFieldsListValue)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((ExtraFieldsListValue)value);
        }
        #endregion methods

    }
}
