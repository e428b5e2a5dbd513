/*
 * Persists InitialViewConfig records through ConfigProvider while
 * GlobalVars.GlobalInitialViewSettings, keyed by Id, serves all reads: Get, GetEntityList and
 * GetList never query storage. Each successful save upserts the cached entry and each successful
 * delete removes it, followed by the matching DataOperationsManager event. The
 * InMemoryOperationProvider methods apply the same upsert or removal to the cache without storage
 * or events. Exceptions in the storing methods become a false result without logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    public class InitialViewConfigPresenter : PresenterBase<InitialViewConfig>, InMemoryOperationProvider
    {
        /// <summary>
        /// Created by a field initializer; the class has no explicit constructor.
        /// </summary>
        private ConfigProvider _provider = new ConfigProvider();

        /// <summary>
        /// Calls the provider Save without an isNew flag and always raises OnUpdate, even when the
        /// Id was not cached before.
        /// </summary>
        public bool Save(InitialViewConfig config)
        {
            try
            {
                var result = _provider.Save(config);
                if (result)
                {
                    // Upsert: an existing Id is overwritten and a new Id is added, so the cache
                    // mirrors the stored record either way.
                    if (GlobalVars.GlobalInitialViewSettings.ContainsKey(config.Id))
                        GlobalVars.GlobalInitialViewSettings[config.Id] = config;
                    else
                        GlobalVars.GlobalInitialViewSettings.Add(config.Id, config);

                    DataOperationsManager.OnUpdate(config);
                }

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks only in the cache. An Id that is not cached gives null even if storage holds it.
        /// </summary>
        public InitialViewConfig Get(string id)
        {
            if (GlobalVars.GlobalInitialViewSettings.ContainsKey(id))
                return GlobalVars.GlobalInitialViewSettings[id];

                return null;
        }

        public override List<RalnoRa.Entities.InitialViewConfig> GetEntityList(bool LoadFullData = false)
        {
            // Returns a ToList snapshot of the cached values. LoadFullData is ignored.
            return GlobalVars.GlobalInitialViewSettings.Values.ToList();
        }

        public override bool Save(InitialViewConfig config, bool isNew)
        {
            try
            {
                var result = _provider.Save(config, isNew);
                if (result)
                {
                    if (GlobalVars.GlobalInitialViewSettings.ContainsKey(config.Id))
                        GlobalVars.GlobalInitialViewSettings[config.Id] = config;
                    else
                        GlobalVars.GlobalInitialViewSettings.Add(config.Id, config);

                    // The cache is upserted in both cases; only the raised event depends on isNew.
                    if (isNew)
	                    DataOperationsManager.OnCreate(config);
                    else
	                    DataOperationsManager.OnUpdate(config);
                }

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public override bool Delete(InitialViewConfig config)
        {
            try
            {
                var result = _provider.Delete(config);
                if (result)
                {
                    // The cache entry is removed only after the provider confirms the delete, then
                    // OnDelete fires.
                    GlobalVars.GlobalInitialViewSettings.Remove(config.Id);
                    DataOperationsManager.OnDelete(config);
                }

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return this.GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            // Null or a value of another type returns false instead of throwing
            // InvalidCastException.
            return (value is InitialViewConfig) ? Save((InitialViewConfig)value, isNew) : false;
        }

        public override bool Delete(object value)
        {
            return (value is InitialViewConfig) ? Delete((InitialViewConfig)value) : false;
        }

        #region InMemoryOperationProvider
        /// <summary>
        /// Save and Update below perform the same upsert. Entities of any other type are ignored.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            if (entity is InitialViewConfig)
            {
                var config = (InitialViewConfig)entity;

                if (GlobalVars.GlobalInitialViewSettings.ContainsKey(config.Id))
                {
                    GlobalVars.GlobalInitialViewSettings[config.Id] = config;
                }
                else
                    GlobalVars.GlobalInitialViewSettings.Add(config.Id, config);
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            if (entity is InitialViewConfig)
            {
                var config = (InitialViewConfig)entity;

                if (GlobalVars.GlobalInitialViewSettings.ContainsKey(config.Id))
                {
                    GlobalVars.GlobalInitialViewSettings[config.Id] = config;
                }
                else
                    GlobalVars.GlobalInitialViewSettings.Add(config.Id, config);
            }
        }

        /// <summary>
        /// Removes by Id. Entities of any other type are ignored.
        /// </summary>
        void InMemoryOperationProvider.Delete(object entity)
        {
            if (entity is InitialViewConfig)
            {
                var config = (InitialViewConfig)entity;

                GlobalVars.GlobalInitialViewSettings.Remove(config.Id);
            }
        }

        /// <summary>
        /// Returns a ToList snapshot, so later cache changes do not affect the returned list.
        /// </summary>
        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GlobalVars.GlobalInitialViewSettings.Values.ToList();
        }

        void InMemoryOperationProvider.ReloadList()
        {

        }
        #endregion
    }
}
